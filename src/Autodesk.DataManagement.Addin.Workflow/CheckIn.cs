/*
 * Runs the check-in command for the document open in the host application. It checks the
 * application connection and the active file, then builds a CheckInDataSet for that file and its
 * direct children. It then saves the host, resolves a destination folder and gathers options
 * before handing relocation and upload to the data set. When an ICheckInDataProvider is present it
 * supplies the interactive answers; without one the command saves nothing, uses the working folder
 * and takes default options. After a successful check-in it either closes and deletes the working
 * copies or points the application at the relocated files.
 */
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Currency.Messaging;
using Autodesk.DataManagement.Addin.Framework.Services.Messaging;
using System;

namespace Autodesk.DataManagement.Addin.Workflow
{
    public class CheckIn : Framework.Currency.Workflow
    {
        #region Name
        public override string Name
        {
            get
            {
                return Resource.CmdNameCheckIn;
            }
        }
        #endregion Name

        #region Run
        protected override Result Run()
        {
            if (AppConnector == null)
            {
                return new Result(ExitCode.COMMANDFAILURE, new LocalError(Resource.ErrCheckInNoFile, null));
            }

            IFile host = AppConnector.GetActiveHost();
            if (host == null)
            {
                return new Result(ExitCode.COMMANDFAILURE, new LocalError(Resource.ErrCheckInNoFile));
            }

            SystemOptions.InitializeCheckInOptions();
            // DataProvider may not implement ICheckInDataProvider, so dataProvider can be null,
            // and every later use checks for that.
            ICheckInDataProvider dataProvider = DataProvider as ICheckInDataProvider;
            CheckInDataSet dataset = new CheckInDataSet(DataController, AppConnector, dataProvider, MessageLog, MessageHandler, host);

            if (!dataset.ValidateRemoteStatus())
            {
                return new Result(ExitCode.COMMANDFAILURE, new LocalError(Resource.ErrCheckInNoFile));
            }
            if (!dataset.ValidateLocalStatus())
            {
                MessageLog.Title = Resource.ErrCheckInTitle;
                MessageLog.Summary = Resource.ErrCheckInMissingFile;
                return new Result(false);
            }

            IFileStatus hostStatus = dataset.Host.SourceStatus;
            // A host that will take part must be saved before upload when it has unsaved changes;
            // if no provider is able to save it, the command stops here with success and nothing
            // is checked in.
            if (hostStatus.CanParticipateCheckIn && !AppConnector.IsFileSaved(host))
            {
                if (dataProvider != null && dataProvider.CanSaveFile(host))
                {
                    Save(AppConnector, host);
                }
                else
                {
                    // Cannot save deactivate
                    return new Result(ExitCode.SUCCESS);
                }
            }

            string destinationRoot = DataController.WorkingFolder;
            // Reading RequireDestinationRoot also computes destinations as a side effect. It is
            // true only when the host maps neither to a data folder nor to a library. In that case
            // the root comes from the provider, where an empty answer ends the command with
            // success, or from the working folder when there is no provider.
            if (dataset.RequireDestinationRoot)
            {
                string userDestinationRoot = dataProvider != null ? dataProvider.DestinationPath : destinationRoot;
                if (string.IsNullOrEmpty(userDestinationRoot))
                {
                    return new Result(ExitCode.SUCCESS);
                }
                dataset.SetDestinationRoot(userDestinationRoot);
            }

            CheckInOptions options = null;
            if (dataProvider != null)
            {
                // A null options object from the provider ends the command with success and
                // nothing is uploaded; with no provider, SetOptions falls back to default options.
                options = dataProvider.GetOptions(hostStatus.CheckOutComment, DataController.IsVisualizationEnabled);
                if (options == null)
                {
                    return new Result(ExitCode.SUCCESS);
                }
            }
            dataset.SetOptions(options);

            CheckInData data = dataset.Host;
            try
            {
                Result result = dataset.PerformCheckIn();
                if (!result)
                {
                    return result;
                }
            }
            catch
            {
                // If relocation or upload throws after the application moved the host to its
                // destination (Current is no longer Source), the host is reopened from its
                // original path before the exception is rethrown.
                if (data.Current != data.Source)
                {
                    AppConnector.ReopenFile(data.Destination, data.Source.FullPathName);
                }
                throw;
            }

            // Errors from the cleanup below are stored on a successful result instead of being
            // thrown, so the completed check-in is still reported as done.
            Result deleteResult = new Result(true);
            try
            {
                // A false return covers both an unset close-and-delete option and a refused
                // deletion. Either way the application is left on the destination copy: if the
                // open document is not yet the destination, it is reopened there and the move is
                // reported; otherwise only the title is refreshed.
                if (!dataset.CloseAndDeleteWorkingCopy())
                {
                    if (data.Current != data.Destination)
                    {
                        AppConnector.ReopenFile(data.Source, data.Destination.FullPathName);
                        // The message text depends on whether the destination already exists
                        // remotely.
                        string deleteDestinationKey = data.DestinationStatus.Exists ?
                            Resource.InfoCheckInRelocateVaulted : Resource.InfoCheckInRelocateNonVaulted;
                        IFile file = data.Destination;
                        MessageHandler.Output(string.Format(deleteDestinationKey, file.Name, file.Path), Autodesk.DataManagement.Addin.Framework.Currency.Messaging.Type.INFO);
                    }
                    else
                    {
                        AppConnector.UpdateDocumentTitle(data.Destination);
                    }
                }
            }
            catch (Exception ex)
            {
                deleteResult.Exception = ex;
            }
            return deleteResult;
        }
        #endregion Run

        #region Helper Functions
        /// <summary>
        /// Saves through the application. A non-empty returned path, for example after saving to a
        /// new location, replaces the file's path; null or empty keeps the old one.
        /// </summary>
        void Save(IAppConnector app, IFile file)
        {
            string newPath = app.SaveFile(file);
            if (!string.IsNullOrEmpty(newPath))
            {
                file.FullPathName = newPath;
            }
        }
        #endregion Helper Functions
    }
}
