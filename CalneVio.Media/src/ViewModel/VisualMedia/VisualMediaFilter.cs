/*
 * Case-insensitive substring filter on media item names, with value equality on the filter string.
 */
using CalneVio.Media.ViewModel.VisualMedia;

namespace CalneVio.Media.ViewModel.VisualMedia
{
    public class VisualMediaFilter : IFilter<VisualMediaItemViewModel>
    {
        // Takes a VisualMediaItemViewModel and tells us whether or not it matches the filter string
        public VisualMediaFilter(string filterString)
        {
            FilterString = filterString;
        }

        public string FilterString { get; private set; }

        public bool Apply(VisualMediaItemViewModel item)
        {
            // Null or empty matches everything; otherwise both sides are lowered, so "Cat" matches
            // "concatenate.jpg".
            return string.IsNullOrEmpty(FilterString) ||
                   item.MediaItem.Name.ToLowerInvariant().Contains(FilterString.ToLowerInvariant());
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a subclass never equals a
            // VisualMediaFilter.
            if (obj.GetType() != typeof (VisualMediaFilter)) return false;

            var filter = (VisualMediaFilter) obj;
            return Equals(filter.FilterString, FilterString);
        }

        public override int GetHashCode()
        {
            return (FilterString != null ? FilterString.GetHashCode() : 0)*397;
        }
    }
}
