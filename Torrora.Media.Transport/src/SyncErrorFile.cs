/*
 * Records a file that failed to sync together with the status message explaining why, copied from
 * a transport status at construction. Instances sort by that reason's enum value, so errors with
 * the same reason end up next to each other.
 */
using System;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Transport
{
    public class SyncErrorFile : FileNotTransferred, IComparable
    {
        private readonly DataTransportStatus.StatusMessage _syncErrorReason;

        public SyncErrorFile(IFilePath filePath, IDataTransportStatus er) : base("", filePath)
        {
            _syncErrorReason = er.Message;
        }

        public SyncErrorFile(string fileTitle, IDataTransportStatus er) : base(fileTitle, null)
        {
            _syncErrorReason = er.Message;
        }

        public SyncErrorFile(IFilePath filePath, string fileTitle, IDataTransportStatus er) : base(fileTitle, filePath)
        {
            _syncErrorReason = er.Message;
        }

        public DataTransportStatus.StatusMessage SyncErrorReason
        {
            get { return _syncErrorReason; }
        }

        public int CompareTo(object theOther)
        {
            // Comparing with any object that is not a SyncErrorFile throws InvalidCastException
            // from this cast.
            var syncErrorFile = (SyncErrorFile) theOther;

            return SyncErrorReason.CompareTo(syncErrorFile.SyncErrorReason);
        }
    }
}
