using System;
using System.Text;
using iAnywhere.SyncApi;
using System.Security.Principal;

namespace CalneVio.DataSync.PiSynchFacade 
{
    /// <summary>
    /// This classes encapsulates the settings for a GallaVia device. 
    /// Settings include generic sync settings for devices (from base class) and 
    /// GallaVia device specific settings supported in this class.
    /// </summary>
    public class GallaViaSettingsData : TranslatorSettingsData 
	{
		private const string _calendarDataPath = "Calendar";
		private const string _contactsDataPath = "Contacts";
		private const string _tasksDataPath = "Tasks";
		private const string _memosDataPath = "Memos";
		/// <summary>
		/// Leaf element names appended to the per-device, per-category path built by
		/// GetDatabaseSettingXpath.
		/// </summary>
		private const string _dbPreferredMsscid = "PreferredMsscid";
		private const string _dbPreferredSid = "PreferredSid";

		/// <summary>
		/// Overrideable property that gives the internal name of the translator, e.g. "TorroraBB".
		/// </summary>
		internal override string TranslatorName 
		{ 
			get 
			{
				// This name identifies the translator to the base class and must stay stable,
				// since settings are looked up under it.
				return "TorroraBB"; 
			}
		}

		/// <summary>
		/// The only constructor
		/// </summary>
		/// <param name="engine">The sync engine. Required for initializtion</param>
		/// <param name="syncObject_">The namespace sync object</param>
		/// <param name="configBase">General synch configuration settings</param>
		/// <param name="profile">The sync profiles represent the top level folder 
		/// for this device. Required by the base class for initialization. </param>
		public GallaViaSettingsData(SynchEngine engine, SyncObject syncObject_,
            IBasicSynchConfiguration configBase, SynchProfile profile) :
            base(engine, syncObject_, configBase, profile)
		{
		}

		#region public Members

        /// <summary>
        /// Saves the last device PIN that was connected. This allows the desktop to 
        /// determine if a different device has been connected even when the desktop 
        /// is off.
        /// </summary>
        /// <param name="deviceId">The device PIN as a string</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool SetLastConnectedDevice(string deviceId)
        {
            // The last connected PIN is stored once under Preferences and is not scoped by
            // category, unlike the preferred database settings.
            return this.SetText("/Preferences/LastDevicePin", false, deviceId);
        }
        
        /// <summary>
        /// Sets the last device OS version that the desktop communicated with
        /// </summary>
        /// <param name="value">The version as a string</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool SetDeviceGallaViaVersion(string value) 
        {
            return this.SetText("/Preferences/LastDeviceBbVersion", false, value );
        }
        
        /// <summary>
        /// Sets the last device core application version that the desktop communicated with
        /// </summary>
        /// <param name="value">The version as a ushort</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool SetDeviceCoreApplicationVersion(UInt16 value) 
        {
            // Stored as decimal text, e.g. 513 is written as "513", so readers must parse it back
            // to a ushort.
            return this.SetText("/Preferences/LastDeviceCoreAppVersion", false, value.ToString());
        }

		/// <summary>
		/// Retrieves the preferred msscid for the current devicte.
		/// </summary>
		/// <param name="value">The value retrieved</param>
		/// <param name="devicePin">The pin for the device settings to get</param>
		/// <returns>true if value was retrieved, false otherwise</returns>
		public bool GetPreferredDbMsscid(string devicePin, ref string value)
		{
			// The GetDatabaseSettingXpath call can throw for an unsupported category before any
			// read happens.
			return this.GetText(GetDatabaseSettingXpath(devicePin) + _dbPreferredMsscid, false, ref value);
		}
		
		/// <summary>
		/// Sets the preferred msscid for the current device
		/// </summary>
		/// <param name="devicePin">The pin for the device settings to set</param>
		/// <param name="value">The value to set</param>
		/// <returns>true if value was set, false otherwise</returns>
		public bool SetPreferredDbMsscid(string devicePin, string value)
		{
			return this.SetText( GetDatabaseSettingXpath(devicePin) + _dbPreferredMsscid, false, value);
		}
		
		/// <summary>
		/// Retrieves the Preferred SID for the current device
		/// </summary>
		/// <param name="devicePin">The pin for the device settings to get</param>
		/// <param name="value">The value retrieved</param>
		/// <returns>true if the settings was retrieved, false otherwise</returns>
		public bool GetPreferredDbSid(string devicePin, ref string value)
		{
			return this.GetText(GetDatabaseSettingXpath(devicePin) + _dbPreferredSid, false, ref value);
		}
		
		/// <summary>
		/// Sets the Preferred SID for the current device.
		/// </summary>
		/// <param name="devicePin">The pin for the device settings to set</param>
		/// <param name="value">The value to set</param>
		/// <returns>true if successful, false otherwise.</returns>
		public bool SetPreferredDbSid(string devicePin, string value)
		{
			return this.SetText( GetDatabaseSettingXpath(devicePin) + _dbPreferredSid, false, value);
		}
		
		#endregion public Members

		#region internal Members

        /// <summary>
        /// Returns the device specific settings path based on device pin and category.
        /// </summary>
        /// <param name="devicePin">The device pin</param>
        internal string GetDatabaseSettingXpath(string devicePin)
        {
            // Each device gets its own subtree, keyed by the PIN appended straight after "Pin",
            // e.g. PIN "2100000A" in category Contacts yields
            // "/Preferences/Pin2100000A/Contacts/". The PIN is not escaped, so it must contain
            // only characters valid in an element name.
            StringBuilder xpath = new StringBuilder("/Preferences/Pin");
            xpath.Append(devicePin);
            xpath.Append("/");

            // The category comes from the instance state, not a parameter, so the same PIN gives a
            // different path depending on which category this settings object was set up for.
            switch (PiCategory)
            {
                case PiCategory.Calendar:
                    xpath.Append(_calendarDataPath); break;
                case PiCategory.Contacts:
                    xpath.Append(_contactsDataPath); break;
                case PiCategory.Tasks:
                    xpath.Append(_tasksDataPath); break;
                // The Notes category is stored under the "Memos" element, so the settings path
                // name differs from the category name.
                case PiCategory.Notes:
                    xpath.Append(_memosDataPath); break;
                // Any category without its own branch throws, so every Get/Set of a preferred
                // database fails with an exception rather than returning false.
                default:
                    throw new ArgumentException("Unsupported PiCatogory");
            }

            // The trailing slash lets callers append a leaf name such as PreferredSid directly to
            // form the full path.
            xpath.Append("/");

            return xpath.ToString();
        }

		#endregion internal Members
	}
}
