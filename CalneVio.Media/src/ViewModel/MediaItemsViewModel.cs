/*
 * Holds a named set of media items and formats a description from the name and the item count.
 */
using System.Collections.Generic;
using System.Linq;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using Torrora.Media;

namespace CalneVio.Media.ViewModel
{
	public class MediaItemsViewModel<TI> : ViewModelBase where TI : IMediaItem
	{
		private readonly string         _name;
		private readonly IEnumerable<TI> _items;

		public MediaItemsViewModel ( IEnumerable<TI> mediaItems, string listName )
		{
			_items = mediaItems;
			_name = listName;
		}

		public IEnumerable<TI> Items
		{
			get { return _items; }
		}

		public string Description
		{
			get
			{
				// A null item set counts as zero; Count() may walk the whole sequence each time
				// the description is read.
				return string.Format ( Language.___MediaItemThumbnailDescriptionFormat, _name, _items == null ? 0 : _items.Count () );
			}
		}
	}
}
