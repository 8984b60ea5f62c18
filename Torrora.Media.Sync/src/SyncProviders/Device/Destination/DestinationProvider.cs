using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using Torrora.Media.Common;
using Torrora.Media.Device;
using Torrora.Media.Sync.SyncSets;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Sync.SyncProviders.Device.Destination
{
    /// <summary>
    /// Gives access to the destination sync resources and forwards memory changes as
    /// MemoryInformationChanged events. Once the object is disposed, the members that check for
    /// disposal throw.
    /// </summary>
    internal sealed class DestinationProvider : DisposableBase, ISyncDestinationProvider
    {
        #region ISyncDestinationProvider Members

        public event EventHandler<MemoryInformationEventArgs> MemoryInformationChanged;

        #endregion

        private IDestinationSyncResources _syncResources;
        private bool _preparingForSync;

        internal DestinationProvider(IDestinationSyncResources syncResources)
        {
            Validate.ParamNotNull(syncResources, "syncResources");

            _syncResources = syncResources;
            // The drive event is hooked at construction. The size provider event can only be
            // hooked after InitializeDestinationResources has built the sync resources.
            _syncResources.DriveInfo.DriveInfoChanged += DriveInfoChanged;
        }

        public IGallaViaInfo Device
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "_syncResources", Justification = "Should never be null.")]
            get
            {
                Validate.NotDisposed(this);
                return _syncResources.Device;
            }
        }

        public IDriveInfo Drive
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "_syncResources", Justification = "Should never be null.")]
            get
            {
                Validate.NotDisposed(this);
                return _syncResources.DriveInfo;
            }
        }

        IDestinationContent ISyncDestinationProvider.Content
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "_syncResources", Justification = "Should never be null.")]
            get
            {
                Validate.NotDisposed(this);
                return _syncResources.DestinationContent;
            }
        }

        IDestinationSizeProvider ISyncDestinationProvider.SizeProvider
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "_syncResources", Justification = "Should never be null.")]
            get
            {
                Validate.NotDisposed(this);
                return _syncResources.SizeProvider;
            }
        }

        IDestinationAssignedPaths ISyncDestinationProvider.AssignedPaths
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "_syncResources", Justification = "Should never be null.")]
            get
            {
                Validate.NotDisposed(this);
                return _syncResources.DestinationAssignedPaths;
            }
        }

        void ISyncSelectionListener.OnSourceSelectionChanged(SelectionChangedEventArgs args)
        {
            Validate.NotDisposed(this);
            // Listeners receive the selection wrapped with the device compatibility, and are
            // notified before memory information is raised so it reflects the new paths and sizes.
            CompatibleSelectionChangedEventArgs newArgs = new CompatibleSelectionChangedEventArgs(args, _syncResources.Compatibility);
            foreach (ISyncSelectionListener selectionListener in SelectionListeners)
            {
                selectionListener.OnSourceSelectionChanged(newArgs);
            }
            RaiseMemoryInformationChanged();
        }

        IContentCompatibility ISyncDestinationProvider.Compatibility
        {
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "_syncResources", Justification = "Should never be null.")]
            get
            {
                Validate.NotDisposed(this);
                return _syncResources.Compatibility;
            }
        }

        /// <summary>
        /// This flag is never reset here, so once sync preparation starts, this provider raises no
        /// more memory updates of its own. Updates coming from the size provider are still
        /// forwarded.
        /// </summary>
        void ISyncDestinationProvider.PrepareForSync()
        {
            _preparingForSync = true;
        }

        public void InitializeDestinationResources(IntegerLibraryId id, GetTransactionFileRemovalQueueDelegate getTransactionFileRemovalQueue)
        {
            _syncResources.InitializeDestinationResources(id, getTransactionFileRemovalQueue);
            // need to add the drive listeners a second time because the sync resources need to be built first
            _syncResources.SizeProvider.MemoryInformationChanged += OnMemoryInformationChanged;
        }

        private void OnMemoryInformationChanged(object sender, MemoryInformationEventArgs e)
        {
            Eventer.Raise(this, MemoryInformationChanged, e);
        }
        
        /// <summary>
        /// The assigned paths are notified before the size provider.
        /// </summary>
        private IEnumerable<ISyncSelectionListener> SelectionListeners
        {
            get
            {
                yield return _syncResources.DestinationAssignedPaths;
                yield return _syncResources.SizeProvider;
            }
        }

        public IReadOnlySyncSet ActiveSyncSet
        {
            get { return _syncResources.SyncSet; }
        }

        private void DriveInfoChanged(object sender, EventArgs e)
        {
            // need this because of the timing of drive info changed
            //  the sizeProvider is notified after the information
            //  title, etc is updated so the memory info has to be raised manually
            //  for the update, even if the memory info is the same
            RaiseMemoryInformationChanged();
        }

        private void RaiseMemoryInformationChanged()
        {
            // added preparingForSync check because of raise in PlaylistsReassigned
            //  causing a drive health check in middle of syncing which would cause many network errors
            if ((_syncResources.SizeProvider != null) && (!_preparingForSync))
            {
                IMemoryInformation memoryInformation;
                try
                {
                    memoryInformation = _syncResources.SizeProvider.GetMemoryInformation();
                }
                catch (DriveNotReadyException nre)
                {
                    // the drive is not ready but no error popped up
                    //  and memory info is being pulled correctly
                    // likely the case where this happens:
                    // device is almost out of space when an update is downloaded at the same time
                    LogManager.FENRETOLogger.WriteExceptionToLog(nre, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                    // not sure what to do here, shouldn't pop up connectprompt because it has no context
                    //  or enough info to pop up a useful prompt, just exit the method and hope the next
                    //  item selection raises the event and something can fix it
                    return;
                }

                Eventer.Raise(this, MemoryInformationChanged, new MemoryInformationEventArgs(memoryInformation));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _syncResources != null)
            {
                // The event is unhooked before the resources are disposed, so a disposed size
                // provider can no longer call back into this object.
                IDestinationSizeProvider sizeProvider = _syncResources.SizeProvider;
                if (sizeProvider != null)
                {
                    sizeProvider.MemoryInformationChanged -= OnMemoryInformationChanged;
                }
                _syncResources.DriveInfo.DriveInfoChanged -= DriveInfoChanged;
                _syncResources.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
