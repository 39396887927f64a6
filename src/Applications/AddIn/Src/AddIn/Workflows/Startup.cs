/*
 * Tries an automatic login when the add-in starts. Needs no connection. If none is open and the
 * auto-login preference is set, runs a Login workflow with an automatic connect parameter. Startup
 * always reports success.
 */
using Autodesk.DataManagement.Addin.Framework.Configuration;
using Autodesk.DataManagement.Addin.Framework.Currency;

namespace Autodesk.DataManagement.Addin.Workflow
{
    /// <summary>
    /// A worflow for starting the add-in.
    /// </summary>
    public class Startup : Framework.Currency.Workflow
    {
        /// <summary>
        /// This workflow doesn't require a connection.
        /// </summary>
        public override bool RequireConnection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the workflow.
        /// </summary>
        /// <returns>Result object</returns>
        protected override Result Run()
        {
            try
            {
                // The result of AutoLogin is discarded. Any exception is swallowed by the empty
                // catch.
                AutoLogin();
            }
            catch { }

            return new Result(true);
        }

        private Result AutoLogin()
        {
            if (!DataController.IsConnected && VdfExtension.Preferences.IsAutoLogin(SystemOptions.Preferences))
            {
                // The auto-connect provider is stored on the shared Param, which is then passed to
                // Login.Execute.
                Param.DataProvider = new LoginDataProvider(new ConnectParam { IsAuto = true });
                Login login = new Login();
                return login.Execute(Param);
            }

            // Already connected or auto-login off: nothing to do.
            return new Result(true);
        }
    }
}
