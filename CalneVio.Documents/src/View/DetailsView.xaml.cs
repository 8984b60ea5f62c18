/*
 * A detail-style list of folder items built on ItemViewBase. It gives the base class its
 * FileSystemContent list box and maps the selected entries to their full paths. It limits an
 * item's hit area to one grid column and passes selection changes on to the shared rename rule.
 */
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using CalneVio.Common.Controls;
using CalneVio.Common.Models;
using CalneVio.Common.View;
using CalneVio.Documents.ViewModel;

namespace CalneVio.Documents.View
{
    /// <summary>
    /// DetailsView
    /// </summary>
    public partial class DetailsView : ItemViewBase
    {
        public DetailsView( DocumentsView documentsView )
            : base( "detailView", documentsView )
        {
            InitializeComponent();
        }

        protected override System.Collections.Generic.IEnumerable<Torrora.Common.Filesystem.IFullPath> GetSelectedContent()
        {
            // Each selected entry is cast to UIPathItem. The LINQ query is deferred, so it reads
            // the current selection each time it is enumerated.
            return FileSystemContent.SelectedItems.Cast<Utility.UIPathItem>().Select( item => item.FullPath );
        }

        protected override ListBox GetListBox()
        {
            return FileSystemContent;
        }

        protected override Rect GetItemArea( Rect itemRect )
        {
            var gridView = FileSystemContent.View as GridView;
            if( gridView != null )
            {
                var nameColumn = gridView.Columns[1]; // we use [1] so that some personality can pass this as ItemView.

                // The area keeps its position and height and takes that column's rendered width.
                // For example, a 240-wide column gives a 240-wide area. A view that is not a
                // GridView returns the rectangle unchanged.
                itemRect.Width = nameColumn.ActualWidth;
            }

            return itemRect;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged( FileSystemContent, e );            
        }
    }
}
