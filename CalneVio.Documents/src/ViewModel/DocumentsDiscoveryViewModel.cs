/*
 * Sets up the documents discovery screen: its header, description, controller and additional
 * content, plus the "don't show" preference. The base class receives the documents configuration
 * section and the don't-show key. InitializeShowDiscoveryScreen loads or creates that setting and
 * inverts it into ShowDiscoveryScreen. SetShowDiscoveryScreen writes the inverse back and persists
 * it, so it relies on ConfigurationSetting having been loaded first.
 */
using Microsoft.Practices.Unity;
using CalneVio.Common.Controllers;
using CalneVio.Common.ViewModel;
using CalneVio.Documents.Configuration;
using CalneVio.Documents.Controllers;
using CalneVio.Common.Resources;

namespace CalneVio.Documents.ViewModel
{
	public class DocumentsDiscoveryViewModel : DiscoveryScreenViewModelBase
	{
		////   Public Constructors

		public DocumentsDiscoveryViewModel (IUnityContainer unityContainer, DocumentsViewModel documentsViewModel) :
			base (unityContainer, documentsViewModel, DocumentsConfiguration.DocumentsSection, DocumentsConfiguration.DontShowDocumentSplash)
		{
			// Set our per-screen items
			FeatureHeader = Language.___DiscoveryFilesHeader;
			// The format's placeholder is filled with the get-started text.
			FeatureDescription = string.Format (Language.DocumentDiscoveryDescriptionFormat1,
			                                    Language.___DiscoveryScreenGetStarted);

			// Don't forget the controller!
			Controller = new DocumentsDiscoveryController (this, documentsViewModel);
		}


		////   Protected Methods

		protected override void InitializeAdditionalContent ()
		{
			// Initialize
			if (AdditionalContent == null)
			{
				// Created only once; later calls keep the existing instance.
				AdditionalContent = new DocumentsDiscoveryContentViewModel ();
			}
		}

		protected override void InitializeShowDiscoveryScreen ()
		{
			ConfigurationSetting = ConfigurationManager.LoadOrCreateConfigurationSetting (ConfigurationSection,
			                                                                              DocumentsConfiguration.DontShowDocumentSplash, false);
			// A missing value reads as false, so the screen shows by default.
			var dontShow = ConfigurationSetting.GetValue (false);
			ShowDiscoveryScreen = !dontShow;
		}

		/// <summary>
		/// Stores the inverse of the argument; for example, passing false records true, meaning
		/// don't show.
		/// </summary>
		protected override void SetShowDiscoveryScreen (bool showDiscoveryScreen)
		{
			// We're saving if we're asked to not show it
			ConfigurationSetting.SetValue (!showDiscoveryScreen);
			// and save our changes
			ConfigurationManager.Commit ();
			ConfigurationService.SaveConfiguration ();
		}
	} // class
} // ns
