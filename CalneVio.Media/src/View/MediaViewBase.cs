/*
 * Adds selection handling for media lists on top of RubberBandView, keeping the view models'
 * IsSelected flags in step with the list box. A plain click inside a multi-select list clears
 * every item's flag first. Selection changes on virtualizing multi-select lists are copied to the
 * added and removed items on a thread-pool task.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torrora.Application.Utilities.Stopwatch;
using CalneVio.Common.Extensions;
using CalneVio.Common.View;
using CalneVio.Media.ViewModel;
using CalneVio.Common.Utils;
using CalneVio.Services.Tasks;

namespace CalneVio.Media.View
{
	public abstract class MediaViewBase : RubberBandView
	{
		protected override void OnItemPreviewMouseDown(object sender, MouseButtonEventArgs args)
		{
			base.OnItemPreviewMouseDown(sender, args);
			if (sender == GetListBox())
				MultiSelectCleanUp(sender, args);
		}

		protected override void OnListBoxPreviewMouseDown(object sender, MouseButtonEventArgs args)
		{
			base.OnListBoxPreviewMouseDown(sender, args);
			if (sender == GetListBox())
				MultiSelectCleanUp(sender, args);
		}

		protected virtual void OnListBoxItemSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var listBox = (sender as ListBox);

			if (listBox == null)
				return;

			// Single-select or non-virtualizing lists return here and are not mirrored into the
			// view models.
			var virtualizingListBox = VirtualizingStackPanel.GetIsVirtualizing(listBox) && listBox.SelectionMode != SelectionMode.Single;

			if (!virtualizingListBox)
				return;

			var updateItemSelectionTask = new Task("SelectionViewModelUpdateTask");

			updateItemSelectionTask.AddOperation(
				new Operation(
					() =>
						{
							foreach (ISelectableMediaViewModel removedItem in e.RemovedItems.Cast<ISelectableMediaViewModel>())
							{
								removedItem.IsSelected = false;
							}

							foreach (ISelectableMediaViewModel addedItem in e.AddedItems.Cast<ISelectableMediaViewModel>())
							{
								addedItem.IsSelected = true;
							}
						}));
			updateItemSelectionTask.RunOnThreadPool();
		}

		protected void MultiSelectCleanUp(object sender, MouseButtonEventArgs args)
		{
			var listBox = GetListBox();

			// Clearing is skipped for single-select lists, for clicks outside the items presenter
			// or on a check box, and while either Shift or Ctrl key is held.
			if ((listBox.SelectionMode == SelectionMode.Single) ||
				!IsMouseWithinItemsPresenter(listBox, args) ||
				args.IsMouseWithinControl<CheckBox>() ||
				Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ||
				Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				return;
			}

			// Every item must implement ISelectableMediaViewModel, or the cast throws while
			// enumerating.
			var selectedItems = listBox.Items.Cast<ISelectableMediaViewModel>().Where(d => d.IsSelected);
			foreach (var item in selectedItems)
			{
				item.IsSelected = false;
			}
		}
	}
}
