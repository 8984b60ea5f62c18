using CalneVio.Media.ViewModel.VisualMedia;
using Torrora.Common.Utilities;
using Torrora.Application.Logging;
using Torrora.Media.Sync;
using CalneVio.Common.Resources;
using Torrora.Media.Device;
using CalneVio.Media.ViewModel;

namespace CalneVio.Media.Controllers.VisualMedia
{
	/// <summary>
	/// VisualMediaFeatureController
	/// </summary>
	internal abstract class VisualMediaFeatureController : NodeFeatureController
	{
		#region Fields (1) 

		/// <summary>
		/// VisualMediaFeature View Model
		/// </summary>
		private readonly VisualMediaFeatureViewModelBase _viewModel;

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		/// Default Constructor
		/// </summary>
		/// <param name="viewModel">VisualMediaFeatureViewModelBase</param>
		internal VisualMediaFeatureController( VisualMediaFeatureViewModelBase viewModel ) : base( viewModel )
		{
			// The field is assigned before validation; the base constructor has already run with
			// the same argument by this point.
			_viewModel = viewModel;
			Validate.ParamNotNull( _viewModel, "viewModel" );
			// This calls the private SubscribeToEvents of this class, not the base one, which
			// already ran inside the base constructor.
			SubscribeToEvents();
		} //VisualMediaFeatureController

		#endregion Constructors
		#region Methods (3)

		// Protected Methods (1) 

		/// <summary>
		/// OnServiceRefreshComplete
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">member MediaSource</param>
		protected virtual void OnServiceRefreshComplete( object sender, MediaSourceEventArgs e )
		{
		} //OnServiceRefreshComplete

		// Private Methods (2) 

		/// <summary>
		/// SubscribeToEvents
		/// </summary>
		private void SubscribeToEvents()
		{
		} //SubscribeToEvents

		/// <summary>
		/// UnsubscribeFromEvents
		/// </summary>
		private void UnsubscribeFromEvents()
		{
		} //UnsubscribeFromEvents

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="isDisposing">bool</param>
		protected override void Dispose(bool isDisposing)
		{
			if ( isDisposing )
			{
				// This pairs with the subscribe call in the constructor, so anything added there
				// must also be removed here.
				UnsubscribeFromEvents();
			}

			base.Dispose(isDisposing);
		} //Dispose

		#endregion Methods
	}
}
