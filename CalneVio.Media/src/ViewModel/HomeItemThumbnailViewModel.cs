/*
 * Bindable tile for one home-screen item. Media type, id, ticks and pin are fixed at construction,
 * and Thumbnail holds the image shown. SetThumbnail writes Thumbnail directly on the UI thread and
 * otherwise marshals the write through the dispatcher; with no application dispatcher it does
 * nothing. The view is created lazily on the first read of ViewSource.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using CalneVio.Common.ViewModel;
using CalneVio.Media.View;
using Torrora.Media;

namespace CalneVio.Media.ViewModel
{
	public class HomeItemThumbnailViewModel : ViewModelBase
	{
		private object _thumbnail;

		internal HomeItemThumbnailViewModel(MediaType mediaType, IMediaRef mediaId, long ticks, uint pin)
		{
			MediaType = mediaType;
			Ticks = ticks;
			Pin = pin;
			MediaId = mediaId;
			ViewSource = null;
		}

		internal bool IsAnimateOnLoad { get; set; }

		public override object ViewSource
		{
			get
			{
				if (_viewSource == null)
				{
					base.ViewSource = new HomeItemThumbnailView(this);
                    // IsAnimateOnLoad must be set before the first ViewSource read, because it is
                    // checked only when the view is created.
                    if (IsAnimateOnLoad)
                    {
                        ForceAnimateThumbnail();
                    }
				}
				return base.ViewSource;
			}
		}

		private void ForceAnimateThumbnail()
		{
            DispatcherActionBeginInvoke(() =>
            {
                var oldThumbnail = Thumbnail;
                if (oldThumbnail != null)
                {
                    // The setter ignores same-value writes, so the null in between forces two
                    // change notifications. The bound view then reacts as if to a new image.
                    Thumbnail = null;
                    Thumbnail = oldThumbnail;
                }
            });
		}

		public MediaType MediaType { get; private set; }

		public IMediaRef MediaId { get; private set; }

		public long Ticks { get; private set; }

		internal uint Pin { get; private set; }

		public object SyncRelationship { get; set; }

		public object Thumbnail
		{
			get { return _thumbnail; }
			private set
			{
				// Compares by reference, so the same bitmap assigned again raises no notification.
				if (_thumbnail != value)
				{
					_thumbnail = value;
					OnPropertyChanged("Thumbnail");
				}
			}
		}

		internal void SetThumbnail(BitmapSource bitmap)
		{
            var dispatcher = Application.Current.Dispatcher;

            if (dispatcher != null)
			{
				if (dispatcher.CheckAccess())
				{
					Thumbnail = bitmap;
				}
				else
				{
					DispatcherActionBeginInvoke(() => Thumbnail = bitmap);
				}
			}
		}

		internal object MediaItemPath { get; set; }
	}
}
