namespace Torrora.Common.Filesystem.Native
{
	/// <summary>
	///     Contains a 64-bit file time value split into two halves
	/// </summary>
	public struct Filetime
	{
		/// <summary>
		///     Low half of the file time
		/// </summary>
		public uint dwLowDateTime;

		/// <summary>
		///     High half of the file time
		/// </summary>
		public uint dwHighDateTime;
	}
}
