/*
 * Tracks one file of a check-in, either the host or a direct child: its original local file, the
 * destination it will be checked in from, the remote status of both, and where the application
 * currently has it open. CheckInDataSet assigns Destination and the statuses, calls
 * ValidateDestination before Relocate, and reads Current and Relocated afterwards to decide what
 * to reopen or delete.
 */
using System;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Framework.Services;
using Autodesk.DataManagement.Addin.Framework.Services.Messaging;
using Autodesk.DataManagement.Addin.Framework.Utilities;

namespace Autodesk.DataManagement.Addin.Workflow
{
    /// <summary>
    /// Data manager for single checkin file and its children
    /// </summary>
    class CheckInData
    {
        /// <summary>
        /// Marks the host, which ValidateDestination refuses to place over any existing remote
        /// file.
        /// </summary>
        bool _isHost;
        IAppConnector _appConnector;

        public CheckInData(IFile source, IAppConnector appConnector, bool isHost = false)
        {
            Source = source;
            _isHost = isHost;
            _appConnector = appConnector;
            Current = source;
            Relocated = false;
            IsBlocked = false;
        }

        /// <summary>
        /// Local full path name
        /// </summary>
        public IFile Source { get; private set;}
        
        /// <summary>
        /// Status of remote location represented by source
        /// </summary>
        public IFileStatus SourceStatus { get; set;}

        /// <summary>
        /// Local and remote full path name after relocation
        /// </summary>
        public IFile Destination { get; set; }

        /// <summary>
        /// Status of remote location represented by destination
        /// </summary>
        public IFileStatus DestinationStatus { get; set; }

        /// <summary>
        /// Current local full path name.
        /// </summary>
        public IFile Current { get; private set; }

        /// <summary>
        /// True only when a destination is set and differs from the source; a file inside a data
        /// folder gets Source as its own destination and so never moves.
        /// </summary>
        public bool RelocationRequired
        {
            get
            {
                return Destination != null && !Destination.Equals(Source);
            }
        }

        public bool ValidateDestination(out string error)
        {
            error = null;
            if (!RelocationRequired)
            {
                return true;
            }

            // A remote file at the destination blocks the move for the host in every case, and for
            // a child unless the latest remote version carries the source's checksum, that is, the
            // same content.
            if (DestinationStatus.Exists && (_isHost || DestinationStatus.LatestVersionChecksum != Source.Checksum))
            {
                error = string.Format(Resource.ErrCheckInExists, DestinationStatus.FullPathName);
                return false;
            }

            // An existing local file at the destination is accepted only when its checksum equals
            // the source's.
            if (Destination.Exists)
            {
                if (Destination.Checksum != Source.Checksum)
                {
                    error = string.Format(Resource.ErrCheckInExists, Destination.FullPathName);
                    return false;
                }
            }
            return true;
        }

        public void Relocate()
        {
            if (!RelocationRequired)
            {
                return;
            }

            string destinationPath = Destination.FullPathName;
            // When the application moves the open file itself, Current follows to the destination.
            // When it returns null, the file is copied on disk and Current stays on Source,
            // because the application still holds the original.
            IFile destination = _appConnector.RelocateFile(Source, destinationPath);
            if (destination == null)
            {
                FileManager.Copy(Source, Destination);
                destination = new Autodesk.DataManagement.Addin.Framework.Services.File(destinationPath);
            }
            else
            {
                Current = Destination;
            }
            Destination = destination;
            Relocated = true;
        }

        /// <summary>
        /// Participation depends only on the source status, never on the destination status.
        /// </summary>
        public bool IsParticipating
        {
            get { return SourceStatus.CanParticipateCheckIn; }
        }

        public bool IsBlocked { get; set; }
        public bool Relocated { get; private set; }
        
    }
}
