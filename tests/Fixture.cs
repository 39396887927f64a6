/*
 * Sets up a new environment for each test. It creates a temporary Root with a work subfolder,
 * installs a Stubs.Vault and a Stubs.CadApplication in Session, and sets SystemOptions for console
 * use with reference edit on. The class is also the message handler, so every output text is
 * collected in Printed for assertions, and Dispose deletes the whole temporary tree. OpenAssembly
 * and CheckIn give derived tests a two-file assembly and a check-in whose answers they can set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.DataManagement.Addin.Framework.Configuration;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Currency.Messaging;
using Autodesk.DataManagement.Addin.Framework.Services.Messaging;
using Autodesk.DataManagement.Addin.Workflow;
using Xunit;

// Session and SystemOptions are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autodesk.DataManagement.Addin.Tests
{
    /// <summary>
    /// Loads the add-in on the stand-ins in a new temporary folder, as the host does.
    /// </summary>
    public abstract class Fixture : IDisposable, IHandler
    {
        /// <summary>
        /// Check-in answers that a test sets.
        /// </summary>
        protected class CheckInAnswers : DataProviderAdaptor, ICheckInDataProvider
        {
            /// <summary>
            /// Save defaults to true, so CanSaveFile agrees unless a test turns it off.
            /// </summary>
            public bool Save = true;
            public bool Keep;
            public bool Delete;
            public string DestinationPath { get; set; }

            public bool CanSaveFile(IFile file)
            {
                return Save;
            }

            public bool CanDeleteOriginal()
            {
                return true;
            }

            public bool CanDeleteAll(IFile root)
            {
                return true;
            }

            public CheckInOptions GetOptions(string checkOutComment, bool isVisualizationEnabled)
            {
                // The options start from SystemOptions.CheckInOptions. Keep, Delete and publishing
                // are then set on that object, and the comment and visualization arguments are
                // ignored.
                CheckInOptions options = SystemOptions.CheckInOptions;
                options.KeepCheckOut = Keep;
                options.CloseAndDeleteWorkingCopy = Delete;
                options.PublishOption = CheckInOptions.PublishOptions.Yes;
                return options;
            }
        }

        /// <summary>
        /// xUnit builds a new instance per test, so every test gets its own temporary directory.
        /// </summary>
        protected readonly string Root = Directory.CreateTempSubdirectory().FullName;
        protected readonly Stubs.Vault Vault;
        protected readonly Stubs.CadApplication App = new Stubs.CadApplication();
        protected readonly List<string> Printed = new List<string>();

        protected Fixture()
        {
            // WorkingFolder must exist before the vault is built, because the vault takes it as
            // its folder.
            WorkingFolder = Directory.CreateDirectory(Path.Combine(Root, "work")).FullName;
            Vault = new Stubs.Vault(WorkingFolder);
            // These static assignments replace whatever the previous test installed.
            Session.DataController = Vault;
            Session.AppConnector = App;
            // The preferences file lives under Root, so Dispose removes it too.
            SystemOptions.Preferences = new Preferences(Path.Combine(Root, "Preferences.txt"));
            SystemOptions.IsConsoleApp = true;
            SystemOptions.SupportReferenceEdit = true;
        }

        protected string WorkingFolder { get; private set; }

        /// <summary>
        /// Writes an assembly that references one part, both in the folder, and opens the assembly.
        /// </summary>
        /// <returns>The assembly and the part.</returns>
        protected IFile[] OpenAssembly(string folder)
        {
            Directory.CreateDirectory(folder);
            string assembly = Path.Combine(folder, "asm.txt");
            string part = Path.Combine(folder, "part.txt");
            // Tests compare against these exact texts; the assembly names its part by relative
            // file name on a ref line.
            File.WriteAllText(assembly, "assembly\nref part.txt\n");
            File.WriteAllText(part, "part\n");
            App.OpenFile(assembly);
            // Index 0 is the assembly and index 1 the part, and every test relies on that order.
            return new IFile[] { new Framework.Services.File(assembly), new Framework.Services.File(part) };
        }

        protected Result CheckIn(CheckInAnswers answers = null)
        {
            // With null answers the default saves files, releases the check out and keeps the
            // working copies.
            return new CheckIn { DataProvider = answers ?? new CheckInAnswers(), MessageHandler = this }.Execute(null);
        }

        public void Output(string message, Autodesk.DataManagement.Addin.Framework.Currency.Messaging.Type type)
        {
            // The message type is dropped; only the text is kept.
            Printed.Add(message);
        }

        public void Output(Message message)
        {
            Printed.Add(message.Text);
        }

        public void Dispose()
        {
            // The recursive delete removes the work folder, the preferences file and anything a
            // test wrote under Root.
            Directory.Delete(Root, true);
        }
    }
}
