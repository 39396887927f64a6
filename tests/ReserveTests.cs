/*
 * Tests check out, undo check out and the failure paths on the two-file assembly. The constructor
 * checks that assembly in with default answers, so the working copies stay on disk. Execute sends
 * workflow messages to Printed, and IsCheckedOut treats CanParticipateUndoCheckOut as the sign
 * that a file is checked out.
 */
using System.IO;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Workflow;
using Xunit;

namespace Autodesk.DataManagement.Addin.Tests
{
    public class ReserveTests : Fixture
    {
        private readonly IFile[] _files;

        public ReserveTests()
        {
            Entry.Login(null, this);
            _files = OpenAssembly(WorkingFolder);
            // Default answers do not delete the working copies, so the assembly stays open for the
            // check-out tests.
            CheckIn();
        }

        private Result Execute(Framework.Currency.Workflow workflow)
        {
            workflow.MessageHandler = this;
            return workflow.Execute(null);
        }

        private bool IsCheckedOut(IFile file)
        {
            return Vault.GetFileStatus(file).CanParticipateUndoCheckOut;
        }

        [Fact]
        public void CheckOutTakesTheAssemblyAndItsPartOnlyWithReferenceEdit()
        {
            // Without reference edit only the root is checked out; running again with it on adds
            // the part.
            SystemOptions.SupportReferenceEdit = false;
            Assert.Equal(ExitCode.Success, Execute(new CheckOut()).ExitCode);
            Assert.True(IsCheckedOut(_files[0]));
            Assert.False(IsCheckedOut(_files[1]));

            SystemOptions.SupportReferenceEdit = true;
            Assert.Equal(ExitCode.Success, Execute(new CheckOut()).ExitCode);
            Assert.True(IsCheckedOut(_files[1]));

            // The default check-in does not keep the check out, so the assembly is released.
            Assert.Equal(ExitCode.Success, CheckIn().ExitCode);
            Assert.False(IsCheckedOut(_files[0]));
        }

        [Fact]
        public void UndoCheckOutReleasesTheFilesAndPutsTheVaultContentBack()
        {
            Execute(new CheckOut());
            // The local edit made after checking out should be discarded by the undo.
            File.WriteAllText(_files[1].FullPathName, "changed\n");

            Assert.Equal(ExitCode.Success, Execute(new UndoCheckOut()).ExitCode);
            Assert.False(IsCheckedOut(_files[0]));
            Assert.False(IsCheckedOut(_files[1]));
            Assert.Equal("part\n", File.ReadAllText(_files[1].FullPathName));
        }

        [Fact]
        public void CheckOutFailsLoggedOutOrWithoutDocumentAndSkipsFilesThatCannotTakePart()
        {
            Entry.Logout(this);
            // Logged out, the check out fails and leaves the assembly unreserved.
            Assert.Equal(ExitCode.COMMANDFAILURE, Execute(new CheckOut()).ExitCode);
            Entry.Login(null, this);
            Assert.False(IsCheckedOut(_files[0]));

            // With the assembly closed there is no active document, which gives InvalidAdaptor.
            App.CloseFile(_files[0]);
            Assert.Equal(ExitCode.InvalidAdaptor, Execute(new CheckOut()).ExitCode);

            // The part referenced twice: the vault refuses the second check out, and the log reports it.
            App.OpenFile(_files[0].FullPathName);
            // bolt.txt exists only on disk and was never checked in.
            File.WriteAllText(Path.Combine(WorkingFolder, "bolt.txt"), "bolt\n");
            App.Edit("ref bolt.txt");
            App.Edit("ref part.txt");
            Assert.Equal(ExitCode.Success, Execute(new CheckOut()).ExitCode);
            Assert.True(IsCheckedOut(_files[1]));
            Assert.False(Vault.GetFileStatus(new Framework.Services.File(Path.Combine(WorkingFolder, "bolt.txt"))).Exists);
            // Assert.Single also requires that the earlier failed runs in this test printed
            // nothing.
            Assert.Equal(_files[1].FullPathName + ": part.txt cannot be checked out.", Assert.Single(Printed));
        }
    }
}
