/*
 * Drives the check-in workflow end to end and checks its effects through the vault's file status
 * and associations and the CAD application's open documents. xUnit builds a new instance for each
 * test, so the constructor logs in before every test. OpenAssembly returns the assembly as
 * files[0] and its part after it; CheckIn runs the workflow, with CheckInAnswers replying to its
 * questions.
 */
using System.IO;
using System.Linq;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Workflow;
using Xunit;

namespace Autodesk.DataManagement.Addin.Tests
{
    public class CheckInTests : Fixture
    {
        public CheckInTests()
        {
            Entry.Login(null, this);
        }

        [Fact]
        public void CheckInAddsTheAssemblyWithItsPartAndAViewable()
        {
            IFile[] files = OpenAssembly(WorkingFolder);

            // Passing both checks means each file has a record that is no longer checked out,
            // since Vault.GetFileStatus sets CanParticipateCheckOut only for a record that exists
            // and is not checked out.
            Assert.Equal(ExitCode.Success, CheckIn().ExitCode);

            foreach (IFileStatus status in Vault.GetFileStatus(files))
            {
                Assert.True(status.Exists);
                Assert.True(status.CanParticipateCheckOut);
            }
            var associations = Vault.GetAsBuiltAssociations(files[0]);
            var design = Assert.Single(associations, association => association.Data.Type == AssociationType.DESIGN);
            // A version's master id is its vault path, "$/" plus the path relative to the working
            // folder, so the part at the top of that folder is "$/part.txt".
            Assert.Equal("$/part.txt", design.Child.MasterId);
            // GetRefIds builds each ref id as "ref " plus the child's name, which here gives "ref
            // part.txt".
            Assert.Equal("ref part.txt", ((Association)design.Data).RefId);
            Assert.Single(associations, association => association.Data.Type == AssociationType.VIEWABLE);
            // The viewable is published beside the document as its path plus ".dwf"; it is
            // recorded as an association yet must no longer be on disk after the check-in.
            Assert.False(File.Exists(files[0].FullPathName + ".dwf"));
        }

        [Fact]
        public void CheckInRelocatesADocumentOutsideTheWorkingFolder()
        {
            // The document lies outside the working folder, so ComputeRemotePath gives null for it
            // and it cannot be checked in where it is; DestinationPath supplies the folder to move
            // it to.
            IFile[] files = OpenAssembly(Path.Combine(Root, "outside"));

            Assert.Equal(ExitCode.Success, CheckIn(new CheckInAnswers { DestinationPath = WorkingFolder }).ExitCode);

            IFile relocated = new Framework.Services.File(Path.Combine(WorkingFolder, "asm.txt"));
            Assert.Equal(relocated, App.GetActiveHost());
            // Equal checksums show the relocated copy holds the content unchanged, and the part
            // must have been brought into the working folder too.
            Assert.Equal(files[0].Checksum, relocated.Checksum);
            Assert.True(Vault.GetFileStatus(relocated).Exists);
            Assert.True(Vault.GetFileStatus(new Framework.Services.File(Path.Combine(WorkingFolder, "part.txt"))).Exists);
            Assert.Contains(Printed, line => line.Contains("asm.txt was added to the vault"));
        }

        [Fact]
        public void AnUnsavedDocumentIsSavedWhenAllowedAndNotCheckedInWhenRefused()
        {
            IFile[] files = OpenAssembly(WorkingFolder);
            App.Edit("changed");

            // The edited document is unsaved; refusing to save still ends in Success but puts
            // nothing in the vault.
            Assert.Equal(ExitCode.Success, CheckIn(new CheckInAnswers { Save = false }).ExitCode);
            Assert.False(Vault.GetFileStatus(files[0]).Exists);

            Assert.Equal(ExitCode.Success, CheckIn().ExitCode);
            Assert.Contains("changed", File.ReadAllText(files[0].FullPathName));
            // Once the save is allowed, the file on disk holds the edit and the vault's latest
            // version carries that same checksum.
            Assert.Equal(files[0].Checksum, Vault.GetFileStatus(files[0]).LatestVersionChecksum);
        }

        [Fact]
        public void KeepLeavesTheFilesCheckedOutAndDeleteRemovesTheWorkingCopies()
        {
            IFile[] files = OpenAssembly(WorkingFolder);

            // Keep leaves each record checked out, so only undo check-out is offered; that also
            // lets the second check-in go ahead.
            Assert.Equal(ExitCode.Success, CheckIn(new CheckInAnswers { Keep = true }).ExitCode);
            Assert.All(Vault.GetFileStatus(files), status => Assert.True(status.CanParticipateUndoCheckOut));

            Assert.Equal(ExitCode.Success, CheckIn(new CheckInAnswers { Delete = true }).ExitCode);
            Assert.All(Vault.GetFileStatus(files), status => Assert.True(status.CanParticipateCheckOut));
            // With Delete the working copies are removed and the documents closed, so no active
            // host remains.
            Assert.All(files, file => Assert.False(file.Exists));
            Assert.Null(App.GetActiveHost());
        }

        [Fact]
        public void NothingToCheckInAnswersCommandFailure()
        {
            Result noDocument = CheckIn();
            Assert.Equal(ExitCode.COMMANDFAILURE, noDocument.ExitCode);
            Assert.Equal(Resource.ErrCheckInNoFile, noDocument.Message.Text);

            OpenAssembly(WorkingFolder);
            CheckIn();
            // After the first check-in every record is no longer checked out, so
            // Vault.GetFileStatus gives CanParticipateCheckIn false and there is again nothing to
            // check in.
            Result again = CheckIn();
            Assert.Equal(ExitCode.COMMANDFAILURE, again.ExitCode);
            Assert.Equal(Resource.ErrCheckInNoFile, again.Message.Text);
        }
    }
}
