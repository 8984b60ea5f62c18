/*
 * Shared code-behind for media item lists: it wires keyboard and mouse handling to item view
 * models and sorts or filters the bound collection. On Loaded, Pictures and Camera sources get
 * their default collection sorted newest DateTaken first, and when the list box loads, those same
 * sources get a Delete key binding to DeleteItemCommand. The filter handler reads an IFilter from
 * the collection view source's attached Refresh value and marks rejected items as filtered out.
 * Space toggles the selected item's check, and a left double-click opens the file held in the
 * element's Tag.
 */
using Torrora.Common.Filesystem;
using CalneVio.Common;
using CalneVio.Common.Extensions;
using CalneVio.Common.Utils;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.FileSystem;
using CalneVio.Services.Device.Interfaces;
using Torrora.Media;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace CalneVio.Media.View
{
	public abstract class MediaItemsViewBase : MediaViewBase
	{
		private ItemsFilterableViewModel _viewModel;

		/// <summary>
		/// Caches the last ItemsFilterableViewModel cast from DataContext; a null DataContext
		/// returns the cached one, while a context of another type resets it to null.
		/// </summary>
		protected ItemsFilterableViewModel ViewModel
		{
			get
			{
				if (DataContext != null)
				{
					_viewModel = DataContext as ItemsFilterableViewModel;
				}
				return _viewModel;
			}
		}

		protected MediaItemsViewBase()
		{
			// The parameter must be a ListBox whose selected item is a MediaItemViewModel, or the
			// casts throw; deletion goes through the item's own command.
			DeleteItemCommand = new CommandBase(arg =>
				{
					var itemsListBox = (ListBox) arg;
					if (itemsListBox.SelectedItem != null)
					{
						var item = (MediaItemViewModel)itemsListBox.SelectedItem;
						item.DeleteMediaItemCommand.Execute(item);
					}
				});
			Loaded += MediaItemsViewBaseLoaded;
		}

        private void MediaItemsViewBaseLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ItemsFilterableViewModel;
            if ((viewModel == null) || (viewModel.Data == null))
            {
                return;
            }

			if (viewModel.Data.MediaSource == MediaSource.Pictures ||  viewModel.Data.MediaSource == MediaSource.Camera)
			{
				var collectionViewSource = FindResource("defaultItemsCollection") as CollectionViewSource;
				if (collectionViewSource != null)
				{
					collectionViewSource.SortDescriptions.Clear();
					collectionViewSource.SortDescriptions.Add(new SortDescription("DateTaken", ListSortDirection.Descending));
				}
			}
        }
            
		public ICommand DeleteItemCommand { get; private set; }

		protected void CollectionViewSourceFilter(object sender, FilterEventArgs e)
		{
			var source = (CollectionViewSource) sender;
			var item = e.Item as MediaItemViewModel;
			var filterData = source.GetValue(CollectionViewSourceExtensions.Refresh) as IFilter<MediaItemViewModel>;

			// With no filter attached every item is accepted; items that are not
			// MediaItemViewModel keep the Accepted value they arrived with.
			if (filterData == null)
			{
				e.Accepted = true;
				return;
			}
			if (item != null)
			{
				e.Accepted = filterData.Apply(item);
				item.IsFilteredOut = !e.Accepted;
			}
		}

		protected void OnImageDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
			{
				var control = (FrameworkElement) sender;
				var filePath = (FilePath) control.Tag;
				if (filePath != null && ((IFullPath)filePath).Exists)
				{
					ProcessHelper.StartProcess(filePath);
				}
			}
		}

		protected void OnListBoxLoaded(object sender, RoutedEventArgs e)
		{
			var viewModel = DataContext as ItemsFilterableViewModel;
			if ((viewModel == null) || (viewModel.Data == null))
			{
				return;
			}
		
			if (viewModel.Data.MediaSource == MediaSource.Pictures || viewModel.Data.MediaSource == MediaSource.Camera)
			{
				var listBox = sender as ListBox;
				if (listBox == null)
				{
					return;
				}
				var inputBinding = new KeyBinding(DeleteItemCommand, Key.Delete, ModifierKeys.None) {CommandParameter = listBox};
				listBox.InputBindings.Add(inputBinding);
			}
		}

		protected virtual void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			var listBox = sender as ListBox;
			if (listBox == null || e.Key != Key.Space)
			{
				return;
			}

			var mediaItemViewModel = listBox.SelectedItem as MediaItemViewModel;
			if (mediaItemViewModel != null && mediaItemViewModel.IsEnabled)
			{
				mediaItemViewModel.Checked = !mediaItemViewModel.Checked;
				// The feature-level check command is preferred; the item's own command is used
				// only when there is no view model data.
				var data = ViewModel != null ? ViewModel.Data : null;
				if (data != null)
				{
						data.CheckSelectedMediaCommand.Execute(mediaItemViewModel);						
				}
				else
				{
					mediaItemViewModel.MediaCheckedCommand.Execute(mediaItemViewModel);
				}
			}
		}
	}
}
