/*
 * Home-screen content for one device node. It holds one item view model per media kind, plus
 * separate iTunes and WMP music entries, one of which is exposed as ActiveMusicContent. The
 * constructor creates a HomeContentController bound to this instance and the pin and asks it to
 * build the item view models before HomeView is created, so the properties are filled before the
 * view binds. The toolbar members return fixed values that keep the toolbar hidden with no filter.
 * Dispose releases the controller and then each item that is not null.
 */
using System.Windows.Input;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers;
using CalneVio.Media.View;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel
{
	public class HomeContentViewModel : ApplicationContentViewModel, IToolbarContentProvider
	{
		private HomeItemViewModel _activeMusicContent;
		private HomeItemViewModel _picturesContent;
		private HomeItemViewModel _videosContent;
		private HomeItemViewModel _documentsContent;


		private readonly HomeContentController _controller;

		public HomeContentViewModel(uint pin, int deviceOrdinal) : base(deviceOrdinal)
		{
			_controller = new HomeContentController(this, pin);
			_controller.CreateHomeItemViewModels();
			ViewSource = new HomeView(this);
		}

		public override LayoutStyleType LayoutStyle
		{
			get { return ApplicationContentViewModel.LayoutStyleType.Standard; }
		}

		public HomeItemViewModel ActiveMusicContent
		{
			get { return _activeMusicContent; }
			set
			{
				_activeMusicContent = value;
				OnPropertyChanged("ActiveMusicContent");
			}
		}

		/// <summary>
		/// Plain auto-properties that raise no change notification; the view sees a music switch
		/// only through ActiveMusicContent.
		/// </summary>
		public HomeItemViewModel MusicContentITunes { get; set; }
		public HomeItemViewModel MusicContentWMP { get; set; }

		public HomeItemViewModel PicturesContent
		{
			get { return _picturesContent; }
			set
			{
				_picturesContent = value;
				OnPropertyChanged("PicturesContent");
			}
		}

		public HomeItemViewModel VideosContent
		{
			get { return _videosContent; }
			set
			{
				_videosContent = value;
				OnPropertyChanged("VideosContent");
			}
		}

		public HomeItemViewModel DocumentsContent
		{
			get { return _documentsContent; }
			set
			{
				_documentsContent = value;
				OnPropertyChanged("DocumentsContent");
			}
		}

		internal void SetActiveMusicContent()
		{
			// Switches only for desktop nodes; other nodes keep whatever ActiveMusicContent
			// already holds. For example, a desktop source of ITunes picks MusicContentITunes, and
			// any other value picks MusicContentWMP.
			var desktopNode = _controller.Node as DesktopNode;
			if (desktopNode != null)
			{
				ActiveMusicContent = _controller.Node.GetAssociatedMediaSource(MediaSource.Desktop) == MediaSource.ITunes ?
					MusicContentITunes : MusicContentWMP;
			}
		}

		#region IToolbarContentProvider implementation

		public MessageViewModel FilterEmptyMessage
		{
			get { return null; }
		}

		public string FilterString
		{
			get { return string.Empty; }
			// Writes are discarded, so FilterString always reads as empty.
			set { }
		}

		public bool IsToolbarVisible
		{
			get { return false; }
		}

		public ICommand ResetFilterStringCommand
		{
			get { return null; }
			set { }
		}

		#endregion

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				_controller.Dispose();
				if (MusicContentITunes != null)
				{
					MusicContentITunes.Dispose();
				}
				if (MusicContentWMP != null)
				{
					MusicContentWMP.Dispose();
				}
				// After SetActiveMusicContent this refers to one of the two music entries, so that
				// object receives Dispose a second time here.
				if (ActiveMusicContent != null)
				{
					ActiveMusicContent.Dispose();
				}
				if (PicturesContent != null)
				{
					PicturesContent.Dispose();
				}
				if (VideosContent != null)
				{
					VideosContent.Dispose();
				}
				if (DocumentsContent != null)
				{
					DocumentsContent.Dispose();
				}
			}
			base.Dispose(isDisposing);
		}
	}
}
