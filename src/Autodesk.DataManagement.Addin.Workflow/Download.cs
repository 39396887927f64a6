using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Services;
using Autodesk.DataManagement.Addin.Framework.Services.Messaging;
using Autodesk.DataManagement.Addin.Framework.Utilities;

namespace Autodesk.DataManagement.Addin.Workflow {
	public class DownloadOptions {
		public enum Actions {
			ReadOnly = 0,
			CheckOut = 1,
			CheckOutAll = 2
		}

		public Actions Action { get; set; } // 0-read only, else transfer the right
	}

	/// <summary>
	/// Download workflow: adds the latest children to the requested roots, decides per index
	/// whether to fetch, only update check-out status, or skip, then opens the roots.
	/// </summary>
	public class Download : Framework.Currency.Workflow{
        protected override Result Run ()
        {
            IDownloadDataProvider provider = DataProvider as IDownloadDataProvider;
            if (provider == null)
                return new Result(ExitCode.InvalidAdaptor, null);

            if (provider.FileList == null)
                return new Result(ExitCode.Success);

				//this list has implicit one to one correspondance between elements
				//see IDownloadDataProvider.FileList for details.
				IList<IFile> filesToBeDownloaded = provider.FileList.Item1;
				IList<IRemoteFileVersion> requestedFiles = provider.FileList.Item2;

				// An empty root list ends here as Success, so later code never sees zero files.
				if (filesToBeDownloaded == null || filesToBeDownloaded.Count == 0)
					return new Result(ExitCode.Success);

				//we need to not only download the file(s) in "fileList" but also their children
				Tuple<IList<IFile>, IList<IRemoteFileVersion>> tupleFileListVersionList =
					this.GetAndMergeWithChildrenFileList(requestedFiles, filesToBeDownloaded);

				// After the merge both lists stay index-aligned: roots first, then every child
				// appended to both lists at the same position.
				filesToBeDownloaded = tupleFileListVersionList.Item1;
				requestedFiles      = tupleFileListVersionList.Item2;

				IList<IFileStatus> allFileStatusList
					= DataController.GetFileStatus(filesToBeDownloaded);

				List<bool>indicesOfFilesToBeOverwritten;

				//ALL calculations on what gets downloaded and what does not, are purely done in this function
				this.DetermineFilesToBeOverwritten(filesToBeDownloaded, allFileStatusList, requestedFiles,
				                                   out indicesOfFilesToBeOverwritten);

				// A null index list ends as Success without opening or reporting any file.
				if (DownloadFiles(
						filesToBeDownloaded,
						requestedFiles,
						indicesOfFilesToBeOverwritten) == null)
					return new Result(ExitCode.Success);

            // Only the provider's original roots are opened and reported; merged children are not.
            OpenDownloadedRootFiles(provider.FileList.Item1);

            return new Result(true) { ProcessedFiles = DataController.GetFileStatus(provider.FileList.Item1) };
        }

	    //the returned lists hold the parents followed by their children
	    private Tuple<IList<IFile>, IList<IRemoteFileVersion> > GetAndMergeWithChildrenFileList
	    	(IList<IRemoteFileVersion> rootRequestedFiles, IList<IFile> rootFilesToBeDownloaded)
		{
		IList<IFile> fileList = null;
		IList<IRemoteFileVersion> requestedVersionList = null;

		// The children come from the remote versions, so each root's children are the latest
		// versions.
		IList<IList<IRemoteFileVersion>>  childrenLists= this.DataController.GetLatestChildren(rootRequestedFiles);

		if(childrenLists != null && childrenLists.Count > 0)
		{
			// Copies are taken so the Add calls below do not grow the provider's own lists.
			fileList = new List<IFile>(rootFilesToBeDownloaded);
			requestedVersionList = new List<IRemoteFileVersion>(rootRequestedFiles);

			foreach(var childrenList in childrenLists)
			{
			foreach(IRemoteFileVersion child in childrenList)
			{
			// The local IFile is built from the child's computed local path, keeping it paired
			// with the version at the same index.
			fileList.Add (new Framework.Services.File(DataController.ComputeLocalPath(child)));
			requestedVersionList.Add(child);
			}
			}
		}
		else
		{
		//none of the parents has children (and hence we don't have to do anything extra)
		fileList = rootFilesToBeDownloaded;
		requestedVersionList = rootRequestedFiles;
		}

		return Tuple.Create(fileList, requestedVersionList);
		}

	    private DownloadParam CreateParam(IFile file, IRemoteFileVersion requestedFile) {
			var provider  = DataProvider as IDownloadDataProvider;
			bool isCheckOut;
			if (provider.Options.Action == DownloadOptions.Actions.CheckOut) {
				// With CheckOut only files that are among the provider's roots are checked out, so
				// children are fetched without check-out. CheckOutAll checks out children too.
				isCheckOut = provider.FileList.Item1.Where(p=> p.Equals(file)).Count() > 0;
			} else if (provider.Options.Action == DownloadOptions.Actions.CheckOutAll) {
				isCheckOut = true;
			} else {
				isCheckOut = false;
			}

			return new DownloadParam(isCheckOut, requestedFile);
		}
        private void OpenDownloadedRootFiles(IList<IFile> rootFiles) {
            if (AppConnector != null) {
                foreach (IFile file in rootFiles) {
                    AppConnector.OpenFile(file.FullPathName);
                }
            }
        }
	

        private void DoWork (object sender, DoWorkEventArgs e)
        {
            try {
                // The payload is the tuple built in DownloadFiles: files, versions and overwrite
                // flags, all sharing indices.
                var param                          = e.Argument as Tuple<ProgressControl, object>;
                var progress                       = param.Item1;

				var arg                            = param.Item2 as Tuple<IList<IFile>, IList<IRemoteFileVersion>,List<bool>>;
				IList<IFile> filesToBeDownloaded   = arg.Item1;
				IList<IRemoteFileVersion> requestedFiles = arg.Item2;

				//this indicesOfFilesToBeOverwritten is the most important of all lists,
				//because it says what we want and don't want to download
                List<bool> indicesOfFilesToBeOverwritten=arg.Item3;

                var downloadList = new List<int>();
                HashSet<IFile> downloaded = new HashSet<IFile>();

                int total = filesToBeDownloaded.Count();
                progress.TotalSteps = total;

                long totalSize = 0;
				for (int i = 0; i < total; i++) {
						IFile file = filesToBeDownloaded[i];
                    // The percentage uses integer division before the step, e.g. i = 2 of total =
                    // 8 shows 25.
                    bool processed = progress.Step(string.Format(Resource.DownloadProgressTitle, (i * 100 / total), i + 1, total),
						Resource.DownloadProgressText1,
                                                   string.Format(Resource.DownloadProgressText2, file.FullPathName),
                                                   string.Format(Resource.DownloadProgressTotalSize, totalSize));
                    // When Step returns false the loop stops and e.Result is never set, so no
                    // index list is produced.
                    if (!processed)
                        return;

                    try {
						// A cleared flag means no download; the file may still be checked out in
						// place if check-out was requested and its status allows it.
						if (!indicesOfFilesToBeOverwritten[i]) {//only file status update
							var downloadParam = CreateParam(file, null);
							if (downloadParam.CheckOut) {
								if (DataController.GetFileStatus(file).CanParticipateCheckOut) {
									var r = DataController.CheckOut(file);
									if (!r)
                                        MessageLog.Add(file, r.Message);
								}
							}
						} else {
							IRemoteFileVersion requestedFile = requestedFiles[i];
							var downloadParam = CreateParam(file, requestedFile);
							// A file already fetched earlier in this run counts as success without
							// a second download.
							if (DownloadFile(file, downloadParam, downloaded)) {
								downloadList.Add(i);
								totalSize += requestedFile.Size;
							}
						} 
					} catch (Exception ex) {
						// A failure on one file is logged and the loop moves on to the next index.
						MessageLog.Add(file, new Error(ex));
					}
				}
            progress.StepToEnd();

            e.Result = downloadList;
            } catch (Exception ex) {
                // An outer failure stores a Result instead of an index list.
                e.Result = new Result(ex);
            }
        }

	    //OK, let us remind ourselves what our lists mean:
	    //filesToBeDownloaded - the *local* file (IFile) that need to be downloaded (and processed)
	    //requestedFiles - the *remote* file versions that need to be downloaded and written onto our filesystem
	    private List<int> DownloadFiles
		//a lot of indices are being passed in, but the flags inside indicate what proportion of these will
		//actually be worked on
		(IList<IFile> filesToBeDownloaded,
		IList<IRemoteFileVersion> requestedFiles,
		List<bool>indicesOfFilesToBeOverwritten)
        {
		var param =
				new Tuple<IList<IFile>, IList<IRemoteFileVersion>, List<bool>>
					(filesToBeDownloaded, 
					requestedFiles,
					indicesOfFilesToBeOverwritten);

            return new ProgressControl().Start(Resource.DownloadProgressTitle, DoWork, param) as List<int>;
        }

        private bool DownloadFile (IFile file, DownloadParam param, HashSet<IFile> alreadyDownloaded)
        {
            // Membership uses IFile equality, so the same local file appearing at two indices is
            // downloaded only once.
            if (!alreadyDownloaded.Contains(file)) {
                Result result = DataController.Download(file, param);
                if (result)
                    alreadyDownloaded.Add(file);
                else
                    MessageLog.Add(file, result.Message);
                return result;
            }
            return true;
        }

		private void DetermineFilesToBeOverwritten(
			IList<IFile> filesToBeDownloaded,
			IList<IFileStatus> fileStatusList,
			IList<IRemoteFileVersion> requestedFiles,
			out List<bool>result)
		{
		int count = filesToBeDownloaded.Count;
		// Every index starts as "download"; the steps below only ever clear flags.
		var indicesOfFilesToBeOverwritten = Enumerable.Repeat(true, count).ToList();
		var indicesOfModifiedFiles				= new List<int>();
		var indicesOfCheckedOutFiles			= new List<int>();
		var indicesOfUnsavedFilesToOverwrite	= new List<int>();
		var indicesOfFilesInaccessibleInCloud	= new List<int>();

            //0. Check file is vaulted and local file can be overwritten
			for (int i = 0; i != filesToBeDownloaded.Count; i++) {
				IFile file = filesToBeDownloaded[i];
				IFileStatus  status= fileStatusList[i];

				// Versions not on site are queued for CanDownloadFromRemoteServer regardless of
				// their local state.
				if(!requestedFiles[i].OnSite)
					indicesOfFilesInaccessibleInCloud.Add(i);

				if (CheckAndLogIfFileIsNotEligibleForOperation(file, status)) {
					indicesOfFilesToBeOverwritten[i] = false;
				} else if (file.Exists && !status.IsLocalUnknown) {
				IRemoteFileVersion requested = requestedFiles[i];
				//if this file is already present and latest in my local cache, no point doing any more work
				if (status.IsSameVersion(requested)) {
 					indicesOfFilesToBeOverwritten[i] = false;
				}

					// The else-if chain puts each index in at most one of these lists, with local
					// modification taking precedence. This runs even when the same-version check
					// above cleared the flag.
					if (status.IsLocalModified) {
						indicesOfModifiedFiles.Add(i);
					} else if (status.CanParticipateUndoCheckOut) {
						indicesOfCheckedOutFiles.Add(i);
					} else if (AppConnector != null && !AppConnector.IsFileSaved(file)) {
						indicesOfUnsavedFilesToOverwrite.Add(i);
					}
				}
			}

			//now give our IDataProvider implementation an opportunity to chime in on what
			//to omit from the downloads
			var provider                  =
					DataProvider as IDownloadDataProvider;
				// The provider is non-null here because Run returns InvalidAdaptor otherwise.
				var overwritePredicatePairs   =
					new Dictionary<List<int>, Func<IFile, bool>> {
						{ indicesOfCheckedOutFiles,
						provider.CanOverwriteCheckedOutFiles },
						{ indicesOfModifiedFiles,
						provider.CanOverwriteNewerFiles },
						{ indicesOfUnsavedFilesToOverwrite,
						provider.CanOverwriteUnsavedFiles },
						{ indicesOfFilesInaccessibleInCloud,
						provider.CanDownloadFromRemoteServer}
						};

			foreach (var pair in overwritePredicatePairs){
				var indexList = pair.Key;
				var predicate = pair.Value;

				for (int j = 0; j < indexList.Count; ++j) {
					var index = indexList[j];
					// A predicate runs only on indices still flagged, so it can clear a flag but
					// never set one again; a file in two lists stops being asked once one
					// predicate refuses.
					if (indicesOfFilesToBeOverwritten[index]) {
						indicesOfFilesToBeOverwritten[index] =
							predicate(filesToBeDownloaded[index]);
					}
				}
			}

			result = indicesOfFilesToBeOverwritten;
		}

        private bool CheckAndLogIfFileIsNotEligibleForOperation (IFile file, IFileStatus fileStatus)
        {
            // A status that does not exist means the file is not vaulted; it is logged and never
            // downloaded.
            if (!fileStatus.Exists) { // check only for non-vaulted files
                MessageLog.Add(file, new Error(Resource.ErrNonVaultedFile));
                return true;
            }
            if (!fileStatus.CanLocalBeOverwritten) {
                MessageLog.Add(file, new Error(Resource.ErrNoAccessToLocalFile));
                return true;
            }
            return false;
        }
	}
}
