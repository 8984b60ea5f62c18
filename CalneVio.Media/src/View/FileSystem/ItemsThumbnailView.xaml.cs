/*
 * Code-behind for a thumbnail media items view that gives its base class the named thumbnailList
 * and uses each item rectangle unchanged.
 */
using System.Windows;
using System.Windows.Controls;

using CalneVio.Common.Controls;

namespace CalneVio.Media.View.FileSystem
{
	/// <summary>
	/// Interaction logic for ItemsThumbnailView.xaml
	/// </summary>
	public partial class ItemsThumbnailView : MediaItemsViewBase
	{
		#region CTOR

		public ItemsThumbnailView()
		{
			InitializeComponent();
		}

		#endregion

		#region GetListBox

		protected override ListBox GetListBox()
		{
			return thumbnailList;
		}

		protected override Rect GetItemArea(Rect itemRect)
		{
			return itemRect;
        }

        #endregion

    }
}
