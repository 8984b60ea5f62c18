namespace Torrora.Common.Filesystem.Shell
{
	/// <summary>
	/// Enumerates the class identifiers.
	/// </summary>
	public enum SpecialFolderCLSID : uint
	{
		/// <summary>
		/// Values are numeric folder ids passed to the shell; the order is not meaningful.
		/// </summary>
		MyPicturesUser = 39,
		MyMusicUser = 13,
		MyVideoUser = 14,
		MyDesktop = 16,
		CommonMusic = 53,
		MyDocuments = 5,
	}
}
