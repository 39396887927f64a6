using System.Collections.Generic;
using Autodesk.DataManagement.Addin.Framework.Currency.Messaging;

namespace Autodesk.DataManagement.Addin.Framework.Currency
{
    /// <summary>
    /// A local file.
    /// </summary>
    public interface IFile
    {
        string FullPathName { get; set; }
        string Name { get; }

        /// <summary>
        /// Folder of the file.
        /// </summary>
        string Path { get; }
        bool Exists { get; }
        string Checksum { get; }
    }

    /// <summary>
    /// A version of a file in the vault.
    /// </summary>
    public interface IRemoteFileVersion
    {
        string MasterId { get; }
        long Size { get; }
        bool OnSite { get; }
    }

    /// <summary>
    /// State of a local file against the vault.
    /// </summary>
    public interface IFileStatus
    {
        IFile File { get; }

        /// <summary>
        /// Path in the vault.
        /// </summary>
        string FullPathName { get; }
        bool Exists { get; }
        bool IsLocalUnknown { get; }
        bool IsLocalModified { get; }
        bool CanLocalBeOverwritten { get; }
        bool CanParticipateCheckIn { get; }
        bool CanParticipateCheckOut { get; }
        bool CanParticipateUndoCheckOut { get; }
        string LatestVersionChecksum { get; }
        string CheckOutComment { get; }
        IRemoteFileVersion RemoteFile { get; }
        bool IsSameVersion(IRemoteFileVersion version);
    }

    /// <summary>
    /// The vault's client.
    /// </summary>
    public interface IDataController
    {
        bool IsConnected { get; }
        string WorkingFolder { get; }
        bool IsVisualizationEnabled { get; }
        IFolderMapping LibraryMappings { get; }
        Result Connect(ConnectParam param);
        Result Disconnect(bool interactive);
        IFileStatus GetFileStatus(IFile file);
        IList<IFileStatus> GetFileStatus(IList<IFile> files, bool refresh = false, ILog log = null);
        IList<IList<IRemoteFileVersion>> GetLatestChildren(IList<IRemoteFileVersion> versions);
        string ComputeLocalPath(IRemoteFileVersion version);

        /// <summary>
        /// Path in the vault; null or empty when the file is outside the working folder.
        /// </summary>
        string ComputeRemotePath(IFile file);
        Result CheckOut(IFile file);
        Result UndoCheckOut(IFile file);
        Result Download(IFile file, DownloadParam param = null);
        Result CheckIn(IFile file, CheckInParam param);
        void CleanupLocalMetaData(IFile file);
        IList<IRemoteAssociation> GetAsBuiltAssociations(IFile file);
    }

    /// <summary>
    /// The CAD application that hosts the add-in.
    /// </summary>
    public interface IAppConnector
    {
        IFile GetActiveHost();
        IList<IFile> GetDirectChildren(IFile file);
        IList<string> GetRefIds(IFile host, IList<IFile> children);
        void OpenFile(string path);
        bool IsFileSaved(IFile file);

        /// <summary>
        /// Saves the document.
        /// </summary>
        /// <returns>The new path, or null when it is unchanged.</returns>
        string SaveFile(IFile file);
        bool CloseFile(IFile file);

        /// <summary>
        /// Closes the document and opens the one at the path.
        /// </summary>
        void ReopenFile(IFile file, string path);

        /// <summary>
        /// Saves an open document under a new path.
        /// </summary>
        /// <returns>The relocated file, or null when the document is not open.</returns>
        IFile RelocateFile(IFile file, string path);
        IFile PublishVisualization(IFile file);
        void UpdateDocumentTitle(IFile file = null);
    }
}
