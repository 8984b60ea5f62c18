/*
 * Hooks the documents view model into the shared visual-media controller, adding no behaviour of
 * its own.
 */
using CalneVio.Media.Controllers.VisualMedia;
using CalneVio.Media.ViewModel.Docs;

namespace CalneVio.Media.Controllers.Docs
{
	/// <summary>
	/// Device and copied-media event wiring, and its removal on dispose, come from
	/// NodeFeatureController.
	/// </summary>
	sealed internal class DocsController : VisualMediaFeatureController
	{
		#region Constructors (1)

		// Internal Constructors (1) 

		/// <summary>
		/// DocsController
		/// </summary>
		/// <param name="viewModel">DocsViewModel</param>
		internal DocsController( DocsViewModel viewModel ) : base( viewModel )
		{
		} //DocsController

		#endregion Constructors
	}
}
