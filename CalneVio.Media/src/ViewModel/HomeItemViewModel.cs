/*
 * Base class for one home-screen media entry. It tracks the distinct file paths seen for its
 * source, exposes their count and whether the library has content, and carries the empty-library
 * title and message. AddItems and RemoveItems change the path set under _itemsLock and recompute
 * TotalItemCount from it. LibraryHasContent starts true, and every write to it regenerates the
 * automation name through the subclass override. The thumbnail collection starts with 80 generic
 * placeholders. Dispose calls _controller.Dispose without a null check, so _controller has to be
 * assigned before disposal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using CalneVio.Common.Resources;
using CalneVio.Common.Utils;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers;
using Torrora.Media;
using Torrora.Common.Filesystem;

namespace CalneVio.Media.ViewModel
{
	public abstract class HomeItemViewModel : ViewModelBase
	{
		private SafeObservableCollection<HomeItemThumbnailViewModel> _mediaThumbnails;
		protected HomeItemController _controller;
		private Int32 _totalItemCount;
		private Boolean _libraryHasContent;
		private String _noSongsInMusicLibraryMessage;
		private String _noSongsInMusicLibraryTitle;
        private String _mediaButtonAutomationName;
        protected abstract void GenerateMediaButtonAutomationName();
		private readonly object _itemsLock = new object();
		private readonly HashSet<IFilePath> _items;

        internal HomeItemViewModel(MediaSource mediaSource)
		{
			_mediaThumbnails = new SafeObservableCollection<HomeItemThumbnailViewModel>();
			MediaSource = mediaSource;
			MediaType = MediaTypeHelper.ToMediaType(mediaSource);
			// The setter calls the abstract GenerateMediaButtonAutomationName before the subclass
			// constructor body has run, so the override cannot rely on fields that constructor
			// sets.
			LibraryHasContent = true;
			SetInitialThumbnails();
			_items = new HashSet<IFilePath>();
		}

		internal HomeItemController Controller
		{
			get { return _controller; }
		}

		public MediaSource MediaSource { get; private set; }

		public MediaType MediaType { get; private set;}

		public Boolean LibraryHasContent
		{
			get { return _libraryHasContent; }
			set
			{
				_libraryHasContent = value;
				OnPropertyChanged("LibraryHasContent");
				GenerateMediaButtonAutomationName();
			}
		}

		public String NoSongsInMusicLibraryMessage
		{
			get { return _noSongsInMusicLibraryMessage; }
			set
			{
				_noSongsInMusicLibraryMessage = value;
				OnPropertyChanged("NoSongsInMusicLibraryMessage");
			}
		}

		public String NoSongsInMusicLibraryTitle
		{
			get { return _noSongsInMusicLibraryTitle; }
			set
			{
				_noSongsInMusicLibraryTitle = value;
				OnPropertyChanged("NoSongsInMusicLibraryTitle");
			}
		}

        public String MediaButtonAutomationId { get; set; }

        public String MediaButtonAutomationName
		{
            get { return _mediaButtonAutomationName; }
			set
			{
                _mediaButtonAutomationName = value;
                OnPropertyChanged("MediaButtonAutomationName");
			}
		}

		public ICommand ShowMediaViewCommand { get; set; }

		public String MediaTypeString { get; set; } 

		public void ClearItems()
		{
			lock (_itemsLock)
			{
				_items.Clear();
				TotalItemCount = 0;
			}
		}

		protected String GenerateMediaButtonAutomationName(String baseText, String noMediaTitle, String noMediaMessage)
		{
			var messageFormat = " {0} {1}";

			// With content, only the tray-action text is used. Without content, " title message"
			// is appended: baseText "Music", title "T" and message "M" give the formatted action
			// followed by " T M".
			return (LibraryHasContent == false) ?
				String.Format(Language.ShowTrayActionFormat, baseText) + String.Format(messageFormat, noMediaTitle, noMediaMessage) : String.Format(Language.ShowTrayActionFormat, baseText);
		}

		public void AddItems(IEnumerable<IDiscreteMediaItem> mediaItems)
		{
			lock (_itemsLock)
			{
				foreach (var mediaItem in mediaItems)
				{
					// Keyed by file path, so repeats collapse. Adding A, A and B gives a
					// TotalItemCount of 2.
					_items.Add(mediaItem.FilePath);
				}

				TotalItemCount = _items.Count;

				// Adding can only raise LibraryHasContent; an add that leaves the set empty does
				// not clear it.
				if (TotalItemCount > 0)
				{
					LibraryHasContent = true;
				}
			}
		}

		public void RemoveItems(IEnumerable<IDiscreteMediaItem> mediaItems)
		{
			lock (_itemsLock)
			{
				foreach (var mediaItem in mediaItems)
				{
					_items.Remove(mediaItem.FilePath);
				}

				TotalItemCount = _items.Count;

				// Removing the last remaining path, for example, brings the count to 0 and clears
				// LibraryHasContent.
				if (TotalItemCount == 0)
				{
					LibraryHasContent = false;
				}
			}
		}

		public Int32 TotalItemCount
		{
			get
			{
				lock (_itemsLock)
				{
					return _totalItemCount;
				}
			}
			set
			{
				// Monitor locks are reentrant, so this setter also works when it is called from
				// AddItems, RemoveItems or ClearItems, which already hold _itemsLock.
				if (_totalItemCount != value)
				{
					lock (_itemsLock)
					{
						_totalItemCount = value;
					}
					OnPropertyChanged("TotalItemCount");
				}
			}
		}

		public SafeObservableCollection<HomeItemThumbnailViewModel> MediaThumbnails
		{
			get { return _mediaThumbnails; }
			set
			{
				_mediaThumbnails = value;
				OnPropertyChanged("MediaThumbnails");
			}
		}

		public List<String> SampleThumbnails { get; set; }

		private void SetInitialThumbnails()
		{
			var thumbnailViewModels = new SafeObservableCollection<HomeItemThumbnailViewModel>();

			// Placeholders have MediaType.Generic, a null id, DateTime.MinValue ticks and pin 0.
			const int thumbnailCount = 80;

			for (int i = 0; i < thumbnailCount; i++)
			{
				HomeItemThumbnailViewModel thumbnailViewModel =
                    new HomeItemThumbnailViewModel(MediaType.Generic, null, DateTime.MinValue.Ticks, 0);

				thumbnailViewModels.Add(thumbnailViewModel);
			}
			MediaThumbnails = thumbnailViewModels;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_controller.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
