/*
 * Decides whether a media item view model is shown by matching its name against a case-insensitive
 * substring, then optionally hiding items the managed predicate accepts and optionally keeping
 * only items the camera predicate accepts. Equality and hashing use the filter string and flags,
 * never the two predicates.
 */
using System;
using Torrora.Media;

namespace CalneVio.Media.ViewModel.FileSystem
{
    public class GallaViaFsdsFilter : IFilter<MediaItemViewModel>
    {
        #region Constructors
        public GallaViaFsdsFilter(string filterString, bool isManagedItemsVisible, bool isOnlyCameraItemsVisible, Predicate<IFsdsFileItem> isItemManaged,
            Predicate<IFsdsFileItem> isCameraItem)
        {
            FilterString = filterString;
            IsManagedItemsVisible = isManagedItemsVisible;
            IsOnlyCameraItemsVisible = isOnlyCameraItemsVisible;
            IsItemManaged = isItemManaged;
            IsCameraItem = isCameraItem;
        }

        /// <summary>
        /// Starts with an empty filter string and both flags off, so Apply shows every item until
        /// the properties are changed.
        /// </summary>
        public GallaViaFsdsFilter(Predicate<IFsdsFileItem> isItemManaged, Predicate<IFsdsFileItem> isCameraItem) :
            this(String.Empty, false, false, isItemManaged, isCameraItem)
        {
            IsItemManaged = isItemManaged;
            IsCameraItem = isCameraItem;
        }
        #endregion Constructors

        #region Properties
        public string FilterString { get; set; }

        public bool IsManagedItemsVisible { get; set; }

        public bool IsOnlyCameraItemsVisible { get; set; }

        private Predicate<IFsdsFileItem> IsItemManaged { get; set; }

        private Predicate<IFsdsFileItem> IsCameraItem { get; set; }
        #endregion Properties

        #region Methods
        public bool Apply(MediaItemViewModel item)
        {
            // A null or empty FilterString matches every name; otherwise both sides are lowercased
            // with the invariant culture, so "IMG" matches "img_01.jpg".
            bool show = String.IsNullOrEmpty(FilterString) || item.MediaItem.Name.ToLowerInvariant().Contains(FilterString.ToLowerInvariant());
            if (!IsManagedItemsVisible)
            {
                // Managed items are dropped only while IsManagedItemsVisible is false.
                show &= !IsItemManaged(item.MediaItem);
            }
            if (IsOnlyCameraItemsVisible)
            {
                // With this flag on, an item must also pass IsCameraItem to stay visible.
                show &= IsCameraItem(item.MediaItem);
            }
            return show;
        }

        public bool Equals(GallaViaFsdsFilter other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Filters with different predicates but the same string and flags count as equal.
            return Equals(other.FilterString, FilterString) && other.IsManagedItemsVisible.Equals(IsManagedItemsVisible) && other.IsOnlyCameraItemsVisible.Equals(IsOnlyCameraItemsVisible);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact type check means an instance of a derived type never equals this one.
            if (obj.GetType() != typeof(GallaViaFsdsFilter))
            {
                return false;
            }
            return Equals((GallaViaFsdsFilter)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // IsOnlyCameraItemsVisible is left out of the hash, so filters differing only in
                // that flag share a hash code while still comparing unequal.
                return ((FilterString != null ? FilterString.GetHashCode() : 0) * 397) ^ IsManagedItemsVisible.GetHashCode();
            }
        }
        #endregion Methods
    }
}
