using Torrora.Common.Filesystem;
using Torrora.Media.FileSystem;
using Torrora.Media.Pictures;

namespace Torrora.Media.Source.Pictures
{
	/// <summary>
	/// An <see cref="IPicture"/> owned by a <see cref="DesktopPictureDataSource"/>
	/// </summary>
	public class DesktopPicture : Torrora.Media.FileSystem.FsdsFileItem, IPicture
	{
		/// <summary>
		/// Filesize has a private setter and is not set here, so it stays 0 unless set inside this
		/// class.
		/// </summary>
		internal DesktopPicture(IMediaItemProvider owner, IFilePath filePath, ILibraryFolder parentFolder, IntegerFsdsFileItemId id)
			: base(owner, filePath, parentFolder, id)
		{
		}

		/// <summary>
		/// Gets the size of the image in bytes
		/// </summary>
		public long Filesize { get; private set; }
	}
}
