using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Torrora.Common.Filesystem;
using CalneVio.Documents.Utility;
using CalneVio.Documents.ViewModel;

namespace CalneVio.Documents.View
{
    /// <summary>
    /// Represents the icon view for the Documents user control.
    /// </summary>
    public partial class IconView
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IconView"/> class.
        /// </summary>
        /// <param name="documentsView"><see cref="DocumentsView"/> object containing this icon view instance.</param>
        public IconView(DocumentsView documentsView) : base("iconView", documentsView)
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Protected Methods

        protected override IEnumerable<IFullPath> GetSelectedContent()
        {
            // The cast assumes every selected item is a UIPathItem; any other item type in the
            // bound collection would throw here.
            return FileSystemContent.SelectedItems
                .Cast<UIPathItem>().Select(item => item.FullPath);
        }

        protected override ListBox GetListBox()
        {
            return FileSystemContent;
        }

        /// <summary>
        /// Icon items are hit-tested on their whole container rectangle, so the rectangle is
        /// returned unchanged.
        /// </summary>
        protected override Rect GetItemArea(Rect itemRect)
        {
            return itemRect;
        }

        #endregion

        /// <summary>
        /// Forwards the list box as the sender so the base class handles selection the same way for
        /// both item views.
        /// </summary>
        void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(FileSystemContent, e);
        }
    }
}
