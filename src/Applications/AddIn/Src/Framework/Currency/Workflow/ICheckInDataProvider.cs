using Autodesk.DataManagement.Addin.Framework.Currency;

namespace Autodesk.DataManagement.Addin.Workflow
{
    /// <summary>
    /// Interface for data providers used for check in workflows.
    /// </summary>
    public interface ICheckInDataProvider : IDataProvider
    {
        /// <summary>
        /// Determine whether to save a check in file locally
        /// </summary>
        /// <param name="file">File of interest.</param>
        /// <returns>Yes or No.</returns>
        bool CanSaveFile(IFile file);

        /// <summary>
        /// Determines whether the original file should be deleted.
        /// </summary>
        /// <returns>Yes or No.</returns>
        bool CanDeleteOriginal();

        /// <summary>
        /// Determines whether all files should be deleted.
        /// </summary>
        /// <param name="root">Root of the file tree.</param>
        /// <returns>Yes or No.</returns>
        bool CanDeleteAll(IFile root);

        /// <summary>
        /// Destination path in the vault for checking all files.
        /// </summary>
        string DestinationPath { get; }

        /// <summary>
        /// Check in options.
        /// </summary>
        /// <param name="checkOutComment">Check-out comment used to roll back.</param>
        /// <param name="isVisualizationEnabled">Visualization checked.</param>
        /// <returns>Options</returns>
        CheckInOptions GetOptions(string checkOutComment, bool isVisualizationEnabled);
    }
}
