namespace Torrora.Media.DataAccess
{
	/// <summary>
	/// The values are explicit and may be stored, so do not renumber them.
	/// </summary>
	public enum InfoType
	{
		AlbumArt = 0x00,
		SyncTransactions = 0x01,
		PictureSession = 0x02,
		VideoSession = 0x03,
		PictureSelection = 0x04,
		VideoInfo = 0x05,
	}
}
