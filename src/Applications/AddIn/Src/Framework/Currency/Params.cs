using System.Collections.Generic;

namespace Autodesk.DataManagement.Addin.Framework.Currency
{
    public class ConnectParam
    {
        public bool IsAuto { get; set; }
        public bool IsSilent { get; set; }
    }

    public class DownloadParam
    {
        public DownloadParam(bool checkOut, IRemoteFileVersion requested)
        {
            CheckOut = checkOut;
            Requested = requested;
        }

        /// <summary>
        /// Check the file out after the download.
        /// </summary>
        public bool CheckOut { get; private set; }

        /// <summary>
        /// Version to download; null for the latest.
        /// </summary>
        public IRemoteFileVersion Requested { get; private set; }
    }

    public class CheckInParam
    {
        public string Comment { get; set; }
        public bool KeepCheckOut { get; set; }

        /// <summary>
        /// Visualization to upload; null to keep the previous one when attached.
        /// </summary>
        public IFile VisualizationFile { get; set; }
        public bool AttachVisualization { get; set; }
        public IList<IAssociation> Children { get; set; }
    }

    public enum AssociationType
    {
        DESIGN,
        VIEWABLE
    }

    public interface IAssociation
    {
        AssociationType Type { get; }
    }

    /// <summary>
    /// A link from a parent file to a child file, DESIGN unless set otherwise.
    /// </summary>
    public class Association : IAssociation
    {
        public Association(IFile parent, IFile child, string refId)
        {
            Parent = parent;
            Child = child;
            RefId = refId;
            Type = AssociationType.DESIGN;
        }

        public IFile Parent { get; private set; }
        public IFile Child { get; private set; }
        public string RefId { get; private set; }
        public AssociationType Type { get; set; }
    }

    public interface IRemoteAssociation
    {
        IAssociation Data { get; }
        IRemoteFileVersion Child { get; }
    }

    public interface IFolderMapping
    {
        string MapToDestination(string path);
    }
}
