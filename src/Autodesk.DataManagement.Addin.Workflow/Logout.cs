/*
 * Disconnects from the data service; Prepare returns Unnecessary when already disconnected, and
 * Run saves preferences and refreshes the title after a successful disconnect.
 */
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Services;
using Autodesk.DataManagement.Addin.Framework.Services.Messaging;

namespace Autodesk.DataManagement.Addin.Workflow {
    public class Logout : Framework.Currency.Workflow {

        /// <summary>
        /// False so logout can run even when already disconnected.
        /// </summary>
        public override bool RequireConnection {
            get {
                return false;
            }
        }

        protected override Result Prepare() {
            if (!DataController.IsConnected)
                return new Result(ExitCode.Unnecessary, new Info(Resource.ErrAlreadyLoggedOut), null);

            return base.Prepare();
        }

        protected override Result Run() {
            // Interactive, set from Entry's relogin flag, is passed to the controller.
            Result result = DataController.Disconnect(Interactive);
            if (result) {
                SystemOptions.Preferences.Save();
                // Title refresh errors are swallowed; the disconnect result is returned.
                try {
                    if (AppConnector != null)
                        AppConnector.UpdateDocumentTitle();
                }
                catch {
                }
            }

            return result;
        }
    }
}
