/*
 * Wraps a collection list view model for secondary navigation. The constructor stores that view
 * model, then creates a SecondaryNavigationController and a SecondaryNavigationView, each given
 * this instance. The controller is disposed with the view model.
 */
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.Sharing;
using CalneVio.Media.View;

namespace CalneVio.Media.ViewModel.Sharing
{
    public class SecondaryNavigationViewModel : ViewModelBase
    {
        private readonly SecondaryNavigationController _controller;
        private ICollectionListViewModel _collectionListView;

        public SecondaryNavigationViewModel(ICollectionListViewModel collectionListViewModel)
        {
            // The list view model is stored before the controller and view are built, so both can
            // read CollectionListViewModel during their own construction.
            _collectionListView = collectionListViewModel;
            _controller = new SecondaryNavigationController(this);
            ViewSource = new SecondaryNavigationView(this);
        }

        public ICollectionListViewModel CollectionListViewModel
        {
            get { return _collectionListView; }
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
