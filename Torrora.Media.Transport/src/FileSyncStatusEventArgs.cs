using System;

namespace Torrora.Media.Transport
{
    /// <summary>
    /// Progress report for a sync: the current operation, progress ticks, transcode progress and
    /// the file involved.
    /// </summary>
    public class FileSyncStatusEventArgs : EventArgs
    {
        private string _fileName;

        public enum Operation
        {
            ImportingAlbumArt,
            Copying,
            Moving,
            Removing,
            Scaling,
            Transcoding,
            Discovering,
            PreparingDelete,
            None,
            SyncComplete,
            // Names the command runner (Torrora.Media.CommandRunner) uses.
            In = Copying,
            // Names the media feature module (CalneVio.Media) uses.
            Discovery = Discovering, DownloadArt = ImportingAlbumArt,
            Move = Moving,
            Delete = Removing,
            Conversion = Transcoding,
            // Names the Documents feature (CalneVio.Documents) uses: aliases, and two new values.
            CopyFile = Copying,
            Remove = Removing,
            PreDeleteCounting = PreparingDelete,
            CopyFolder = SyncComplete + 1,
            Starting,
            // Name the media sync engine (Torrora.Media.Sync) uses.
            Other
        }

        public DataTransportStatus DataTransportStatus { get; set; }
        public Operation CurrentOperation = Operation.None;
        public int CurrentProgressIncrement { get; set; }
        public int TotalProgressTicks { get; set; }
        /// <summary>
        /// Both transcode values are -1 until a transcode reports progress.
        /// </summary>
        public int TranscodeProgress = -1;
        public int TranscodeTimeRemaining = -1;

        public string FileName
        {
            // Never returns null; an unset name reads as an empty string.
            get { return _fileName == null ? string.Empty : _fileName; }
            set { _fileName = value; }
        }
    }
}
