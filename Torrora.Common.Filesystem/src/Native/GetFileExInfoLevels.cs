namespace Torrora.Common.Filesystem.Native
{
	/// <summary>
	///     Contains defined values for found file times
	/// </summary>
	public enum GetFileexInfoLevels
	{
		/// <summary>
		///     GetFileExInfoStandard option
		/// </summary>
		GetFileExInfoStandard = 0,

		/// <summary>
		///     The maximum value for the enumeration
		/// </summary>
		GetFileExMaxInfoLevel
	}
}
