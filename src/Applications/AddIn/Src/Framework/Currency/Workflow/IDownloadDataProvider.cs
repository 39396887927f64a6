using System;
using System.Collections.Generic;
using Autodesk.DataManagement.Addin.Framework.Currency;

namespace Autodesk.DataManagement.Addin.Workflow
{
    /// <summary>
    /// Interface to be implemented for download data providers.
    /// </summary>
    public interface IDownloadDataProvider : IDataProvider
    {
        /// <summary>
        /// List of files to download.
        /// </summary>
        Tuple<IList<IFile>, IList<IRemoteFileVersion>> FileList { get; }

        /// <summary>
        /// Download options.
        /// </summary>
        DownloadOptions Options { get; }

        /// <summary>
        /// Indicates whether it is possible to overwrite other files.
        /// </summary>
        /// <param name="file">Is to be donwloaded.</param>
        /// <returns>Overwrite options indicator.</returns>
        bool CanOverwriteOlderFiles(IFile file);

        /// <summary>
        /// Indicates whether it is possible to overwrite other files.
        /// </summary>
        /// <param name="file">Is to be donwloaded.</param>
        /// <returns>Overwrite options indicator.</returns>
        bool CanOverwriteNewerFiles(IFile file);

        /// <summary>
        /// Indicates whether it is possible to overwrite other files.
        /// </summary>
        /// <param name="file">Is to be donwloaded.</param>
        /// <returns>Overwrite options indicator.</returns>
        bool CanOverwriteUnsavedFiles(IFile file);

        /// <summary>
        /// Indicates whether it is possible to overwrite other files.
        /// </summary>
        /// <param name="file">Is to be donwloaded.</param>
        /// <returns>Overwrite options indicator.</returns>
        bool CanOverwriteCheckedOutFiles(IFile file);

        /// <summary>
        /// Indicates whether the file may be downloaded from a remote server.
        /// </summary>
        /// <param name="file">Is to be donwloaded.</param>
        /// <returns>Download indicator.</returns>
        bool CanDownloadFromRemoteServer(IFile file);
    }
}
