namespace Torrora.Common.Filesystem.StreamBuilders
{
	/// <summary>
	/// A source that can supply a stream builder, with a name for display.
	/// </summary>
	public interface ILocation
	{
		IStreamBuilder StreamBuilder { get; }

		string FriendlyName { get; }

		bool IsTransformable { get; }

		/// <summary>
		/// The path behind the location, and its last part (file or folder name); media items
		/// read these (Torrora.Media).
		/// </summary>
		IFullPath FullPath { get; }

		string LeafName { get; }

		/// <summary>
		/// The extension of the file behind the location (lower case, without the dot), empty for a
		/// folder; the media device and format parts (Torrora.Media.Device, Torrora.Media.Format) read it.
		/// </summary>
		string FileExtension { get; }

		/// <summary>The path behind the location as given (the media format part, Torrora.Media.Format).</summary>
		string OriginalPath { get; }

		// Names the media sync engine (Torrora.Media.Sync) uses: the root folder of the location's volume, and its leaf name
		// without the extension.
		IFolderPath RootFolderPath { get; }

		string FileNameWithoutExtension { get; }
	}
}
