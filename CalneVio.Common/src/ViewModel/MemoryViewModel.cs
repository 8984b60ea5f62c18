/*
 * Holds the display state for a memory usage bar: capacity, byte counts per content category, used
 * and free percentages, status messages and visibility flags, each exposed as a property that
 * raises a change notification. Nothing here derives one value from another; callers compute the
 * numbers and assign them. The bar's segments live in Items as RangeViewModel objects.
 * AddAllMemoryRangeViewModels swaps in a new set of segments, and Dispose releases the current
 * ones, so each segment's lifetime is bounded by its stay in Items.
 */
using System.Collections.ObjectModel;
using CalneVio.Common.Converters;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Display state for a memory usage bar. Setters only store and notify. Changing Capacity or
    /// any byte count does not recompute the percentages, so the caller must keep them consistent.
    /// </summary>
    public class MemoryViewModel : ViewModelBase
    {
        private bool _appStorage;
        private long _capacity;
        private long _exceededSpace;
        private long _freeAfterSync;
        private double _freeAfterSyncPercent;
        private bool _isTaskInProgress;
        private bool _memoryOverflow;
        private bool _showMemoryDivisionLines;
        private bool _showZero;
        private SpaceAfterSyncSuffix _spaceAfterSyncSuffix;
        private double _usedAfterSyncPercent;
        private double _usedPercent;
        private string _waitingStatusMessage;
        private string _spaceAfterSyncStatusMessage;
        private bool _useRetailSizes;
        /// <summary>
        /// Kept apart from _capacity: setting InternalCapacity leaves Capacity unchanged, and the
        /// reverse also holds.
        /// </summary>
        private long _internalCapacity;

        /// <summary>
        /// The suffix is written straight to the field, so no change is raised for its default of
        /// SpaceLeft. The two lines above go through their setters and do raise.
        /// </summary>
        public MemoryViewModel()
        {
            // Items is assigned only here, because its setter is private.
            this.Items = new ObservableCollection<RangeViewModel>();
            this.IsTaskInProgress = false;
            this.WaitingStatusMessage = null;
            // The enum value is resolved even though a property of the same name exists, because
            // C# lets a member access through a name shared by a property and its type reach the
            // type's static members.
            _spaceAfterSyncSuffix = SpaceAfterSyncSuffix.SpaceLeft;
        }

        /// <summary>
        /// The same collection instance is kept for the object's lifetime, so views bound to it
        /// stay attached. Only its contents change.
        /// </summary>
        public ObservableCollection<RangeViewModel> Items { get; private set; }

        public bool AppStorage
        {
            get
            {
                return _appStorage;
            }
            set
            {
                // There is no equality check, so assigning the value already held still raises
                // PropertyChanged; every setter in this class follows this pattern.
                _appStorage = value;
                // The property name is passed as a literal, so renaming a property requires
                // changing its string too, or listeners get a name that matches nothing.
                OnPropertyChanged("AppStorage");
            }
        }

        public bool MemoryOverflow
        {
            get
            {
                return _memoryOverflow;
            }
            set
            {
                _memoryOverflow = value;
                OnPropertyChanged("MemoryOverflow");
            }
        }

        public bool IsTaskInProgress
        {
            get
            {
                return _isTaskInProgress;
            }
            set
            {
                _isTaskInProgress = value;
                OnPropertyChanged("IsTaskInProgress");
            }
        }

        public string WaitingStatusMessage
        {
            get
            {
                return _waitingStatusMessage;
            }
            set
            {
                _waitingStatusMessage = value;
                OnPropertyChanged("WaitingStatusMessage");
            }
        }

        public string SpaceAfterSyncStatusMessage
        {
            get
            {
                return _spaceAfterSyncStatusMessage;
            }
            set
            {
                _spaceAfterSyncStatusMessage = value;
                OnPropertyChanged("SpaceAfterSyncStatusMessage");
            }
        }

        public long Capacity
        {
            get
            {
                return _capacity;
            }
            set
            {
                _capacity = value;
                OnPropertyChanged("Capacity");
            }
        }

        public long InternalCapacity
        {
            get
            {
                return _internalCapacity;
            }
            set
            {
                _internalCapacity = value;
                OnPropertyChanged("InternalCapacity");
            }
        }

        /// <summary>
        /// ExceededSpace and MemoryOverflow are independent: assigning a positive ExceededSpace
        /// does not set MemoryOverflow, and callers must set both.
        /// </summary>
        public long ExceededSpace
        {
            get
            {
                return _exceededSpace;
            }
            set
            {
                _exceededSpace = value;
                OnPropertyChanged("ExceededSpace");
            }
        }

        public long FreeAfterSync
        {
            get
            {
                return _freeAfterSync;
            }
            set
            {
                _freeAfterSync = value;
                OnPropertyChanged("FreeAfterSync");
            }
        }

        /// <summary>
        /// No range is enforced, so a percentage below 0 or above 100 is stored and reported
        /// exactly as given.
        /// </summary>
        public double FreeAfterSyncPercent
        {
            get
            {
                return _freeAfterSyncPercent;
            }
            set
            {
                _freeAfterSyncPercent = value;
                OnPropertyChanged("FreeAfterSyncPercent");
            }
        }

        public double UsedAfterSyncPercent
        {
            get
            {
                return _usedAfterSyncPercent;
            }
            set
            {
                _usedAfterSyncPercent = value;
                OnPropertyChanged("UsedAfterSyncPercent");
            }
        }

        public double UsedPercent
        {
            get
            {
                return _usedPercent;
            }
            set
            {
                _usedPercent = value;
                OnPropertyChanged("UsedPercent");
            }
        }

        public bool ShowMemoryDivisionLines
        {
            get
            {
                return _showMemoryDivisionLines;
            }
            set
            {
                _showMemoryDivisionLines = value;
                OnPropertyChanged("ShowMemoryDivisionLines");
            }
        }

        public SpaceAfterSyncSuffix SpaceAfterSyncSuffix
        {
            get
            {
                return this._spaceAfterSyncSuffix;
            }
            set
            {
                this._spaceAfterSyncSuffix = value;
                this.OnPropertyChanged("SpaceAfterSyncSuffix");
            }
        }

        public bool ShowZero
        {
            get
            {
                return _showZero;
            }
            set
            {
                _showZero = value;
                OnPropertyChanged("ShowZero");
            }
        }

        /// <summary>
        /// Only stored and announced here; nothing in this class reads the flag.
        /// </summary>
        public bool UseRetailSizes
        {
            get
            {
                return _useRetailSizes;
            }
            set
            {
                this._useRetailSizes = value;
                OnPropertyChanged("UseRetailSizes");
            }
        }

        /// <summary>
        /// Each segment is disposed before the list is cleared. Afterwards Items is empty but not
        /// null.
        /// </summary>
        private long _musicSize;

        /// <summary>
        /// The category sizes are not checked against Capacity or FreeSpace, so their sum may
        /// differ from the capacity.
        /// </summary>
        public long MusicSize
        {
            get
            {
                return _musicSize;
            }
            set
            {
                _musicSize = value;
                OnPropertyChanged("MusicSize");
            }
        }

        private long _pictureSize;

        public long PictureSize
        {
            get
            {
                return _pictureSize;
            }
            set
            {
                _pictureSize = value;
                OnPropertyChanged("PictureSize");
            }
        }

        private long _videoSize;

        public long VideoSize
        {
            get
            {
                return _videoSize;
            }
            set
            {
                _videoSize = value;
                OnPropertyChanged("VideoSize");
            }
        }

        private long _documentSize;

        public long DocumentSize
        {
            get
            {
                return _documentSize;
            }
            set
            {
                _documentSize = value;
                OnPropertyChanged("DocumentSize");
            }
        }

        private long _freeSpace;

        /// <summary>
        /// FreeSpace is separate from FreeAfterSync; each must be assigned on its own.
        /// </summary>
        public long FreeSpace
        {
            get
            {
                return _freeSpace;
            }
            set
            {
                _freeSpace = value;
                OnPropertyChanged("FreeSpace");
            }
        }

        private bool _drivesMounted;

        public bool DrivesMounted
        {
            get
            {
                return _drivesMounted;
            }
            set
            {
                _drivesMounted = value;
                OnPropertyChanged("DrivesMounted");
            }
        }

        private bool _showMemoryBar;

        public bool ShowMemoryBar
        {
            get
            {
                return _showMemoryBar;
            }
            set
            {
                _showMemoryBar = value;
                OnPropertyChanged("ShowMemoryBar");
            }
        }

        /// <summary>
        /// Replaces the ranges of the memory bar with the given ones.
        /// </summary>
        public void AddAllMemoryRangeViewModels(System.Collections.Generic.IList<MemoryRangeViewModel> memoryRangeViewModels)
        {
            // The old segments are disposed before the collection is emptied. Any instance found
            // both in Items and in the new list is disposed here and then added back below.
            foreach (var rangeViewModel in this.Items)
            {
                rangeViewModel.Dispose();
            }
            // Clear raises a single Reset notification, and each Add that follows raises its own
            // Add notification, so bound views see the bar empty first and then filled one item at
            // a time.
            this.Items.Clear();
            // A null list throws here, after the old segments have already been disposed and
            // removed, which leaves Items empty. An empty list also leaves Items empty, without
            // error.
            foreach (var rangeViewModel in memoryRangeViewModels)
            {
                this.Items.Add(rangeViewModel);
            }
        }

        /// <summary>
        /// Segments are released only when disposing is true; when it is false, control goes
        /// straight to the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var rangeViewModel in this.Items)
                {
                    rangeViewModel.Dispose();
                }

                // Cleared after the loop rather than inside it, because changing an
                // ObservableCollection while enumerating it throws InvalidOperationException.
                this.Items.Clear();
            }

            // The base class is called last, so its cleanup runs after every segment has been
            // disposed and removed.
            base.Dispose(disposing);
        }
    }
}
