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
		// The document session and the import folder registers (AccessorFactoryDocsSession,
		// AccessorFactoryImportFolders); DataSchemaBuilder has a schema for each.
		DocsSession = 0x06,
		MusicImportFolders = 0x07,
		PictureImportFolders = 0x08,
		VideoImportFolders = 0x09,
		DocsImportFolders = 0x0A,
	}
}
