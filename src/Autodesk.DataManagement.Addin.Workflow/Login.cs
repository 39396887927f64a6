/*
 * Connects to the data service: Prepare returns Unnecessary with an info message when a connection
 * already exists, and Run chooses the connection parameters, connects, then saves preferences and
 * refreshes the document title on success.
 */
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Services;
using Autodesk.DataManagement.Addin.Framework.Services.Messaging;

namespace Autodesk.DataManagement.Addin.Workflow {
    public class Login : Framework.Currency.Workflow {

        /// <summary>
        /// False because this workflow creates the connection.
        /// </summary>
        public override bool RequireConnection {
            get {
                return false;
            }
        }

        protected override Result Prepare() {
            if (DataController.IsConnected)
                return new Result(ExitCode.Unnecessary, new Info(Resource.ErrAlreadyLoggedIn), null);

            return base.Prepare();
        }

        protected override Result Run() {
		    var loginDataProvider = DataProvider as LoginDataProvider;
		    // An automatic connect outside a console app with no main window is forced
		    // non-interactive.
		    if (loginDataProvider != null && loginDataProvider.ConnectParam != null && loginDataProvider.ConnectParam.IsAuto
			    && !SystemOptions.IsConsoleApp && !Framework.Utilities.Application.HasMainWindow)
				    Interactive					  = false;

			ConnectParam param = null;

	        // A login provider with a null ConnectParam ends the run as a success without
	        // connecting.
	        if (DataProvider is ILoginDataProvider) {
		        param = (DataProvider as ILoginDataProvider).ConnectParam;
		        if (param == null)
			        return new Result(ExitCode.Success);
	        }

            // Without a login provider, default parameters are used.
            if (param == null)
                param = new ConnectParam();

            if (!Interactive)
                param.IsSilent = true;

            Result result = DataController.Connect(param);
            if (result) {
                SystemOptions.Preferences.Save();
                // A failed title refresh is ignored so a successful connect still returns success.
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
