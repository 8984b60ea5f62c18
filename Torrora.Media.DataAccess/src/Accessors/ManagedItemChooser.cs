using System;
using Torrora.Common.Filesystem;


namespace Torrora.Media.DataAccess.Accessors {    
    /// <summary>
    /// Chooses which synced items are managed: items larger than a size threshold,
    /// plus a random sample of the remaining non-empty items.
    /// </summary>
    public sealed class ManagedItemChooser {

        //------- selection criteria
        private long _sizeThresholdInBytes;
        private int _samplePercentage;

        //------- used in selecting a randomized sample
        private readonly Random _randomizer = new Random();
         
        //------- constructors

        public ManagedItemChooser(long sizeThresholdInBytes) : this(sizeThresholdInBytes, 0) { }
        public ManagedItemChooser(int samplePercentage) : this(long.MaxValue, samplePercentage) {}
        public ManagedItemChooser(long sizeThresholdInBytes, int samplePercentage) {
            SizeThresholdInBytes = sizeThresholdInBytes;
            SamplePercentage = samplePercentage;
        }

        /// <summary>
        /// Items strictly larger than this are always chosen; the long.MaxValue used by the
        /// sample-only constructor means no item passes on size.
        /// </summary>
        public long SizeThresholdInBytes {
            get { return _sizeThresholdInBytes; }
            set {
                global::Torrora.Common.Utilities.Validate.ParamNonNegative(value, "SizeThresholdInBytes");
                _sizeThresholdInBytes = value;
            }
        }

        /// <summary>
        /// Percentage from 0 to 100; 0 turns sampling off, so only the size rule applies.
        /// </summary>
        public int SamplePercentage {
            get { return _samplePercentage; }
            set {
                global::Torrora.Common.Utilities.Validate.ParamWithinRange(value, 0, 100, "SamplePercentage");
                _samplePercentage = value;
            }
        }
        
        //------- API
        
        public System.Collections.Generic.List<IManagedItem> GetSubset(System.Collections.Generic.IDictionary<IMediaRef, ISyncedItem> items) {
            // Items are tested one at a time, so the sample is about the given percentage of the
            // items under the threshold, not an exact share.
            System.Collections.Generic.List<IManagedItem> filtered = new System.Collections.Generic.List<IManagedItem>();
            foreach (System.Collections.Generic.KeyValuePair<IMediaRef, ISyncedItem> item in items) {
                if (IsAcceptable(item.Value))
                    filtered.Add(item.Value);
            }
            return filtered;
        }
        
        /// <summary>
        /// Random for items at or below the threshold, so repeated calls on the same item can give
        /// different answers.
        /// </summary>
        public bool IsAcceptable(IManagedItem managedItem) {

            //------- size check
            if (managedItem.FileSize > _sizeThresholdInBytes) return true;

            //------- do a random check for sampling and ensure that we don't selec directories
            if (_samplePercentage > 0 &&
                _randomizer.Next(0, 100) < _samplePercentage && managedItem.FileSize > 0) return true;
                
            // Items of size zero or less are only chosen by the size rule, which needs a threshold
            // below their size.
            return false;
        }
    }
}
