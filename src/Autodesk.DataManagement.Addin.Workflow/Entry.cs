/*
 * Static entry points for the session workflows: each builds a Startup, Login or Logout workflow,
 * sets whether it may interact with the user, and returns the Result of Execute.
 */
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Currency.Messaging;

namespace Autodesk.DataManagement.Addin.Workflow {
    public static class Entry {
        public static Result Startup(bool silent) {
            Startup ws = new Startup();
            // A silent startup runs non-interactively.
            ExecutionParam ep = new ExecutionParam() { Interactive = !silent };
            return ws.Execute(ep);
        }
        public static Result Startup() {
            return Startup(false);
        }

        public static Result Login(ILoginDataProvider provider = null, IHandler msgHandler = null) {
            // Interactive only when no provider is supplied.
            var workflow = new Login() { DataProvider = provider, MessageHandler = msgHandler, Interactive = provider == null };
            return workflow.Execute(null);
        }

        public static Result Logout(IHandler msgHandler = null, bool reloginOption = true) {
            // The relogin flag becomes Interactive, which Logout.Run hands straight to Disconnect.
            var workflow = new Logout() { MessageHandler = msgHandler, Interactive = reloginOption };
            return workflow.Execute(null);
        }
    }
}
