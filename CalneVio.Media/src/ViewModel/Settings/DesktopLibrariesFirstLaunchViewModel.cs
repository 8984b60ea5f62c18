/*
 * A subtype of DesktopLibrariesViewModel that adds no members. Its constructor only calls the base
 * constructor, which creates the music sources view model.
 */
using CalneVio.Common.ViewModel;
using CalneVio.Media.View.Settings;

namespace CalneVio.Media.ViewModel.Settings
{
    public class DesktopLibrariesFirstLaunchViewModel : DesktopLibrariesViewModel
    {
        public DesktopLibrariesFirstLaunchViewModel()
            : base()
        {
        }
    }
}
