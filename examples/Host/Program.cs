using System;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Currency.Messaging;
using Autodesk.DataManagement.Addin.Framework.Services.Messaging;
using Autodesk.DataManagement.Addin.Workflow;

namespace Host
{
    /// <summary>
    /// The host's part: loads the add-in on the stand-ins and runs one command a line, as a CAD command line does.
    /// </summary>
    public static class Program
    {
        private class ConsoleHandler : IHandler
        {
            public void Output(string message, Autodesk.DataManagement.Addin.Framework.Currency.Messaging.Type type)
            {
                Console.WriteLine("[" + type + "] " + message);
            }

            public void Output(Message message)
            {
                Output(message.Text, message.Type);
            }
        }

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Host WORKING_FOLDER");
                return 2;
            }
            Session.DataController = new Stubs.Vault(args[0]);
            SystemOptions.IsConsoleApp = true;
            SystemOptions.SupportReferenceEdit = true;
            IHandler handler = new ConsoleHandler();
            Print(Entry.Startup(true));
            Console.WriteLine(Session.DataController.IsConnected ? "logged in" : "logged out");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                switch (words[0])
                {
                    case "login":
                        Print(Entry.Login(null, handler));
                        break;
                    case "logout":
                        Print(Entry.Logout(handler));
                        break;
                    default:
                        Console.WriteLine("unknown command: " + words[0]);
                        break;
                }
            }
            return 0;
        }

        private static void Print(Result result)
        {
            Console.WriteLine(result.ExitCode + (result.Message != null ? ": " + result.Message.Text : string.Empty));
        }
    }
}
