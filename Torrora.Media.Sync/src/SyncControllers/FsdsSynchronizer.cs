namespace Torrora.Media.Sync.SyncControllers
{
    using Torrora.Common.Filesystem;
    using Torrora.Common.Utilities;
    using Torrora.Media.Sync.SyncControllers.DesktopToDevice;
    using Torrora.Media.Sync.SyncProviders;
    using Torrora.Media.Device;
    using Torrora.Application.Utilities.Constants;

    /// <summary>
    /// Container class allowing for Filesystem based sync to be performed.
    /// </summary>
    internal class FsdsSynchronizer : Synchronizer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FsdsSynchronizer" /> class.
        /// </summary>
        /// <param name="sourceProvider">The source provider.</param>
        /// <param name="destinationProvider">The destination provider.</param>
        public FsdsSynchronizer(ISyncSourceProvider sourceProvider, ISyncDestinationProvider destinationProvider) : base(sourceProvider, destinationProvider)
        {
        }

        /// <summary>
        /// Finalizes the sync.
        /// </summary>
        protected override void FinalizeSync()
        {
            Validate.NotDisposed(this);
            // The flag is reset so that a new preparation is required before the next sync.
            this._isPrepared = false;

            try
            {
                // The drive may have been disconnected during the sync; the refresh and watcher
                // restart are skipped then, and a disconnect that is noticed only during the
                // refresh is logged instead of thrown.
                if (this.Drive != null && this.Drive.IsReady)
                {
                    // Drive info is refreshed and marked for recalculation because the sync
                    // changed what the device holds; this is followed by re-enabling the watcher
                    // that PrepareForSync turned off.
                    this.Drive.UpdateDriveInfo(SpaceNotifyPolicy.IndicateMediaDataShouldBeRecalculated);
                    this.Drive.EnableDriveSpaceWatcher(true);
                }
            }
            catch (DriveNotReadyException dnre)
            {
                Torrora.Application.Logging.LogManager.FENRETOLogger.WriteExceptionToLog(dnre, LogConstants.LOG_ID_DISCONNECT);
            }

            // The base call still records that the device has been synced, even when the drive was
            // not ready.
            base.FinalizeSync();
        }

        /// <summary>
        /// Gets the media selector.
        /// </summary>
        /// <value>The media selector.</value>
        protected override IMediaSelector Selector
        {
            get
            {
                // This returns null rather than throwing when there is no source provider, and the
                // loggers receive that null.
                if (this._sourceProvider != null)
                {
                    return this._sourceProvider.Selector;
                }

                return null;
            }
        }
    }
}
