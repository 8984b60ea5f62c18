using System.ComponentModel;

namespace CalneVio.Services.Device.DataModem
{
	/// <summary>
	/// A profile for Devices (and Data Modems operating as such) used when establishing a carrier-based (cellular) connection.
	/// </summary>
	public interface IDataModemCarrierConnectionProfile : IDataModemConnectionProfile, INotifyPropertyChanged
	{
		/// <summary>
		/// Determined by the carrier profile. Controls whether UserName field is read-only.
		/// </summary>
		bool UserNameReadOnly { get; }

		/// <summary>
		/// Determined by the carrier profile. Controls whether Password field is read-only.
		/// </summary>
		bool PasswordReadOnly { get; }
		
        /// <summary>
        /// Determined by the carrier profile. Controls whether Apn field is read-only.
        /// </summary>
        bool ApnReadOnly { get; }


        /// <summary>
        /// Determined by the carrier profile. Controls whether At Commands field is read-only.
        /// </summary>
        bool AtCommandsReadOnly { get; }

		/// <summary>
		/// Provides vendor check
		/// </summary>
		bool IsVendorSupported(uint vendorid);
		
		/// <summary>
		/// Provides radio check.
		/// </summary>
		bool IsNetworkSupported(RadioType radioType);

		/// <summary>
		/// Prompt hints.
		/// </summary>
		string PromptUserName { get; }
		
        /// <summary>
        /// Prompt hints.
        /// </summary>
		string PromptPassword { get; }

        /// <summary>
        /// Fetch help from carrier if known
        /// </summary>
        string CarrierHelpLink { get; }
    }
}
