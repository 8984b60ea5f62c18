/*
 * Node feature view model that keeps one HomeContentViewModel per device pin, creating it on the
 * first request and reusing it afterwards. Activating a pin refreshes its active music entry
 * before making it the active content. No collections view is offered.
 */
using CalneVio.Common.ViewModel;
using CalneVio.Media.ViewModel.Sharing;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;

namespace CalneVio.Media.ViewModel
{
	public class HomeViewModel : NodeFeatureViewModel
	{
		internal void SetActiveContent(uint devicePin)
		{
			 // A pin with no stored HomeContentViewModel leaves ActiveContent unchanged.
			 if (GetContentViewModel(devicePin) is HomeContentViewModel homeContentViewModel)
			{
				homeContentViewModel.SetActiveMusicContent();
				ActiveContent = homeContentViewModel;
			}
		}

		public override ApplicationContentViewModel CreateContentViewModel(uint devicePin, int deviceOrdinal)
		{
			var contentViewModel = GetContentViewModel(devicePin);
			if (contentViewModel != null)
			{
				return contentViewModel;
			}
			
			contentViewModel = new HomeContentViewModel(devicePin, deviceOrdinal);
			AddContentViewModel(devicePin, contentViewModel);
			return contentViewModel;
		}

		public override SecondaryNavigationViewModel CreateCollectionsViewModel(uint devicePin)
		{
			return null;
		}
	}
}
