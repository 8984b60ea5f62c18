using System.Collections.Generic;

namespace CalneVio.Services.Device.DataModem
{
	/// <summary>
	/// Container for profiles, indexable by ID.
	/// </summary>
	public interface IDataModemConnectionProfiles : IEnumerable<IDataModemConnectionProfile>
	{
		/// <summary>
		/// Simple non-vector-like container.
		/// </summary>
		uint Count { get; }

		/// <summary>
		/// Looks up a profile by its Uid.
		/// </summary>
		IDataModemConnectionProfile GetProfile(uint uid);
	}
}
