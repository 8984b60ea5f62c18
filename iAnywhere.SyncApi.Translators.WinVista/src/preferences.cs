/*
 * Supplies the XPath key that GeneralPreferences passes to the preferences manager for the
 * calendar file name.
 */
using System.Xml.XPath;
using System.Runtime.InteropServices;
using iAnywhere.SyncApi.Translators.WinVista.Internal;

namespace iAnywhere.SyncApi.Translators.WinVista
{
	[ComVisible(false)]
	public class Preferences
	{
		public static string CalFilename
		{
			get { return PreferenceXpathsInternal.PREFMAN_XPATH_PREF_WINVISTA_CAL_FILENAME; }
		}
	}
}
