/*
 * Applies a reservation action to the host application's active file and, when reference editing
 * is supported, to each of its direct children. Subclasses supply the eligibility test and the
 * controller call; Run looks up each file's status, calls the controller only for eligible files,
 * and logs failures instead of returning them. Once an active file exists, Run returns success
 * regardless of per-file failures.
 */
using System.Collections.Generic;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Currency.Messaging;
using Autodesk.DataManagement.Addin.Framework.Services;
using Autodesk.DataManagement.Addin.Framework.Services.Messaging;
using Autodesk.DataManagement.Addin.Framework.Utilities;

namespace Autodesk.DataManagement.Addin.Workflow
{
    public abstract class Reserve : Framework.Currency.Workflow
    {
        protected abstract Result InvokeController(IFile file);
        protected abstract bool CanParticipate(IFileStatus status);

        protected override Result Run ()
        {
            // Both a missing connector and no active file yield InvalidAdaptor.
            if (AppConnector == null)
                return new Result(ExitCode.InvalidAdaptor, null);
            IFile file = AppConnector.GetActiveHost();
            if (file == null)
                return new Result(ExitCode.InvalidAdaptor, null);
            PerformAction(DataController.GetFileStatus(file));

            // Children are processed only when reference editing is enabled and the connector
            // returns a list.
            if (SystemOptions.SupportReferenceEdit) {
                IList<IFile> children = AppConnector.GetDirectChildren(file);
                if (children != null) {
                    foreach (IFileStatus fileStatus in DataController.GetFileStatus(children)) {
                        PerformAction(fileStatus);
                    }
                }
            }

            // Title refresh errors are ignored.
            try {
                AppConnector.UpdateDocumentTitle(file);
            }
            catch {
            }

            return new Result(true);
        }

        /// <summary>
        /// Ineligible files are skipped silently; controller failures go to the message log with
        /// the file.
        /// </summary>
        private void PerformAction(IFileStatus fileStatus)
        {
            if (CanParticipate(fileStatus)) {
                Result result = InvokeController(fileStatus.File);
                if (!result)
                    MessageLog.Add(fileStatus.File, result.Message);
            }
        }
    }

    /// <summary>
    /// Checks out files whose status allows check-out.
    /// </summary>
    public class CheckOut : Reserve
    {
        protected override Result InvokeController(IFile file)
        {
            return DataController.CheckOut(file);
        }

        protected override bool CanParticipate(IFileStatus status)
        {
            return status.CanParticipateCheckOut;
        }
    }

    /// <summary>
    /// Reverses check-out for files whose status allows undo.
    /// </summary>
    public class UndoCheckOut : Reserve
    {
        protected override Result InvokeController(IFile file)
        {
            return DataController.UndoCheckOut(file);
        }

        protected override bool CanParticipate(IFileStatus status)
        {
            return status.CanParticipateUndoCheckOut;
        }
    }
}
