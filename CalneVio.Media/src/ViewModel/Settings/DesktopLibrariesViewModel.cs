/*
 * Wraps a MusicSourcesViewModel that the constructor creates and that Dispose releases together
 * with this view model.
 */
using CalneVio.Common.ViewModel;
using CalneVio.Media.Commands;
using CalneVio.Media.Controllers.Settings;
using CalneVio.Media.View.Settings;
using CalneVio.Media.ViewModel.Music;

namespace CalneVio.Media.ViewModel.Settings
{
    public class DesktopLibrariesViewModel : ViewModelBase
    {
        /// <summary>
        /// The constructor is internal, so instances come only from this assembly or from
        /// subclasses such as the first-launch variant.
        /// </summary>
        internal DesktopLibrariesViewModel()
        {
            MusicSourcesViewModel = new MusicSourcesViewModel();
        }

        public MusicSourcesViewModel MusicSourcesViewModel { get; private set; }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                MusicSourcesViewModel.Dispose();
            }

            base.Dispose(isDisposing);
        }
    }
}
