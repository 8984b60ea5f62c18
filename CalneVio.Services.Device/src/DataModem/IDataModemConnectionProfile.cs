using System.ComponentModel;

namespace CalneVio.Services.Device.DataModem
{
	/// <summary>
	/// Provides notification on change of properties.
	/// </summary>
	public interface IDataModemConnectionProfile : INotifyPropertyChanged
	{
        /// <summary>
        /// Name of the profile.
        /// </summary>
        string Name {get;}
        
        /// <summary>
        /// Unique identifier (not the UniqueID from DatabaseAPI), used as the key within the database.
        /// </summary>
        uint Uid {get;}

        // "Disabled" is a synonym.
        bool IsEnabled {get;}

        /// <summary>
        /// True for profiles defined by a carrier. See IDataModemCarrierConnectionProfile for which
        /// fields are read-only.
        /// </summary>
        bool IsCarrierProfile { get; }
        
		/// <summary>
		/// For authentication.
		/// </summary>
		string UserName {get; set;}
		/// <summary>
		/// Stored as a plain string, unlike the SecureString used for backup passwords.
		/// </summary>
		string Password {get; set;}

		/// <summary>
		/// Publically named APN, used to override the APN provided by a particular service provider. This is
		/// an empty setting by default, indicating that the device should use the OEM APN appropriate for that operator.
		/// </summary>
		string Apn { get; set; }

		/// <summary>
		/// Provides carrier-specfied AT commands.
		/// </summary>
		string AtCommands { get; set; }
	}
}
