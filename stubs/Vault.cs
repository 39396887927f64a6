// Stand-in for the vault server and its client (IDataController), which this machine cannot have.
// It keeps the vault in memory: a record for each vault path ("$/" + the path relative to the working
// folder) with its versions and check-out, and for each local file the version it holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Currency.Messaging;
using Autodesk.DataManagement.Addin.Framework.Services.Messaging;

namespace Stubs
{
    public class Vault : IDataController
    {
        /// <summary>
        /// A version of a vaulted file: its content and what it is associated with.
        /// </summary>
        private class Version : IRemoteFileVersion
        {
            public string MasterId { get; set; }
            public byte[] Content { get; set; }
            public string Checksum { get; set; }
            public string Comment { get; set; }

            /// <summary>
            /// Design children and the viewable.
            /// </summary>
            public List<IRemoteAssociation> Associations { get; } = new List<IRemoteAssociation>();

            public long Size
            {
                get
                {
                    return Content.Length;
                }
            }

            public bool OnSite
            {
                get
                {
                    return true;
                }
            }
        }

        private class Record
        {
            public List<Version> Versions { get; } = new List<Version>();
            public bool CheckedOut { get; set; }

            public Version Latest
            {
                get
                {
                    return Versions[Versions.Count - 1];
                }
            }
        }

        private class RemoteAssociation : IRemoteAssociation
        {
            public IAssociation Data { get; set; }
            public IRemoteFileVersion Child { get; set; }
        }

        private class FileStatus : IFileStatus
        {
            public IFile File { get; set; }
            public string FullPathName { get; set; }
            public bool Exists { get; set; }
            public bool IsLocalUnknown { get; set; }
            public bool IsLocalModified { get; set; }
            public bool CanLocalBeOverwritten { get; set; }
            public bool CanParticipateCheckIn { get; set; }
            public bool CanParticipateCheckOut { get; set; }
            public bool CanParticipateUndoCheckOut { get; set; }
            public string LatestVersionChecksum { get; set; }
            public string CheckOutComment { get; set; }
            public IRemoteFileVersion RemoteFile { get; set; }
            public Version Local { get; set; }

            public bool IsSameVersion(IRemoteFileVersion version)
            {
                return Local != null && Local == version && !IsLocalModified;
            }
        }

        private readonly Dictionary<string, Version> _local = new Dictionary<string, Version>();

        public Vault(string workingFolder)
        {
            WorkingFolder = Path.GetFullPath(workingFolder);
        }

        private readonly Dictionary<string, Record> _records = new Dictionary<string, Record>();

        public bool IsConnected { get; private set; }
        public string WorkingFolder { get; private set; }

        public bool IsVisualizationEnabled
        {
            get
            {
                return true;
            }
        }

        public IFolderMapping LibraryMappings
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The param is ignored and the call always succeeds at once, unlike a client that must log
        /// in to a server and can be refused; IsConnected is the only state it sets.
        /// </summary>
        public Result Connect(ConnectParam param)
        {
            IsConnected = true;
            return new Result(true);
        }

        /// <summary>
        /// The interactive flag is ignored and disconnecting always succeeds, even when not
        /// connected.
        /// </summary>
        public Result Disconnect(bool interactive)
        {
            IsConnected = false;
            return new Result(true);
        }

        public IFileStatus GetFileStatus(IFile file)
        {
            Record record = Find(file);
            Version local;
            _local.TryGetValue(Path.GetFullPath(file.FullPathName), out local);
            bool exists = file.Exists;
            return new FileStatus
            {
                File = file,
                FullPathName = ComputeRemotePath(file),
                Exists = record != null,
                IsLocalUnknown = exists && local == null,
                IsLocalModified = exists && local != null && file.Checksum != local.Checksum,
                CanLocalBeOverwritten = !exists || !new FileInfo(file.FullPathName).IsReadOnly,
                CanParticipateCheckIn = record == null || record.CheckedOut,
                CanParticipateCheckOut = record != null && !record.CheckedOut,
                CanParticipateUndoCheckOut = record != null && record.CheckedOut,
                LatestVersionChecksum = record != null ? record.Latest.Checksum : null,
                CheckOutComment = record != null ? record.Latest.Comment : null,
                RemoteFile = record != null ? record.Latest : null,
                Local = local
            };
        }

        /// <summary>
        /// The refresh flag and log are ignored: each status is computed anew from the in-memory
        /// records on every call, so there is nothing stale to refresh and no message is logged.
        /// </summary>
        public IList<IFileStatus> GetFileStatus(IList<IFile> files, bool refresh = false, ILog log = null)
        {
            return files.Select(GetFileStatus).ToList();
        }

        public IList<IList<IRemoteFileVersion>> GetLatestChildren(IList<IRemoteFileVersion> versions)
        {
            List<IList<IRemoteFileVersion>> children = new List<IList<IRemoteFileVersion>>();
            foreach (Version version in versions)
            {
                children.Add(version.Associations
                    .Where(association => association.Data.Type == AssociationType.DESIGN)
                    .Select(association => (IRemoteFileVersion)_records[association.Child.MasterId].Latest)
                    .ToList());
            }
            return children;
        }

        public string ComputeLocalPath(IRemoteFileVersion version)
        {
            return Path.Combine(WorkingFolder, version.MasterId.Substring(2));
        }

        public string ComputeRemotePath(IFile file)
        {
            string relative = Path.GetRelativePath(WorkingFolder, Path.GetFullPath(file.FullPathName));
            if (relative == "." || relative.StartsWith("..") || Path.IsPathRooted(relative))
            {
                return null;
            }
            return "$/" + relative.Replace(Path.DirectorySeparatorChar, '/');
        }

        public Result CheckOut(IFile file)
        {
            Record record = Find(file);
            if (record == null || record.CheckedOut)
            {
                return Failure(file, "cannot be checked out");
            }
            record.CheckedOut = true;
            return new Result(true);
        }

        public Result UndoCheckOut(IFile file)
        {
            Record record = Find(file);
            if (record == null || !record.CheckedOut)
            {
                return Failure(file, "is not checked out");
            }
            record.CheckedOut = false;
            Write(file, record.Latest);
            return new Result(true);
        }

        public Result Download(IFile file, DownloadParam param = null)
        {
            Record record = Find(file);
            if (record == null)
            {
                return Failure(file, "is not in the vault");
            }
            Write(file, param != null && param.Requested != null ? (Version)param.Requested : record.Latest);
            if (param != null && param.CheckOut)
            {
                record.CheckedOut = true;
            }
            return new Result(true);
        }

        public Result CheckIn(IFile file, CheckInParam param)
        {
            string path = ComputeRemotePath(file);
            if (path == null)
            {
                return Failure(file, "is outside the working folder");
            }
            Record record = Find(file);
            if (record != null && !record.CheckedOut)
            {
                return Failure(file, "is not checked out");
            }
            if (record == null)
            {
                record = new Record();
                _records[path] = record;
            }

            Version version = NewVersion(path, file, param.Comment);
            foreach (IAssociation data in param.Children ?? new List<IAssociation>())
            {
                Record child = Find(((Association)data).Child);
                if (child != null)
                {
                    version.Associations.Add(new RemoteAssociation { Data = data, Child = child.Latest });
                }
            }
            IRemoteAssociation viewable = null;
            if (param.VisualizationFile != null)
            {
                IFile visualization = param.VisualizationFile;
                Association data = new Association(file, visualization, null) { Type = AssociationType.VIEWABLE };
                viewable = new RemoteAssociation { Data = data, Child = NewVersion(ComputeRemotePath(visualization) ?? visualization.Name, visualization, null) };
            }
            else if (param.AttachVisualization && record.Versions.Count > 0)
            {
                viewable = record.Latest.Associations.FirstOrDefault(association => association.Data.Type == AssociationType.VIEWABLE);
            }
            if (viewable != null)
            {
                version.Associations.Add(viewable);
            }

            record.Versions.Add(version);
            record.CheckedOut = param.KeepCheckOut;
            _local[Path.GetFullPath(file.FullPathName)] = version;
            return new Result(true);
        }

        public void CleanupLocalMetaData(IFile file)
        {
            _local.Remove(Path.GetFullPath(file.FullPathName));
        }

        public IList<IRemoteAssociation> GetAsBuiltAssociations(IFile file)
        {
            Record record = Find(file);
            return record != null ? record.Latest.Associations : new List<IRemoteAssociation>();
        }

        private Record Find(IFile file)
        {
            string path = ComputeRemotePath(file);
            Record record;
            return path != null && _records.TryGetValue(path, out record) ? record : null;
        }

        private static Version NewVersion(string masterId, IFile file, string comment)
        {
            return new Version
            {
                MasterId = masterId,
                Content = System.IO.File.ReadAllBytes(file.FullPathName),
                Checksum = file.Checksum,
                Comment = comment
            };
        }

        private void Write(IFile file, Version version)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file.FullPathName));
            System.IO.File.WriteAllBytes(file.FullPathName, version.Content);
            _local[Path.GetFullPath(file.FullPathName)] = version;
        }

        private static Result Failure(IFile file, string reason)
        {
            return new Result(ExitCode.COMMANDFAILURE, new Error(file.Name + " " + reason + "."));
        }
    }
}
