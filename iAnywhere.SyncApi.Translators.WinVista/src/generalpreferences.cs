/*
 * Reads and writes one profile's calendar file name through a preferences manager fetched at
 * construction. The getter and setter both address the value by translator short name, profile id
 * and the calendar file name key.
 */
using System.Xml.XPath;
using System.Runtime.InteropServices;
using iAnywhere.SyncApi.Translators;
using iAnywhere.SyncApi.Translators.WinVista;
using iAnywhere.SyncApi.Translators.WinVista.Internal;

namespace iAnywhere.SyncApi.Translators.WinVista
{
	[ComVisible(false)]
	public class GeneralPreferences
	{
		private PreferencesManager preferenceManager;
		private int profileId;
		private int contractId;
		private int appId;

		public GeneralPreferences(int profileId, int contractId, int appId)
		{
			this.profileId = profileId;
			this.contractId = contractId;
			this.appId = appId;
			// Fetched once here and reused by both accessors of the property below.
			this.preferenceManager = SyncObject.Instance.GetPreferencesManager();
		}

		public string CalendarFileName
		{
			get
			{
				// Initialized so the getter still returns a string if GetProfileText leaves the
				// ref argument unchanged.
				string fileName = "";
				preferenceManager.GetProfileText(TransConsts.TranslatorShortName, this.profileId, Preferences.CalFilename, ref fileName);
				return fileName;
			}
			set
			{
				this.preferenceManager.SetProfileText(TransConsts.TranslatorShortName, this.profileId, Preferences.CalFilename, value, false);
				// Save runs after every set, so each assignment triggers its own save under the
				// translator's short name.
				this.preferenceManager.Save(TransConsts.TranslatorShortName);
			}
		}
	}
}
