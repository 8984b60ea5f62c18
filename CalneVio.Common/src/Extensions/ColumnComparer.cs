using System.Collections;
using System.ComponentModel;

namespace CalneVio.Common.Extensions
{
    /// <summary>
    /// The custom sort of a list view column: clicking the column again reverses the direction;
    /// subclasses compare items and multiply by ColumnDirectionAsInt.
    /// </summary>
    public abstract class ColumnComparer : IComparer
    {
        private readonly ListSortDirection _defaultDirection;

        protected ColumnComparer(ListSortDirection defaultDirection)
        {
            _defaultDirection = defaultDirection;
            ColumnDirection = defaultDirection;
        }

        public ListSortDirection ColumnDirection { get; private set; }

        /// <summary>1 ascending, -1 descending.</summary>
        protected int ColumnDirectionAsInt
        {
            get { return ColumnDirection == ListSortDirection.Ascending ? 1 : -1; }
        }

        public void SwitchDirection()
        {
            ColumnDirection = ColumnDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
        }

        public void ResetDefaultColumnDirection()
        {
            ColumnDirection = _defaultDirection;
        }

        public abstract int Compare(object x, object y);
    }
}
