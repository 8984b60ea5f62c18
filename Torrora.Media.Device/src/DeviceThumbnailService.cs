/*
 * Fetches album art and picture thumbnails for media items through the associated device's
 * metadata client. When an item doesn't qualify, the client is absent or the client call throws,
 * the result is null. GetAlbumArt keys its request by the device id of the album's first item.
 * GetThumbnail fetches a picture thumbnail and, for the PVP44 device class, re-encodes two exact
 * sizes to larger PNGs through ScaleImage.
 */
namespace Torrora.Media.Device
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Linq;
	using CalneVio.Services.Device;
	using CalneVio.Services.Device.HttpControlChannel;
	using Torrora.Media.Music;

	public class DeviceThumbnailService : IThumbnailService
	{
		private readonly IDevice _assocatedDevice;

		public DeviceThumbnailService(IDevice assocatedDevice)
		{
			this._assocatedDevice = assocatedDevice;
		}

		public MemoryStream GetAlbumArt(IMediaItem mediaItem)
		{
			// Album art is only requested for device items that were loaded from metadata, and
			// only while the device currently exposes a metadata client.
			if (mediaItem is IDeviceMediaItem
				&& this._assocatedDevice.MetadataClient != null
				&& ((IDeviceMediaItem)mediaItem).IsLoadedFromMetadata())
			{
				var album = mediaItem as IMusicAlbum;
				if (album != null && album.Count > 0)
				{
					// The device id comes from the album's first track, while the metadata source
					// comes from the album itself; an empty album or a non-device first item falls
					// through to null.
					var id = album.Items.First() as IDeviceMediaItem;
					if (id != null)
					{
						try
						{
							var deviceMediaItem = (IDeviceMediaItem)mediaItem;
							return this._assocatedDevice.MetadataClient.GetAlbumArt(id.DeviceId, deviceMediaItem.MetaDataSource);
						}
						catch(Exception)
						{
							return null;
						}
					}
				}
			}
			return null;
		}

		public Stream GetThumbnail(IMediaItem mediaItem)
		{
			if (mediaItem is Torrora.Media.Docs.IDocument)
				return null;

			var node = (IDeviceMediaItem)mediaItem;
			var druidClient = this._assocatedDevice.MetadataClient;
			try
			{
				var thumbnailStream = druidClient != null ? druidClient.GetPictureThumbnail(node.DeviceId, node.MetaDataSource) : null;

				// Only PVP44 devices get resizing; other device classes receive the client's
				// stream untouched.
				if(thumbnailStream != null && _assocatedDevice.DeviceClass == DeviceClassType.PVP44)
				{
					var img = Image.FromStream(thumbnailStream);

					// A 180x101 landscape thumbnail becomes 256x144, keeping the same ratio of
					// about 1.78; the 101x180 portrait case below is its transpose.
					if (img.Height == 101 && img.Width == 180)
						return ScaleImage(img, 256, 144);

					if (img.Height == 180 && img.Width == 101)
						return ScaleImage(img, 144, 256);

					thumbnailStream.Position = 0;
				}

				// For other sizes the stream is returned as is, rewound after Image.FromStream read it.
				return thumbnailStream;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Disposes the source image and returns a PNG stream rewound to its start.
		/// </summary>
		private static Stream ScaleImage(Image image, int width, int height)
		{
			var stream = new MemoryStream();

			using(var bmp = new Bitmap(image, new Size(width, height)))
			{
				bmp.Save(stream, ImageFormat.Png);
			}
			stream.Position = 0;

			image.Dispose();

			return stream;
		}
	}
}
