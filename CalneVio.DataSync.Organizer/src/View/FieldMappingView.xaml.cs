/*
 * A user control that sorts its ListView by the first grid column as soon as the list has loaded.
 */
namespace CalneVio.DataSync.Organizer.View
{
    using System.Windows;
    using System.Windows.Controls;

    using CalneVio.Common.Extensions;

    /// <summary>
    /// Interaction logic for FieldMappingView.xaml
    /// </summary>
    public partial class FieldMappingView : UserControl
    {
        #region Constructors
        public FieldMappingView( )
        {
            this.InitializeComponent();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Sorting happens only when the sender is a ListView, its View is a GridView and that
        /// GridView has at least one column. The first column's header is cast directly, so it must
        /// be a GridViewColumnHeader element.
        /// </summary>
        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            var listView = sender as ListView;
            GridView gView = null;

            if (listView != null && (gView = (listView.View as GridView)) != null)
            {
                if (gView.Columns.Count > 0)
                {
                    listView.DoSortByColumn((GridViewColumnHeader)gView.Columns[0].Header);
                }
            }
        }
        #endregion
    }
}
