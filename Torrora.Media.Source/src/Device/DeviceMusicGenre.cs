/*
 * A music genre that also carries device item fields: the metadata source, the device id, a
 * verification flag and, when it is built from a desktop genre, that genre.
 */
using CalneVio.Services.Device.HttpControlChannel;
using Torrora.Media.Device;
using Torrora.Media.Music;

namespace Torrora.Media.Source.Device
{
	public class DeviceMusicGenre : MusicGenre, IDeviceMediaItem
	{
		public DeviceMusicGenre(string genreName, IntegerGenreId id) : base(genreName, id)
		{
			// Genres made directly count as verified; BuildGenreFromDesktop overrides this.
			IsVerified = true;
		}

		#region IDeviceMediaItem Members

		public long DeviceId
		{
			get;
			set;
		}

		public bool IsVerified
		{
			get;
			set;
		}

		public IMediaItem OriginalDesktopItem
		{
			get;
			set;
		}

		public MetadataSource MetaDataSource
		{
			get;
			set;
		}

		#endregion

		/// <summary>
		/// Copies the name and id from the desktop genre and marks the copy unverified, keeping a
		/// link back to the original.
		/// </summary>
		internal static DeviceMusicGenre BuildGenreFromDesktop(IMusicGenre desktopMusicGenre)
		{
			return new DeviceMusicGenre(desktopMusicGenre.Name,
										(IntegerGenreId) desktopMusicGenre.Id)
				   {
					   IsVerified = false,
					   OriginalDesktopItem = desktopMusicGenre
				   };
		}
	}
}
