/*
 * Drives the add-in from standard input. Main takes the working folder as its only argument and
 * puts a Stubs.Vault over it and a Stubs.CadApplication into Session. It then runs Entry.Startup
 * and reads one command per line until input ends. The first word picks the action; the rest of
 * the line goes to the application for open and edit, and to an answer object for download and
 * checkin, which stands in for the dialogs. Workflows report through a ConsoleHandler. Each result
 * is printed as its exit code and message text, and an exception only ends the current line, not
 * the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// Writes every message to standard output as the severity name in brackets and then the
        /// text, e.g. Output("x", Type.WARNING) prints "[WARNING] x".
        /// </summary>
        private class ConsoleHandler : IHandler
        {
            public void Output(string message, Autodesk.DataManagement.Addin.Framework.Currency.Messaging.Type type)
            {
                Console.WriteLine("[" + type + "] " + message);
            }

            /// <summary>
            /// Goes through the string overload so both overloads print in the same format.
            /// </summary>
            public void Output(Message message)
            {
                Output(message.Text, message.Type);
            }
        }

        /// <summary>
        /// Check-in answers: save, delete, the working folder as destination, publish when visualization is enabled.
        /// </summary>
        private class CheckInAnswers : DataProviderAdaptor, ICheckInDataProvider
        {
            /// <summary>
            /// Set from keywords at the start of the check-in text; _comment stays null when no
            /// other words follow, so GetOptions then falls back to the check-out comment.
            /// </summary>
            private readonly bool _keep;
            private readonly bool _delete;
            private readonly string _comment;

            /// <summary>
            /// Reads "[keep] [delete] [COMMENT]".
            /// </summary>
            public CheckInAnswers(string text)
            {
                // Checkin with no arguments passes null, which becomes an empty string: no words,
                // both flags false and no comment.
                string[] words = (text ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                int i = 0;
                // Only leading keywords count, and the first other word starts the comment, e.g.
                // "keep fix delete" stops at i = 1, gives _keep true, _delete false and the
                // comment "fix delete".
                for (; i < words.Length && (words[i] == "keep" || words[i] == "delete"); i++)
                {
                    // Using |= means repeated keywords do no harm and their order does not matter.
                    _keep |= words[i] == "keep";
                    _delete |= words[i] == "delete";
                }
                // Runs of spaces in the comment come back as single spaces, because empty entries
                // were removed before the words are joined.
                _comment = i < words.Length ? string.Join(" ", words, i, words.Length - i) : null;
            }

            /// <summary>
            /// Every save and delete question is answered yes, so a check-in never stops at them.
            /// </summary>
            public bool CanSaveFile(IFile file)
            {
                return true;
            }

            public bool CanDeleteOriginal()
            {
                return true;
            }

            public bool CanDeleteAll(IFile root)
            {
                return true;
            }

            public string DestinationPath
            {
                get
                {
                    // Read at each access, so the destination follows whatever data controller
                    // Session holds at that moment.
                    return Session.DataController.WorkingFolder;
                }
            }

            public CheckInOptions GetOptions(string checkOutComment, bool isVisualizationEnabled)
            {
                // Starts from the options that SystemOptions.InitializeCheckInOptions created,
                // then applies this line's answers; the typed comment wins over the check-out
                // comment.
                CheckInOptions options = SystemOptions.CheckInOptions;
                options.Comment = _comment ?? checkOutComment;
                options.KeepCheckOut = _keep;
                options.CloseAndDeleteWorkingCopy = _delete;
                options.PublishOption = isVisualizationEnabled ? CheckInOptions.PublishOptions.Yes : CheckInOptions.PublishOptions.No;
                return options;
            }
        }

        /// <summary>
        /// Download answers: the file with its latest version; overwrite questions answered by "overwrite".
        /// </summary>
        private class DownloadAnswers : DataProviderAdaptor, IDownloadDataProvider
        {
            /// <summary>
            /// The vault lookup runs at the first read of FileList, not in the constructor, and its
            /// result is kept, a null result included, so the not-in-vault message prints once.
            /// </summary>
            private readonly Lazy<Tuple<IList<IFile>, IList<IRemoteFileVersion>>> _fileList;
            private readonly bool _overwrite;

            public DownloadAnswers(string text)
            {
                string[] words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Keywords are matched anywhere among the words, while words[0] is always taken as
                // the file; "checkoutall" wins over "checkout" when both appear, and with neither
                // the download is read-only.
                _overwrite = words.Contains("overwrite");
                Options = new DownloadOptions
                {
                    Action = words.Contains("checkoutall") ? DownloadOptions.Actions.CheckOutAll
                        : words.Contains("checkout") ? DownloadOptions.Actions.CheckOut : DownloadOptions.Actions.ReadOnly
                };
                _fileList = new Lazy<Tuple<IList<IFile>, IList<IRemoteFileVersion>>>(() =>
                {
                    IFile file = new Autodesk.DataManagement.Addin.Framework.Services.File(words[0]);
                    // RemoteFile is the latest vault version of the file, or null when the vault
                    // has no record for its path.
                    IRemoteFileVersion latest = Session.DataController.GetFileStatus(file).RemoteFile;
                    if (latest == null)
                    {
                        Console.WriteLine(words[0] + " is not in the vault.");
                        return null;
                    }
                    return Tuple.Create<IList<IFile>, IList<IRemoteFileVersion>>(new[] { file }, new[] { latest });
                });
            }

            public Tuple<IList<IFile>, IList<IRemoteFileVersion>> FileList
            {
                get
                {
                    return _fileList.Value;
                }
            }

            public DownloadOptions Options { get; private set; }

            /// <summary>
            /// All four overwrite questions share the single "overwrite" answer.
            /// </summary>
            public bool CanOverwriteOlderFiles(IFile file)
            {
                return _overwrite;
            }

            public bool CanOverwriteNewerFiles(IFile file)
            {
                return _overwrite;
            }

            public bool CanOverwriteUnsavedFiles(IFile file)
            {
                return _overwrite;
            }

            public bool CanOverwriteCheckedOutFiles(IFile file)
            {
                return _overwrite;
            }

            public bool CanDownloadFromRemoteServer(IFile file)
            {
                return true;
            }
        }

        public static int Main(string[] args)
        {
            // Exactly one argument is accepted; anything else prints the usage and exits with code
            // 2.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Host WORKING_FOLDER");
                return 2;
            }
            // Session must be filled before Entry.Startup and any command, because Workflow reads
            // Session.DataController and Session.AppConnector on each access.
            Stubs.CadApplication application = new Stubs.CadApplication();
            Session.DataController = new Stubs.Vault(args[0]);
            Session.AppConnector = application;
            SystemOptions.IsConsoleApp = true;
            SystemOptions.SupportReferenceEdit = true;
            IHandler handler = new ConsoleHandler();
            Print(Entry.Startup(true));
            Console.WriteLine(Session.DataController.IsConnected ? "logged in" : "logged out");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splits into at most two parts, the command word and the rest of the line, which
                // is handed on unsplit.
                string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                // A blank or all-space line trims to empty and gives no words, so it is skipped.
                if (words.Length == 0)
                {
                    continue;
                }
                // Null when the command stands alone; CheckInAnswers accepts that.
                string rest = words.Length > 1 ? words[1] : null;
                try
                {
                    switch (words[0])
                    {
                        case "open":
                            application.OpenFile(rest);
                            break;
                        case "edit":
                            application.Edit(rest);
                            break;
                        case "login":
                            Print(Entry.Login(null, handler));
                            break;
                        case "logout":
                            Print(Entry.Logout(handler));
                            break;
                        case "checkout":
                            // Each command builds a new workflow and, where used, a new answer
                            // object, so no answers carry over from an earlier line; only the
                            // handler is shared.
                            Print(new CheckOut { MessageHandler = handler }.Execute(null));
                            break;
                        case "undocheckout":
                            Print(new UndoCheckOut { MessageHandler = handler }.Execute(null));
                            break;
                        case "download":
                            Print(new Download { DataProvider = new DownloadAnswers(rest), MessageHandler = handler }.Execute(null));
                            break;
                        case "checkin":
                            Print(new CheckIn { DataProvider = new CheckInAnswers(rest), MessageHandler = handler }.Execute(null));
                            break;
                        default:
                            // An unknown command prints a notice and reading continues.
                            Console.WriteLine("unknown command: " + words[0]);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from a command is printed and the loop goes on; Main returns 0
                    // at end of input whatever the commands returned.
                    Console.WriteLine("error: " + ex.Message);
                }
            }
            return 0;
        }

        /// <summary>
        /// Prints the exit code name, followed by ": " and the message text when there is a
        /// message, e.g. "COMMANDFAILURE: Not logged in to the vault."
        /// </summary>
        private static void Print(Result result)
        {
            Console.WriteLine(result.ExitCode + (result.Message != null ? ": " + result.Message.Text : string.Empty));
        }
    }
}
