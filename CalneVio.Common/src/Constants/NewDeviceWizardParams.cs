using System;
using System.Diagnostics.CodeAnalysis;
using CalneVio.Common.Resources;

namespace CalneVio.Common.Constants
{
	/// <summary>
	/// Constants for new device wizard.
	/// </summary>
    [SuppressMessage("Microsoft.Design", "CA1020:AvoidNamespacesWithFewTypes")]
    [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
	public static class NewDeviceWizardParams
	{
		#region Wizard XML File


		/// <summary>
		/// The path to the XML file that controls the new device wizard flow.
		/// </summary>
		public static String WizardXMLFile = "FirstRunWizard.xml";
		#endregion

		#region Wizard Window Title

		/// <summary>
		/// The title of the wizard displayed in the window chrome.
		/// </summary>
		public static String WizardWindowTitle = Language.AddDeviceWizardWindowTitle;

		#endregion
	}
}
