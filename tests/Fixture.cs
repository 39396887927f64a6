using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.DataManagement.Addin.Framework.Configuration;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Currency.Messaging;
using Autodesk.DataManagement.Addin.Framework.Services.Messaging;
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
        protected readonly string Root = Directory.CreateTempSubdirectory().FullName;
        protected readonly Stubs.Vault Vault;
        protected readonly List<string> Printed = new List<string>();

        protected Fixture()
        {
            WorkingFolder = Directory.CreateDirectory(Path.Combine(Root, "work")).FullName;
            Vault = new Stubs.Vault(WorkingFolder);
            Session.DataController = Vault;
            Session.AppConnector = null;
            SystemOptions.Preferences = new Preferences(Path.Combine(Root, "Preferences.txt"));
            SystemOptions.IsConsoleApp = true;
            SystemOptions.SupportReferenceEdit = true;
        }

        protected string WorkingFolder { get; private set; }

        public void Output(string message, Autodesk.DataManagement.Addin.Framework.Currency.Messaging.Type type)
        {
            Printed.Add(message);
        }

        public void Output(Message message)
        {
            Printed.Add(message.Text);
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
