/*
 * Wraps a bound collection of filterable view models in its default collection view and gives that
 * view a name-ordered custom sort. The comparer orders two items by Name. It treats any pair that
 * includes a non-filterable item as equal. Conversion works one way only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using CalneVio.Media.ViewModel;

namespace CalneVio.Media.Converters
{
    public class AlphabeticalCollectionSortConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var items = value as IEnumerable<IFilterableViewModel>;

            // The cast requires the default view to be a ListCollectionView. That view is the same
            // default view other bindings to this collection see, so the sort applies to them as
            // well.
            ListCollectionView listView = (ListCollectionView)CollectionViewSource.GetDefaultView(items);

            try
            {
                listView.CustomSort = new FilterableViewModelComparer();
            }
            catch
            {
                // Attempting to set the property can potentially
                // throw exceptions, so we consume the throws and
                // just move on 
            }
            return listView;
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class FilterableViewModelComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            IFilterableViewModel left = x as IFilterableViewModel;

            IFilterableViewModel right = y as IFilterableViewModel;

            if (left != null && right != null)
            {
                // Uses string CompareTo, which compares culture-sensitively.
                return left.Name.CompareTo(right.Name);
            }

            // Returning 0 leaves any item that is not filterable unordered relative to its
            // neighbour.
            return 0;
        }
    }
}
