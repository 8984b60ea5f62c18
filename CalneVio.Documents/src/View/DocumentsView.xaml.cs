/*
 * Hosts the Documents listing and places either the icon view or the details view into
 * FileAndFolderListing, switching between them through toolbar commands. On load, the toolbar's
 * icon-view check state picks the starting view. When a DocumentsViewModel becomes the data
 * context, it receives delegates that report this view's drag and drop settings and then builds
 * its drag-drop handlers. Each switch also initializes the new view's selections once it has
 * loaded.
 */
using System.Windows;
using Torrora.Common.Filesystem;
using CalneVio.Common;
using CalneVio.Common.View;
using CalneVio.Documents.ViewModel;
using CalneVio.Documents.Controllers;
using CalneVio.Documents.Utility;

namespace CalneVio.Documents.View
{
    /// <summary>
    /// Represents the Documents User Control.
    /// </summary>
    public partial class DocumentsView
    {
        #region Private fields

        /// <summary>
        /// Both views are built once in the constructor and reused on every switch.
        /// </summary>
        private readonly IconView _iconView;
        private readonly DetailsView _detailsView;

        #endregion

        #region Properties

        internal bool IsDragEnabled { get; set; }

        internal DragDropEffects CurrentDropEffects { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentsView"/> class.
        /// </summary>
        public DocumentsView()
        {
            InitializeComponent();
            _iconView = new IconView(this);
            _detailsView = new DetailsView(this);
            fileToolbar.IconViewCommand = new CommandBase(arg =>
                                                              {
                                                                  ChangeItemView(_iconView);
                                                              });
            fileToolbar.DetailsViewCommand = new CommandBase(arg =>
                                                                {
                                                                    ChangeItemView(_detailsView);
                                                                });
            Loaded += OnLoaded;
            DataContextChanged += OnDataContextChanged;

            // Drops default to Copy until CurrentDropEffects is changed.
            CurrentDropEffects = DragDropEffects.Copy;
        }

        #endregion

        #region Event handlers

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var documentsViewModel = e.NewValue as DocumentsViewModel;
            // A null or non-DocumentsViewModel data context is ignored.
            if (documentsViewModel != null)
            {
                // Method delegates are passed rather than values, so the view model reads the
                // current IsDragEnabled and CurrentDropEffects each time it calls them.
                documentsViewModel.IsDragEnabled = GetIsDragEnabled;
                documentsViewModel.DropEffects = GetIsDropEnabled;
                documentsViewModel.CreateDragDropHandlers();
            }
        }

        private bool GetIsDragEnabled()
        {
            return IsDragEnabled;
        }

        private DragDropEffects GetIsDropEnabled()
        {
            return CurrentDropEffects;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The details view is chosen only when IsIconViewChecked has a value and it is false;
            // null or true gives the icon view.
            var itemView = fileToolbar.IsIconViewChecked.HasValue && !fileToolbar.IsIconViewChecked.Value ?
                            (ItemViewBase)_detailsView : _iconView;

            ChangeItemView(itemView);
        }

        #endregion

        #region Private Method

        private void ChangeItemView(ItemViewBase newItemView)
        {
            // If DataContext is not a DocumentsViewModel, null is passed here.
            newItemView.SetViewModelDelegates(DataContext as DocumentsViewModel);
            FileAndFolderListing.Content = newItemView;
            newItemView.Loaded += OnNewItemViewLoaded;
        }

        private void OnNewItemViewLoaded(object sender, RoutedEventArgs e)
        {
            var view = (ItemViewBase)sender;
            view.InitializeSelections();
            // Detaching after the first Loaded means selections are initialized once for each
            // switch; ChangeItemView attaches the handler again.
            view.Loaded -= OnNewItemViewLoaded;
        }

        #endregion
    }
}
