namespace CalneVio.Documents.Controllers
{
    using CalneVio.Common.Controllers;
    using CalneVio.Documents.ViewModel;

    /// <summary>
    /// DocumentsDiscoveryController is responsible for creating and utilizing the Documents View and ViewModel.
    /// This controller is also responsible for providing commands and functionalities to the Documents View and ViewModel.
    /// </summary>
    internal class DocumentsDiscoveryController : DiscoveryScreenController
    {
        #region [ Constructors ]

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentsDiscoveryController"/> class.
        /// </summary>
        /// <param name="viewModel">Discovery View Model.</param>
        /// <param name="featureViewModel">Document Screen View Model.</param>
        public DocumentsDiscoveryController(DocumentsDiscoveryViewModel viewModel, DocumentsViewModel featureViewModel)
            : base(viewModel)
        {
            //// hold a reference to the macro controller of the feature to call EnableAndStart as needed
            //// ensures that the empty section of application main region does not flicker when other feature is loading instead of the empty documents screen
            FeatureController = featureViewModel.Controller as DocumentsController;
        }

        #endregion

        #region [ Properties ]

        /// <summary>   
        /// Gets or sets the macro feature controller.
        /// </summary>
        private DocumentsController FeatureController { get; set; }

        #endregion
        #region [ Methods ]

        /// <summary>
        /// On Show method implementing base class functionality.
        /// </summary>
        protected override void ShowFeature()
        {
            // The cast in the constructor yields null when the feature view model's controller is
            // not a DocumentsController, so the start step is skipped rather than failing.
            if (FeatureController != null)
            {
                // The feature is started before the base class shows it, so the main region shows
                // the documents screen instead of an empty section while another feature loads.
                FeatureController.EnableAndStart();
            }
            base.ShowFeature();
        }

        #endregion
    }
}
