using System;

namespace CalneVio.Media.ViewModel.FileSystem
{
    public class ComputerFsdsFilter : IFilter<MediaItemViewModel>
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the ComputerFsdsFilter class.
        /// </summary>
        /// <param name="filterString">The string to filter against the media
        ///                            items.</param>
        /// <param name="hideUnselected">Determines if items not checked should
        ///                              be ignored.</param>
        public ComputerFsdsFilter(string filterString, bool hideUnselected)
        {
            FilterString = filterString;
            HideUnselected = hideUnselected;
        }

        /// <summary>
        /// Initializes a new instance of the ComputerFsdsFilter class.
        /// </summary>
        public ComputerFsdsFilter()
        {
            FilterString = string.Empty;
            HideUnselected = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether unchecked items should show.
        /// </summary>
        public bool HideUnselected { get; set; }
        /// <summary>
        /// Gets or sets the marquee filter string.
        /// </summary>
        public string FilterString { get; set; }

        #endregion

        #region IFilter<MediaItem> Members

        /// <summary>
        /// Applies the filter to the specified item.
        /// </summary>
        /// <param name="item">The media item.</param>
        /// <returns>True to show it in the filtered list, false to hide 
        ///          it.</returns>
        public bool Apply(MediaItemViewModel item)
        {
            // Text matching is case-insensitive substring matching on the name; a null or empty
            // filter string matches every name.
            return (string.IsNullOrEmpty(FilterString) || item.MediaItem.Name.ToLowerInvariant().Contains(FilterString.ToLowerInvariant())) &&
            (HideUnselected == false || (HideUnselected && item.Checked));
        }

        public bool Equals(ComputerFsdsFilter other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // String equality here is ordinal and case-sensitive, unlike Apply, so filters
            // differing only in case are not equal.
            return Equals(other.FilterString, FilterString) && other.HideUnselected.Equals(HideUnselected);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type check keeps subclasses from being equal to this class.
            if (obj.GetType() != typeof (ComputerFsdsFilter)) return false;
            return Equals((ComputerFsdsFilter) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null filter string hashes to 0, which matches Equals treating two null strings
                // as equal.
                return ((FilterString != null ? FilterString.GetHashCode() : 0)*397) ^ HideUnselected.GetHashCode();
            }
        }
    }

        #endregion
}
