using System;

namespace CalneVio.CertSync.Model
{
	/// <summary>
	/// The Different types of filters a Certificate can have
	/// </summary>
	/// 
	[Flags]
	public enum CertUsageFiltersTypes : uint
	{
		/// <summary>
		/// Filter has not been set yet
		/// </summary>
		None = 0,

		/// <summary>
		/// Filter for Secured Email
		/// </summary>
		FilterSecureEmail = 0x1,

		/// <summary>
		/// Filter For clientAuth
		/// </summary>
		FilterClientAuth = 0x2,

		/// <summary>
		/// Filter for all the other stuff
		/// </summary>
		FilterOther = 0xFFFFFFFC,
	}
}
