/*
 * Exposes the sharing secondary navigation view model it was built with; it adds no behaviour
 * beyond ControllerBase.
 */
using CalneVio.Media.ViewModel.Sharing;

namespace CalneVio.Media.Controllers.Sharing
{
    public class SecondaryNavigationController : ControllerBase
    {
        public SecondaryNavigationViewModel ViewModel { get; private set; }

        public SecondaryNavigationController(SecondaryNavigationViewModel viewModel)
            : base(viewModel)
        {
            this.ViewModel = viewModel;
        }
    }
}
