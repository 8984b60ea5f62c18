/*
 * Adds to the feature base a discovery screen view model that only subclasses can assign.
 */
namespace CalneVio.Media.ViewModel
{
    using CalneVio.Common.ViewModel;

    public abstract class MediaFeatureViewModel : FeatureViewModelBase
    {
        #region Properties (1)

        public DiscoveryScreenViewModelBase DiscoveryScreenViewModel
        {
            get;
            protected set;
        }

        #endregion Properties

        #region Methods (1)

        // Protected Methods (1)

        protected MediaFeatureViewModel()
        {
        }

        #endregion Methods
    }
}
