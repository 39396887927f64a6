/*
 * Coordinates a check-in of one host file together with its direct children. Construction reads
 * the children and their source statuses. The command then validates, reads RequireDestinationRoot
 * (which computes destinations), optionally supplies a root, and calls SetOptions, which fills
 * destinations, fetches destination statuses and settles the close-and-delete choice.
 * PerformCheckIn runs DoWork under a progress control: Relocate moves or copies participating
 * files, Repath follows, and CheckIn uploads the children first and the host last, with
 * associations to them. CloseAndDeleteWorkingCopy is called afterwards and relies on the same
 * options and relocation flags.
 */
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Services;
using Autodesk.DataManagement.Addin.Framework.Services.Messaging;
using Autodesk.DataManagement.Addin.Framework.Utilities;
using Autodesk.DataManagement.Addin.Framework.Currency.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;

namespace Autodesk.DataManagement.Addin.Workflow
{
    class CheckInDataSet
    {

        #region constructor
        public CheckInDataSet(IDataController dataCtrl, IAppConnector appConnector, ICheckInDataProvider dataProvider, ILog msgLog, IHandler msgHandler, IFile host)
        {
            _dataController = dataCtrl;
            _appConnector = appConnector;
            _dataProvider = dataProvider;
            _messageLog = msgLog;
            _messageHandler = msgHandler;

            // Only direct children are loaded, and a null list from the application leaves the set
            // with the host alone. The order of _children defines the index mapping used by
            // PopulateStatus and by the reference ids in CheckIn.
            _host = new CheckInData(host, _appConnector, true);
            IList<IFile> toplevelChildrenFiles = _appConnector.GetDirectChildren(host);
            if (toplevelChildrenFiles != null)
            {
                foreach (IFile file in toplevelChildrenFiles)
                {
                    _children.Add(new CheckInData(file, _appConnector));
                }
            }

            // Source statuses are needed right away by ValidateRemoteStatus and by the save
            // decision in CheckIn.Run.
            PopulateStatus();
        }

        #endregion constructor

        #region Properties

        public CheckInData Host
        {
            get { return _host; }
        }

        #endregion Properties

        #region Data Set Functions

        /// <summary>
        /// Ensure status satisfy command dependency in appearance of mixed host state
        /// </summary>
        /// <returns>false if command is not applicable, e.g. no file can participate in check in</returns>
        public bool ValidateRemoteStatus()
        {
            // The host is checked first, then the children, stopping at the first file that can
            // take part.
            if (_host.SourceStatus.CanParticipateCheckIn)
            {
                return true;
            }

            foreach (CheckInData data in _children)
            {
                if (data.SourceStatus.CanParticipateCheckIn)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ValidateLocalStatus()
        {
            // Every file is checked without stopping early, so the log lists each missing path,
            // the host's included.
            bool isValid = true;
            if (!_host.Source.Exists)
            {
                _messageLog.HasKey = false;
                _messageLog.Add(new LocalError(_host.Source.FullPathName));
                isValid = false;
            }
            foreach (CheckInData data in _children)
            {
                if (!data.Source.Exists)
                {
                    _messageLog.HasKey = false;
                    _messageLog.Add(new LocalError(data.Source.FullPathName));
                    isValid = false;
                }
            }
            return isValid;
        }
        
        public bool RequireDestinationRoot
        {
            get
            {
                // Computing destinations has side effects: files that map keep their destinations,
                // and _destinationRoot may be set from the host. Because a mapped host sets the
                // root used by every unmapped child, this returns true only when the host itself
                // cannot be mapped.
                return !ComputeDestination();
            }
        }

        public void SetDestinationRoot(string destinationRoot)
        {
            _destinationRoot = destinationRoot;
        }
        
        /// <summary>
        /// Sets the provided options
        /// </summary>
        public void SetOptions(CheckInOptions options)
        {
            // Null options become defaults. Destinations are recomputed so that files still
            // unmapped now use any root from SetDestinationRoot, and only after that can
            // destination statuses be fetched. The close-and-delete request survives only if
            // ValidateCloseAndDelete, which may ask the provider, agrees.
            _options = options ?? new CheckInOptions();
            ComputeDestination();
            PopulateStatus(true);
            if (_options.CloseAndDeleteWorkingCopy)
            {
                _options.CloseAndDeleteWorkingCopy = ValidateCloseAndDelete();
            }
        }

        /// <returns>false if not all move valid</returns>
        public bool Relocate(ProgressControl progressInfo)
        {
            {
                bool invalid = false;
                string reason = null;
                // Every participating file is validated and each error logged before returning,
                // rather than stopping at the first failure.
                if (_host.IsParticipating && !_host.ValidateDestination(out reason))
                {
                    _messageLog.Add(_host.Source, new LocalError(reason));
                    invalid = true;
                }
                foreach (CheckInData child in _children)
                {
                    if (child.IsParticipating && !child.ValidateDestination(out reason))
                    {
                        _messageLog.Add(child.Source, new LocalError(reason));
                        invalid = true;
                    }
                }
                if (invalid)
                {
                    return false;
                }

                List<IFile> children = new List<IFile>();
                _children.ForEach(data => children.Add(data.Source));
                // Reference ids are fetched from the host's source before anything moves, in
                // _children order; CheckIn later pairs them with children by index.
                _childrenRefIds = _appConnector.GetRefIds(_host.Source, children);
            }

            // There is one progress step for the host and one per child. When Step returns false,
            // the method stops early and returns a Result built with ExitCode.SUCCESS in place of
            // the bool.
            progressInfo.TotalSteps = _children.Count + 1;
            if (!progressInfo.Step(Resource.CkInProgressTitle, Resource.CkInProgressRelocate, _host.Source.FullPathName, string.Empty))
            {
                return new Result(ExitCode.SUCCESS);
            }

            // The destination root folder is created if missing, before any file is moved.
            if (!Directory.Exists(_destinationRoot))
            {
                Directory.CreateDirectory(_destinationRoot);
            }

            if (_host.IsParticipating)
            {
                // The host moves before its children, and files that do not take part keep their
                // source location.
                _host.Relocate();
            }
            foreach (CheckInData child in _children)
            {
                if (!progressInfo.Step(Resource.CkInProgressTitle, Resource.CkInProgressRelocate, child.Source.FullPathName, string.Empty))
                {
                    return new Result(ExitCode.SUCCESS);
                }
                if (child.IsParticipating)
                {
                    child.Relocate();
                }
            }
            progressInfo.StepToEnd();

            return true;
        }

        public bool Repath(ProgressControl progressInfo)
        {
            return true;
        }

        public bool CheckIn(ProgressControl progressInfo)
        {
            bool success = true;

            CheckInParam data = new CheckInParam();
            data.Comment = _options.Comment;
            data.KeepCheckOut = _options.KeepCheckOut;

            // Steps are one per child plus two for the host, one to publish a visualization and
            // one to upload. Children go first so the host can be checked in with associations to
            // their destinations.
            progressInfo.TotalSteps = _children.Count + 2;
            foreach (CheckInData child in _children)
            {
                // The progress step is taken before the skip check, so skipped children still use
                // up their step.
                if (!progressInfo.Step(Resource.CkInProgressTitle, Resource.CkInProgressUpload, child.Destination.FullPathName, string.Empty))
                {
                    return new Result(ExitCode.SUCCESS);
                }

                if (!child.IsParticipating || child.IsBlocked)
                {
                    continue;
                }
                Result result = null;
                IFile file = child.Destination;
                IFileStatus destinationStatus = child.DestinationStatus;
                // A child whose destination can be checked in is uploaded; otherwise it is
                // downloaded instead.
                if (destinationStatus.CanParticipateCheckIn)
                {
                    result = _dataController.CheckIn(file, data);
                }
                else
                {
                    result = _dataController.Download(file);
                }

                // A failure marks the whole check-in unsuccessful, but the loop continues with the
                // remaining children. The host is blocked at most once, and only when the failing
                // child has no remote copy.
                if (!result)
                {
                    success = false;
                    _messageLog.Add(child.Source, result.Message);

                    // Block host if no valid child can be found
                    if (!_host.IsBlocked && !destinationStatus.Exists)
                    {
                        _host.IsBlocked = true;
                        _messageLog.Add(_host.Source, new Error(Resource.ErrorCheckInBlocked));
                    }
                }
            }

            if (_host.IsParticipating && !_host.IsBlocked)
            {
                if (!progressInfo.Step(Resource.CkInProgressTitle, Resource.CkInProgressPublish, _host.Destination.FullPathName, string.Empty))
                {
                    return new Result(ExitCode.SUCCESS);
                }
                Visualization visFile = null;
                // RequireVisualization(true) holds for both Yes and YesToAll. A reusable remote
                // visualization is attached without publishing a new file. Any failure here is
                // logged as a warning, and the host is then checked in without AttachVisualization
                // set.
                if (_dataController.IsVisualizationEnabled && _options.RequireVisualization(true))
                {
                    try
                    {
                        if (CanReuseVisualization())
                        {
                            data.VisualizationFile = null;
                        }
                        else
                        {
                            visFile = new Visualization(_host, _appConnector);
                            data.VisualizationFile = visFile.Publish();
                        }
                        data.AttachVisualization = true;
                    }
                    catch (Exception ex)
                    {
                        _messageLog.Add(_host.Current, new Warning(ex));
                    }
                }

                try
                {
                    if (!progressInfo.Step(Resource.CkInProgressTitle, Resource.CkInProgressUpload, _host.Destination.FullPathName, string.Empty))
                    {
                        return new Result(ExitCode.SUCCESS);
                    }

                    IFile file = _host.Destination;
                    // Every child's destination is associated, skipped or blocked children
                    // included. When reference ids exist, _childrenRefIds[i] is paired with child
                    // i: children [b, c] with ids [r1, r2] give b→r1 and c→r2. With no ids, each
                    // association gets an empty string.
                    List<IFile> newChildren = new List<IFile>(_children.Count);
                    _children.ForEach(child =>
                          {
                              newChildren.Add(child.Destination);
                          });
                    List<IAssociation> associations = new List<IAssociation>(newChildren.Count);
                    for (int i = 0; i < newChildren.Count; i++)
                    {
                        Association association = new Association(file, newChildren[i],
                            _childrenRefIds != null && _childrenRefIds.Count > 0 ? _childrenRefIds[i] : string.Empty);
                        associations.Add(association);
                    }
                    data.Children = associations;

                    Result result = _dataController.CheckIn(file, data);
                    if (!result)
                    {
                        success = false;
                        _messageLog.Add(_host.Source, result.Message);
                    }
                }
                finally
                {
                    // The published visualization is cleaned up whether the upload succeeded,
                    // failed or threw.
                    if (visFile != null)
                    {
                        visFile.Cleanup();
                    }
                }
            }
            progressInfo.StepToEnd();

            return success;
        }

        public bool CloseAndDeleteWorkingCopy()
        {
            // Deletion is all or nothing. Every destination, host first and then each child, must
            // allow its local copy to be overwritten, and the check stops at the first that does
            // not; in that case nothing is closed and a warning is shown.
            if (_options.CloseAndDeleteWorkingCopy)
            {
                bool deleteHost = _host.DestinationStatus.CanLocalBeOverwritten;
                if (deleteHost)
                {
                    foreach (CheckInData data in _children)
                    {
                        deleteHost = data.DestinationStatus.CanLocalBeOverwritten;
                        if (!deleteHost)
                        {
                            break;
                        }
                    }
                }
                if (deleteHost)
                {
                    CloseAndDelete(_host);
                    _children.ForEach(data => CloseAndDelete(data));
                }
                else
                {
                    _messageHandler.Output(new Warning(Resource.WarnCheckInDeleteInUseOther));
                    return false;
                }
                return true;
            }
            // False here means the option was off; CheckIn.Run handles this the same way as a
            // refused deletion.
            return false;
        }
        #endregion
        
        #region Helper Functions
        public Result PerformCheckIn()
        {
            ProgressControl progressInfo = new ProgressControl();
            // Start runs DoWork, and its result is cast with as, so a value of any other type
            // gives null.
            return progressInfo.Start(Resource.CkInProgressTitle, DoWork) as Result;
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The progress control is read from Item1 of the tuple passed as the worker
                // argument.
                ProgressControl progressInfo = (e.Argument as Tuple<ProgressControl, object>).Item1;
                progressInfo.StartPercent = 0;
                // Relocation and Repath fill 0–40% of the bar, and the check-in fills 40–100%.
                progressInfo.EndPercent = 40;
                if (!Relocate(progressInfo))
                {
                    e.Result = new Result(ExitCode.COMMANDFAILURE);
                    return;
                }
                if (!Repath(progressInfo))
                {
                    e.Result = new Result(ExitCode.COMMANDFAILURE);
                    return;
                }
                progressInfo.StartPercent = progressInfo.EndPercent;
                progressInfo.EndPercent = 100;
                if (!CheckIn(progressInfo))
                {
                    e.Result = new Result(ExitCode.COMMANDFAILURE);
                    return;
                }
                e.Result = new Result(true);
            }
            catch (Exception ex)
            {
                // Exceptions are handed back as a Result instead of escaping the worker.
                e.Result = new Result(ex);
            }
        }

        private void PopulateStatus(bool destination = false)
        {
            // Statuses are requested in one call, host first and then children in _children order.
            // Result i goes to the host when i is 0 and to child i-1 otherwise, so the returned
            // list must keep the request order. With destination true each file's Destination is
            // read, which is why SetOptions calls ComputeDestination first.
            List<IFile> filesToCheck = new List<IFile>();
            filesToCheck.Add(destination ? _host.Destination : _host.Source);
            _children.ForEach(data => { filesToCheck.Add(destination ? data.Destination : data.Source); });
            IList<IFileStatus> remoteStatusList = _dataController.GetFileStatus(filesToCheck, true, null);

            for (int i = 0; i < remoteStatusList.Count; i++)
            {
                CheckInData data = i == 0 ? _host : _children[i - 1];
                IFileStatus status = remoteStatusList[i];
                if (destination)
                {
                    data.DestinationStatus = status;
                }
                else
                {
                    data.SourceStatus = status;
                }
            }
        }

        private bool ComputeDestination()
        {
            bool sufficient = true;
            // When the host maps, the folder of its destination becomes the root for children that
            // map nowhere else. For example, a host mapped to C:\Vault\a.iam places an unmapped
            // child D:\Parts\b.ipt at C:\Vault\b.ipt.
            sufficient &= SetDestination(_host);
            if (sufficient)
            {
                _destinationRoot = _host.Destination.Path;
            }
            // The non-short-circuiting &= runs SetDestination on every child even after one fails,
            // so all mappable children get destinations.
            _children.ForEach(child => sufficient &= SetDestination(child));
            return sufficient;
        }

        /// <summary>
        /// First check if data folder specified, if local folder cannot be translated to either data folder or working folder
        /// user input folder will be required.
        /// If a host/child file is already mapped to destination, it remains attached even after 
        /// destination root is set, the destination for all unmapped file will be updated according to destination root.
        /// </summary>
        /// <param name="data">source file</param>
        private bool SetDestination(CheckInData data)
        {
            // An existing destination is kept, so repeated calls only fill in files still
            // unmapped.
            if (data.Destination != null)
            {
                return true;
            }

            IFile file = data.Source;

            // within "Data folder"
            if (!string.IsNullOrEmpty(_dataController.ComputeRemotePath(file)))
            {
                // A file with a remote path already lies inside a data folder and is checked in
                // where it is, with Source as its own destination.
                data.Destination = data.Source;
                return true;
            }

            // within library
            IFolderMapping library = _dataController.LibraryMappings;
            if (library != null)
            {
                // The path is normalized before it is matched against the library mapping.
                string destination = library.MapToDestination(FileManager.GetNormalizedPath(file.FullPathName));
                if (!string.IsNullOrEmpty(destination))
                {
                    data.Destination = new Framework.Services.File(destination);
                    return true;
                }
            }

            if (string.IsNullOrEmpty(_destinationRoot))
            {
                return false;
            }

            // As a fallback, the file name is placed under the destination root. Two unmapped
            // files with the same name from different folders therefore get the same destination.
            data.Destination = new Framework.Services.File(Path.Combine(_destinationRoot, file.Name));
            return true;
        }

        private bool ValidateCloseAndDelete()
        {
            // Both flags collect across the host and all children. Any file needing relocation
            // leads to a single question about deleting originals, and any file that cannot take
            // part leads to a single question about deleting everything.
            bool confirmDeleteOriginal = false;
            bool confirmDeleteChildren = false;

            if (!ValidateCloseAndDelete(_host, ref confirmDeleteOriginal, ref confirmDeleteChildren))
            {
                return false;
            }
            foreach (CheckInData data in _children)
            {
                if (!ValidateCloseAndDelete(data, ref confirmDeleteOriginal, ref confirmDeleteChildren))
                {
                    return false;
                }
            }

            // Without a provider, _deleteOriginal stays false, so relocated originals are kept and
            // no confirmation is asked.
            if (_dataProvider != null)
            {
                if (confirmDeleteOriginal)
                {
                    _deleteOriginal = _dataProvider.CanDeleteOriginal();
                }
                if (confirmDeleteChildren)
                {
                    // The answer about deleting everything decides the option outright.
                    return _dataProvider.CanDeleteAll(_host.Source);
                }
            }

            return true;
        }

        private bool ValidateCloseAndDelete(CheckInData file, ref bool confirmDeleteOriginal, ref bool confirmDeleteChildren)
        {
            if (file.SourceStatus.CanParticipateCheckIn)
            {
                if (!file.IsParticipating)
                {
                    return false;
                }
                if (file.RelocationRequired)
                {
                    confirmDeleteOriginal = true;
                }
            }
            else
            {
                confirmDeleteChildren = true;
            }
            return true;
        }

        private void CloseAndDelete(CheckInData data)
        {
            // The disk file and local metadata are removed only after the application closes the
            // destination; if it cannot, the file is left in place and a warning is logged.
            if (_appConnector.CloseFile(data.Destination))
            {
                FileManager.Delete(data.Destination);
                _dataController.CleanupLocalMetaData(data.Destination);
            }
            else
            {
                _messageLog.Add(data.Destination, new Warning(Resource.WarnCheckInDeleteInUseApp));
            }
            // Originals are removed only for files that were actually relocated, and only after
            // agreement through the provider.
            if (_deleteOriginal && data.Relocated)
            {
                if (_appConnector.CloseFile(data.Source))
                {
                    FileManager.Delete(data.Source);
                }
                else
                {
                    _messageLog.Add(data.Source, new Warning(Resource.WarnCheckInDeleteInUseApp));
                }
            }
        }

        private bool CanReuseVisualization()
        {
            IFileStatus hostStatus = _host.DestinationStatus;
            // Reuse needs the host's destination to exist remotely with a known local state.
            if (!hostStatus.Exists || hostStatus.IsLocalUnknown)
            {
                return false;
            }

            IList<IRemoteAssociation> associations = _dataController.GetAsBuiltAssociations(_host.Destination);
            IRemoteFileVersion visualization = null;
            Dictionary<string, IRemoteFileVersion> designs = new Dictionary<string, IRemoteFileVersion>();
            // Designs are keyed by master id, and a later entry replaces an earlier one with the
            // same id; the last viewable association found is the one kept.
            foreach (IRemoteAssociation association in associations)
            {
                AssociationType associationType = association.Data.Type;
                IRemoteFileVersion child = association.Child;
                if (associationType == AssociationType.DESIGN)
                {
                    designs[child.MasterId] = child;
                }
                else if (associationType == AssociationType.VIEWABLE)
                {
                    visualization = child;
                }
            }
            if (visualization == null)
            {
                return false;
            }
            // Reuse holds only when there are exactly as many designs as children and each child's
            // destination exists remotely at the same version as the design with its master id. A
            // child with no matching design raises KeyNotFoundException and yields false. For
            // example, two children with matching designs and one viewable allow reuse.
            if (designs.Count != _children.Count)
            {
                return false;
            }
            foreach (CheckInData data in _children)
            {
                IFileStatus status = data.DestinationStatus;
                if (!status.Exists)
                {
                    return false;
                }
                try
                {
                    IRemoteFileVersion design = designs[status.RemoteFile.MasterId];
                    if (!status.IsSameVersion(design))
                    {
                        return false;
                    }
                }
                catch (KeyNotFoundException)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion Helper Functions

        /// <summary>
        /// Direct children in the order the application returned them; status lookup, reference ids
        /// and associations all share this order.
        /// </summary>
        private List<CheckInData> _children = new List<CheckInData>();

        #region Data Members
        IDataController _dataController;
        IAppConnector _appConnector;
        ICheckInDataProvider _dataProvider;
        ILog _messageLog;
        IHandler _messageHandler;

        CheckInData _host;
        /// <summary>
        /// Reference ids from the application, filled during Relocate; null until then.
        /// </summary>
        IList<string> _childrenRefIds;

        /// <summary>
        /// Folder for files with no data-folder or library mapping, set from the host's destination
        /// or from SetDestinationRoot.
        /// </summary>
        string _destinationRoot;
        CheckInOptions _options;
        /// <summary>
        /// Set only through the provider's CanDeleteOriginal confirmation.
        /// </summary>
        bool _deleteOriginal;
        #endregion Data Members
    }
}
