/*
 * Tests the Download workflow against a vault that the constructor fills. The constructor logs in,
 * writes and opens an assembly with one part, then checks both in with Delete set, so the assembly
 * is absent from disk when each test starts. Each test goes through the Download helper. It lists
 * one local file (the assembly by default) next to the assembly's latest remote version and runs
 * Download with a DownloadAnswers provider. That provider answers every overwrite question from
 * one flag, so a test decides whether local edits survive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Workflow;
using Xunit;

namespace Autodesk.DataManagement.Addin.Tests
{
    public class DownloadTests : Fixture
    {
        /// <summary>
        /// Every CanOverwrite question returns the same Overwrite field, which is false unless a
        /// test sets it, and downloading from the server is always allowed.
        /// </summary>
        private class DownloadAnswers : DataProviderAdaptor, IDownloadDataProvider
        {
            public bool Overwrite;
            /// <summary>
            /// The Download helper sets this before each run: Item1 holds the local files and Item2
            /// their remote versions, paired by index.
            /// </summary>
            public Tuple<IList<IFile>, IList<IRemoteFileVersion>> FileList { get; set; }
            /// <summary>
            /// Default options unless a test sets Action to CheckOut or CheckOutAll.
            /// </summary>
            public DownloadOptions Options { get; set; } = new DownloadOptions();

            public bool CanOverwriteOlderFiles(IFile file)
            {
                return Overwrite;
            }

            public bool CanOverwriteNewerFiles(IFile file)
            {
                return Overwrite;
            }

            public bool CanOverwriteUnsavedFiles(IFile file)
            {
                return Overwrite;
            }

            public bool CanOverwriteCheckedOutFiles(IFile file)
            {
                return Overwrite;
            }

            public bool CanDownloadFromRemoteServer(IFile file)
            {
                return true;
            }
        }

        private readonly IFile[] _files;

        /// <summary>
        /// Login comes first so the CheckIn that follows runs in a session. CheckIn with Delete
        /// leaves both files in the vault and removes the assembly's working copy, which the first
        /// test asserts.
        /// </summary>
        public DownloadTests()
        {
            Entry.Login(null, this);
            _files = OpenAssembly(WorkingFolder);
            CheckIn(new CheckInAnswers { Delete = true });
        }

        private Result Download(DownloadAnswers answers, IFile file = null)
        {
            // The remote version always comes from the assembly, even when a different local file
            // is passed in.
            IRemoteFileVersion latest = Vault.GetFileStatus(_files[0]).RemoteFile;
            answers.FileList = Tuple.Create<IList<IFile>, IList<IRemoteFileVersion>>(new[] { file ?? _files[0] }, new[] { latest });
            // MessageHandler is this fixture, so workflow messages land in Printed.
            return new Download { DataProvider = answers, MessageHandler = this }.Execute(null);
        }

        [Fact]
        public void DownloadWritesTheAssemblyWithItsPartAndOpensIt()
        {
            Assert.False(_files[0].Exists);

            Result result = Download(new DownloadAnswers());

            Assert.Equal(ExitCode.Success, result.ExitCode);
            // The part is written as well, although only the assembly was listed.
            Assert.Equal("assembly\nref part.txt\n", File.ReadAllText(_files[0].FullPathName));
            Assert.Equal("part\n", File.ReadAllText(_files[1].FullPathName));
            Assert.Equal(_files[0], App.GetActiveHost());
            Assert.Equal(_files[0], Assert.Single(result.ProcessedFiles).File);
            // With default options the downloaded assembly is not checked out.
            Assert.False(Vault.GetFileStatus(_files[0]).CanParticipateUndoCheckOut);
        }

        [Fact]
        public void CheckOutTakesTheRootOnlyAndCheckOutAllThePartToo()
        {
            // CheckOut reserves only the root; a second download with CheckOutAll extends the
            // check out to the part.
            Download(new DownloadAnswers { Options = new DownloadOptions { Action = DownloadOptions.Actions.CheckOut } });
            Assert.True(Vault.GetFileStatus(_files[0]).CanParticipateUndoCheckOut);
            Assert.False(Vault.GetFileStatus(_files[1]).CanParticipateUndoCheckOut);

            Download(new DownloadAnswers { Options = new DownloadOptions { Action = DownloadOptions.Actions.CheckOutAll } });
            Assert.True(Vault.GetFileStatus(_files[1]).CanParticipateUndoCheckOut);
        }

        [Fact]
        public void AModifiedFileIsReplacedOnlyWhenTheProviderAgrees()
        {
            Download(new DownloadAnswers());
            // The part is edited locally after a first download, so the next downloads must decide
            // whether to replace it.
            File.WriteAllText(_files[1].FullPathName, "changed\n");

            Download(new DownloadAnswers { Overwrite = false });
            Assert.Equal("changed\n", File.ReadAllText(_files[1].FullPathName));

            Download(new DownloadAnswers { Overwrite = true });
            Assert.Equal("part\n", File.ReadAllText(_files[1].FullPathName));
        }

        [Fact]
        public void ANonVaultedFileIsReportedAndNoProviderIsInvalid()
        {
            // The file sits in Root, outside the working folder the vault was built on.
            IFile outside = new Framework.Services.File(Path.Combine(Root, "asm.txt"));
            File.WriteAllText(outside.FullPathName, "mine\n");

            // The run still succeeds: the file keeps its content and the error is only printed.
            Assert.Equal(ExitCode.Success, Download(new DownloadAnswers { Overwrite = true }, outside).ExitCode);
            Assert.Equal("mine\n", File.ReadAllText(outside.FullPathName));
            Assert.Contains(outside.FullPathName + ": " + Resource.ErrNonVaultedFile, Printed);

            // A Download with no DataProvider reports InvalidAdaptor.
            Assert.Equal(ExitCode.InvalidAdaptor, new Download().Execute(null).ExitCode);
        }
    }
}
