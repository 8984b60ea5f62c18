/*
 * Code-behind for a media items view that supplies its base class with the list box and item area
 * found inside viewContent, and sorts its list view columns on request. A string parameter sent
 * through SortCommand flows through Sort, then GetHeader to find the column header, then
 * SetSortDescription to attach what to sort by, and finally DoSortByColumn. SortCommand is static,
 * so each new instance replaces the delegate and the most recently constructed view handles all
 * sort requests.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Torrora.Media;

using Microsoft.Practices.Composite.Presentation.Commands;

using CalneVio.Media.ViewModel.FileSystem;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.TreeView;
using CalneVio.Common.ViewModel;
using CalneVio.Common;

using Torrora.Application.Logging;
using System.Windows;
using CalneVio.Common.Collections;
using CalneVio.Common.ViewModel.Messages;
using CalneVio.Common.Controls;
using CalneVio.Common.Extensions;
using System.Windows.Media.Animation;
using Torrora.Common.Filesystem;

namespace CalneVio.Media.View.FileSystem
{
	/// <summary>
	/// Interaction logic for ItemsContentView.xaml
	/// </summary>
	public partial class ItemsContentView : MediaItemsViewBase
	{
		#region public XML ELEMENT VARIABLES

		public const String PictureSyncListViewName = "PictureSyncListView";

		/// <summary>
		/// These values serve both as SortCommand parameters and as the endings of column header
		/// element names, which are built by prefixing the list view's Name.
		/// </summary>
		public const String ItemHeaderName = "ItemHeader";
		public const String SizeHeaderName = "SizeHeader";
		public const String DateTakenHeaderName = "DateTakenHeader";
		public const String ConversionStatusHeaderName = "ConversionStatusHeader";
		public const String SupportedStatusHeaderName = "SupportedStatusHeader";
        public const String LocationHeaderName = "LocationHeader";

        public const String PictureSyncItemColumnName = "PictureSyncListViewItemHeader";
		#endregion

		///////////////////// STATIC VARIABLES /////////////////////////////////

		#region SortCommand

		public ItemsContentView()
		{
			InitializeComponent();
			RegisterName("itemsContentView", this);

			// The parameter is cast with as, so a non-string argument reaches Sort as null,
			// matches no header and sorts nothing.
			SortCommand = new CommandBase(delegate(Object headerName)
			{
				Sort(headerName as String);
			});
		}

		public static ICommand SortCommand { get; set; }

		#endregion

		#region Sort

		private void Sort(string sortString)
		{
			// First throws if viewContent holds no ListView, so sorting needs a list view to be
			// present.
			var activeListView = viewContent.GetChildren<ListView>().First();
			var header = GetHeader(activeListView, sortString);
			if (header != null)
			{
				// The sort description is attached to the column before DoSortByColumn runs, so
				// the sort uses the property chosen for this request.
				SetSortDescription(header, sortString);
				activeListView.DoSortByColumn(header);
			}
		}

		private GridViewColumnHeader GetHeader(ListView activeListView, string headerSuffix)
		{
			// Date taken and supported status have no headers of their own; they reuse the size
			// and conversion status columns. For example, list view "PictureSyncListView" with
			// "DateTakenHeader" looks up "PictureSyncListViewSizeHeader".
			switch (headerSuffix)
			{
				case DateTakenHeaderName:
					headerSuffix = SizeHeaderName;
					break;
				case SupportedStatusHeaderName:
					headerSuffix = ConversionStatusHeaderName;
					break;
			}

			var sourceHeaderName = activeListView.Name + headerSuffix;
			return viewContent.GetChild<GridViewColumnHeader>(sourceHeaderName);
		}

		private void SetSortDescription(GridViewColumnHeader header, string sortString)
		{
			// Only GridViewColumnEx can hold the SortDescriptionsKey value, so any other column
			// type stops the sort with an exception.
			GridViewColumnEx sortColumn = header.Column as GridViewColumnEx;
			if (sortColumn == null)
			{
				throw new InvalidOperationException("Must use type of GridViewColumnEx for listview columns.");
			}

			SortDescriptionCollection sd = new SortDescriptionCollection();
			// Each known name stores one ascending description on the column. An unknown name adds
			// nothing and leaves the column's existing value as it was.
			switch (sortString)
			{
				case DateTakenHeaderName:
					sd.Add(new SortDescription("DateTaken", ListSortDirection.Ascending));
					sortColumn.SetValue(GridViewColumnEx.SortDescriptionsKey, sd);
					break;

				case SizeHeaderName:
					sd.Add(new SortDescription("MediaItem.CachedFileSize", ListSortDirection.Ascending));
					sortColumn.SetValue(GridViewColumnEx.SortDescriptionsKey, sd);
					break;

				case ConversionStatusHeaderName:
					sd.Add(new SortDescription("IsTransformRequired", ListSortDirection.Ascending));
					sortColumn.SetValue(GridViewColumnEx.SortDescriptionsKey, sd);
					break;

				case SupportedStatusHeaderName:
					sd.Add(new SortDescription("MediaItem.LastKnownStatus", ListSortDirection.Ascending));
					sortColumn.SetValue(GridViewColumnEx.SortDescriptionsKey, sd);
					break;
			}
		}

		#endregion

		#region GetListBox

		protected override ListBox GetListBox()
		{
			var mediaContentControl = viewContent;
			var listBox = mediaContentControl.GetFirstChild<ListBox>();

			return listBox;
		}

		protected override Rect GetItemArea(Rect itemRect)
		{
			var mediaContentControl = viewContent;
			var pictureSync = mediaContentControl.GetFirstChild<ListView>(); // only containing list view, if you have only one then create a control
			var gridView = pictureSync.View as GridView;

            if(gridView != null)
            {
                // The row rectangle is widened to the full grid width, so 200, 80 and 120 pixel
                // columns give 400. Height and position stay unchanged.
                itemRect.Width = gridView.Columns.Sum(d => d.ActualWidth);
            }

            return itemRect;
		}

		#endregion

	}
}
