using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Class that represents how much memory will be taken up for a selection of objects
    /// </summary>
    public class MemoryInformation : IMemoryInformation
    {

        private readonly Torrora.Media.Device.IDriveInfo _drive;
        private readonly long _driveCapacity;
        private readonly long _driveFreeSpace;
        private readonly long _driveReservedSpace;
        private readonly long _existingSize;
        private readonly long _freedSize;
        private long _selectedSize;

        public MemoryInformation(Torrora.Media.Device.IDriveInfo drive, long selectedSize, long existingSize, long freedSize)
        {
            Validate.ParamNotNull(drive, "drive");
            // Construction fails with DriveNotReadyException for a drive that is not ready, since
            // the sizes below are read from it only once.
            Validate.AssertIsTrue<DriveNotReadyException>(drive.IsReady);

            _selectedSize = selectedSize;
            _existingSize = existingSize;
            _freedSize = freedSize;

            _drive = drive;
            _driveCapacity = drive.Capacity;
            _driveFreeSpace = drive.FreeSpace;
            _driveReservedSpace = drive.ReservedSpace;
            InternalCapacity = drive.Space.InternalCapacity;
        }

        /// <summary>
        /// This returns the actual used size of the disk
        /// </summary>
        public long ActualSize
        {
            get
            {
                // Reserved space counts as used, capped at capacity; e.g. capacity 16, free 2,
                // reserved 3 gives 17, reported as 16.
                long actualSize = _driveCapacity - _driveFreeSpace + _driveReservedSpace;
                if (actualSize >= _driveCapacity)
                {
                    return _driveCapacity;
                }

                return actualSize;
            }
        }

        /// <summary>
        /// This represets the size that is free minus the selected Size. It calculates the amount of space you have free to
        /// add songs.
        /// </summary>
        public long AvailableSize
        {
            get
            {
                // E.g. free 10, reserved 1, freed 2, selected 4 gives 7; a negative result means
                // the selection does not fit.
                long availableSize = _driveFreeSpace - _driveReservedSpace + _freedSize - _selectedSize;

                // use an adjusted availablesize just in case the storage service underreports the amount of available space
                return GetAdjustedAvailableSize(availableSize);
            }
        }
        
        /// <summary>
        /// Available size adjusted to include spot for existing tracks. Used for showing how much we can fit on device, not for calculations.
        /// </summary>
        public long AvailableSizeForSelection
        {
            get
            {
                // Adds the existing content back in because syncing replaces it; for display only,
                // not for fit checks.
                return _existingSize + _driveFreeSpace - _driveReservedSpace;
            }
        }

        /// <summary>
        /// This is the actual memory size of the source. If you have a 16 gb device, this is 16 gb.
        /// </summary>
        public long Capacity
        {
            get
            {
                return _driveCapacity;
            }
        }

        /// <summary>
        /// Checks to see if the internal disk is full. 
        /// </summary>
        public bool DiskFull
        {
            get
            {
                return UsedSize >= _driveCapacity;
            }
        }

        /// <summary>
        /// This is the free space of the disk at the time the memory information is created.
        /// </summary>
        public long DriveFreeSpace
        {
            get { return _driveFreeSpace; }
        }

        /// <summary>
        /// This represents the amount of space that is needed for the selection
        /// to fit into the free space available on the source. This number will be 0 if
        /// the selected objects fit in the space available on the source.
        /// </summary>
        public long ExceededSpace
        {
            get
            {
                if (AvailableSize < 0)
                {
                    // AvailableSize is recomputed on each read; the shortfall is its magnitude
                    // when negative.
                    return Math.Abs(AvailableSize);
                }

                return 0;
            }
        }

        /// <summary>
        /// This represents the amount of existing size on the source that is contributing 
        /// to the amount of used space.
        /// </summary>
        public long ExistingSize
        {
            get { return _existingSize; }
        }

        /// <summary>
        /// This represents the amount of size that will be free on the source if the user selected
        /// the given number of objects.
        /// </summary>
        public long FreeSize
        {
            get
            {
                if (SelectionFitsAvailableSpace == false)
                {
                    return 0;
                }

                return AvailableSize;
            }
        }

        /// <summary>
        /// This represents the amount of size that will be deleted from the source when the user selects
        /// the given number of objects.
        /// </summary>
        public long FreedSize
        {
            get { return _freedSize; }
        }

        /// <summary>
        /// This returns the size available on the internal device
        /// This will be -1 if nothing is loaded. Don't use it.
        /// </summary>
        public long InternalCapacity
        {
            get;
            private set;
        }

        /// <summary>
        /// This is the amount of selected size that is contributing to the amount of 
        /// used space on the device if the selected objects are sync'ed to the device.
        /// </summary>
        public long SelectedSize
        {
            get { return _selectedSize; }
        }

        /// <summary>
        /// Checks if our selection size is lower than our available space
        /// </summary>
        public bool SelectionFitsAvailableSpace
        {
            get
            {
                return AvailableSize >= 0;
            }
        }

        /// <summary>
        /// This is the amount of size that will be occupied by sync'ing the given number
        /// of selected objects.
        /// </summary>
        public long SyncSize
        {
            get { return SelectedSize + ExistingSize; }

        }

        /// <summary>
        /// This is the amount of size that will be occupied by having the selected 
        /// amount of size deleted.
        /// </summary>
        public long ToBeDeletedSize
        {
            get { return _freedSize; }
        }

        /// <summary>
        /// This returns the amount of internal storage that is going to be used 
        /// for sync if the amount selected by the user is selected.
        /// </summary>
        public long UsedSize
        {
            get
            {
                // Clamped to the range from reserved space to capacity by GetAdjustedUsedSize.
                long usedSpace = _driveCapacity - _driveFreeSpace - _existingSize - _freedSize + _driveReservedSpace;
                return GetAdjustedUsedSize(usedSpace);
            }
        }

        /// <summary>
        /// This sums two MemoryInformation together and returns a new MemoryInformation object
        /// </summary>
        public MemoryInformation Combine(IMemoryInformation memoryInformation)
        {
            if (memoryInformation == null)
            {
                return this;
            }
            
            // Only sizes on the same drive can be summed; drive figures are re-read from this
            // drive by the new instance.
            if (memoryInformation.IsUsingDrive(this._drive))
            {
                var memInfo = new MemoryInformation(_drive, this._selectedSize + memoryInformation.SelectedSize,
                                              this._existingSize + memoryInformation.ExistingSize, this._freedSize + memoryInformation.FreedSize);
                return memInfo;
            }

            throw new InvalidOperationException("You cannot combine two IMemoryInformation objects together that use a different source drive.");
        }

        /// <summary>
        /// Checks to see if we are using this drive
        /// </summary>
        /// <param name="drive"></param>
        /// <returns></returns>
        public bool IsUsingDrive(Torrora.Media.Device.IDriveInfo drive)
        {
            return _drive.Equals(drive);
        }

        private long GetAdjustedAvailableSize(long availableSize)
        {
            // Caps availability by what capacity allows once reserved space and the sync content
            // are counted; e.g. capacity 16, reserved 1, sync 12 caps at 3.
            long actualMaxSize = _driveCapacity - _driveReservedSpace - SyncSize;
            if (availableSize > actualMaxSize)
            {
                availableSize = actualMaxSize;
            }

            return availableSize;
        }

        private long GetAdjustedUsedSize(long usedSize)
        {
            if (usedSize > _driveCapacity)
            {
                usedSize = _driveCapacity;
            }
            else if (usedSize < _driveReservedSpace)
            {
                usedSize = _driveReservedSpace;
            }

            return usedSize;
        }

        /// <summary>
        /// These are calculations that are made if the user selects any given playlists.
        /// This gives us the totals of size for the additional size we can stuff on disk.
        /// We will need to include the playlist sizes and so on. 
        /// </summary>
        /// <param name="largestPossibleAutofillSize"></param>
        internal void AdjustMemoryInformationForAutofill(long largestPossibleAutofillSize)
        {
            // Autofill grows the selection by the smaller of the remaining available size and the
            // room left below the autofill limit, and only when the selection already fits.
            long availableSpaceOnDevice = largestPossibleAutofillSize - SyncSize;
            if (SelectionFitsAvailableSpace && availableSpaceOnDevice > 0)
            {
                long stuffPlaylistSize = AvailableSize;
                if (availableSpaceOnDevice >= stuffPlaylistSize)
                {
                    // This mutates the selection, so every size derived from SelectedSize changes
                    // after the call.
                    _selectedSize += stuffPlaylistSize;
                }
                else
                {
                    _selectedSize += availableSpaceOnDevice;
                }
            }
        }
    }
}
