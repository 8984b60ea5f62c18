using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Images.Editor;
using Torrora.Media.Images.Utilities;

namespace Torrora.Media.Images
{
	/// <summary>
	/// Utilities to the Image library.
	/// </summary>
	public static class ImageUtilities
	{
		private static PropertyItem __propertyItem; 

		/// <summary>
		/// Gets the image format.
		/// </summary>
		/// <param name="fileExtension">The file extension.</param>
		/// <returns></returns>
		public static ImageFormat GetImageFormat(string fileExtension)
		{
			// Throws InvalidOperationException unless the extension is in the supported list; any
			// supported extension other than bmp, gif or png maps to JPEG.
			Validate.AssertIsTrue<InvalidOperationException>(ConstantFileExtensions.SupportedPictureExtensions.Contains(fileExtension));
			ImageFormat imageFormat = ImageFormat.Jpeg;
			// Only the lower-cased extension is compared, so "BMP" and "bmp" give the same format.
			if (fileExtension.ToLower() == "bmp")
			{
				imageFormat = ImageFormat.Bmp;
			}
			if (fileExtension.ToLower() == "gif")
			{
				imageFormat = ImageFormat.Gif;
			}
			if (fileExtension.ToLower() == "png")
			{
				imageFormat = ImageFormat.Png;
			}
			return imageFormat;
		}

		/// <summary>
		/// Returns a Thumbnail for the image located at imageFullName.  It will look if the image has a thumbnail embedded
		/// and return the embedded thumbnail, if not, it will generate a thumbnail with width and height size.
		/// </summary>
		/// <param name="path">The image full name.</param>
		/// <param name="width">Width of the thumbnail.</param>
		/// <param name="height">Height of the thumbnail.</param>
		/// <param name="useOriginalSize">if set to <c>true</c> [use original size].</param>
		/// <returns></returns>
		public static Image GetThumbnail(IFilePath path, int width, int height, bool useOriginalSize)
		{
			return GetThumbnail(path, width, height, useOriginalSize, false);
		}

		/// <summary>
		/// Returns a Thumbnail for the image located at imageFullName.  It will look if the image has a thumbnail embedded
		/// and return the embedded thumbnail, if not, it will generate a thumbnail with width and height size.
		/// </summary>
		/// <param name="path">The image full name.</param>
		/// <param name="width">Width of the thumbnail.</param>
		/// <param name="height">Height of the thumbnail.</param>
		/// <param name="useOriginalSize">if set to <c>true</c> [use original size].</param>
		/// <param name="useOriginalBitDepth">if set to <c>true</c> [use original bit depth].</param>
		/// <returns></returns>
		public static Image GetThumbnail(IFilePath path, int width, int height, bool useOriginalSize, bool useOriginalBitDepth)
		{
			Validate.ParamNotNull(path, "path");
			Validate.ParamNonNegative(width, "width");
			// The height check passes width, so a negative height is not rejected here.
			Validate.ParamNonNegative(width, "height");
			using (ShellThumbnailGenerator thumbnailGenerator = new ShellThumbnailGenerator())
			{
				Bitmap image;
				if (useOriginalBitDepth)
				{
					int bitDepth = GetBitDepth(path);
					// A png deeper than 16 bits is asked for at 16 bits; the extension test is
					// case-sensitive, so "PNG" keeps its full depth.
					if ((path.FileExtension == "png") && bitDepth > 16)
					{
						bitDepth = 16;
					}
					image = thumbnailGenerator.GenerateThumbnail(path, width, height, bitDepth, useOriginalSize);
				}
				else
				{
					// Without the original depth, thumbnails are always requested at 32 bits, the
					// value Format32bppArgb maps to.
					image = thumbnailGenerator.GenerateThumbnail(path, width, height, ConvertPixelFormatToInt(PixelFormat.Format32bppArgb),
						useOriginalSize);
				}

				// A null from the shell generator falls back to scaling the full picture in
				// memory, which ignores useOriginalSize and the bit depth.
				if (image == null)
				{
					// On error, return the default thumbnail.
					return GetThumbnail(path, width, height);
				}
				return image;
			}
		}

		/// <summary>
		/// Gets the thumbnail.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <returns></returns>
		private static Image GetThumbnail(IFilePath path, int width, int height)
		{
			// Returns null when the file is missing or the network path is not ready; other load
			// errors propagate to the caller.
			Image originalImage = null;
			Stream stream = null;

			try
			{
				// Using stream instead of 'FromFile' method to prevent the underlying image file from being blocked.
				stream = path.OpenRead();
				originalImage = Image.FromStream(stream);
			}
			catch (System.IO.FileNotFoundException)
			{
				return null;
			}
			catch (NetworkPathNotReadyException)
			{
				return null;
			}

			Image thumbnail = ImageEditor.GetThumbnail(originalImage, width, height);
			// The decoded image and then its stream are disposed after the thumbnail has been made.
			if (originalImage != null)
			{
				originalImage.Dispose();
			}
			if (stream != null)
			{
				stream.Dispose();
			}
			return thumbnail;
		}

		/// <summary>
		/// Gets the thumbnail with box background.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="defaultImage">The default image.</param>
		/// <returns></returns>
		public static Image GetThumbnailWithBoxBackground(IFilePath path, int width, int height, Image defaultImage)
		{
			Validate.ParamNotNull(path, "path");
			Validate.ParamNonNegative(width, "width");
			Validate.ParamNonNegative(width, "height");

			Bitmap newImage;
			// Uses useOriginalSize = true, so the thumbnail keeps its own size and is then
			// centered on a blank width by height canvas.
			using (Image actualThumbnail = GetThumbnail(path, width, height, true))
			{
				if (actualThumbnail != null)
				{
					// The overload takes height before width, so the arguments are swapped on
					// purpose to match it.
					newImage = (Bitmap)GetThumbnailWithBoxBackground(actualThumbnail, height, width);
				}
				else
				{
					newImage = (Bitmap)GetThumbnailWithBoxBackground(defaultImage, height, width);
				}
			}

			return newImage;
		}

		/// <summary>
		/// The image in a width by height box as above, first scaled down to fit unless useOriginalSize (the media
		/// sources' letterboxed thumbnails, Torrora.Media.Source). The box is 32-bit ARGB whatever useOriginalBitDepth asks.
		/// </summary>
		public static Image GetThumbnailWithBoxBackground(Image image, int width, int height, bool useOriginalSize, bool useOriginalBitDepth)
		{
			return GetThumbnailWithBoxBackground(useOriginalSize ? image : Editor.ImageEditor.GetThumbnail(image, width, height), height, width);
		}

		/// <summary>
		/// Gets the thumbnail with box background.
		/// </summary>
		/// <param name="actualThumbnail">The actual thumbnail.</param>
		/// <param name="height">The height.</param>
		/// <param name="width">The width.</param>
		/// <returns></returns>
		public static Image GetThumbnailWithBoxBackground(Image actualThumbnail, int height, int width)
		{
			Validate.ParamNonNegative(width, "width");
			Validate.ParamNonNegative(height, "height");

			// Pixels outside the drawn thumbnail stay transparent. With a null image the whole
			// canvas is blank.
			Bitmap newImage = new Bitmap(width, height);
			if (actualThumbnail != null)
			{
				// The offset goes negative when the thumbnail is larger than the box, so it is
				// cropped evenly on both sides; for example, a 100 wide box and 120 wide thumbnail
				// give startX = -10.
				int startX = (width - actualThumbnail.Width) / 2;
				int startY = (height - actualThumbnail.Height) / 2;

				using (Graphics graphics = Graphics.FromImage(newImage))
				{
					graphics.DrawImage(actualThumbnail, startX, startY, actualThumbnail.Width, actualThumbnail.Height);
				}
			}
			return newImage;
		}

		/// <summary>
		/// Gets the scaled image.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <returns></returns>
		public static Image GetScaledImage(IFilePath filePath, int width, int height)
		{
			// Validate Parameters.
			Validate.ParamNotNull(filePath, "filePath");
			Validate.ParamNonNegative(width, "width");
			Validate.ParamNonNegative(width, "height");
			return GetThumbnail(filePath, width, height, true);
		}

		/// <summary>
		/// Gets the image stream.
		/// </summary>
		/// <param name="filePath">The path.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <returns></returns>
		public static MemoryStream GetScaledImageStream(IFilePath filePath, int width, int height)
		{
			return GetScaledImageStream(filePath, width, height, false, true);
		}

		/// <summary>
		/// Gets the image stream.
		/// </summary>
		/// <param name="filePath">The path.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="useOriginalBitDepth">if set to <c>true</c> [use original bit depth].</param>
		/// <param name="preserveBitmaps">if set to <c>true</c> [preserve bitmaps].</param>
		/// <returns></returns>
		public static MemoryStream GetScaledImageStream(IFilePath filePath, int width, int height, bool useOriginalBitDepth, bool preserveBitmaps)
		{
			Validate.ParamNotNull(filePath, "filePath");
			Validate.ParamNonNegative(width, "width");
			Validate.ParamNonNegative(width, "height");

			// With a null image the result is an empty stream, never null, so callers must check
			// its Length.
			Image image = GetThumbnail(filePath, width, height, true, useOriginalBitDepth);
			MemoryStream memoryStream = new MemoryStream();

			if (image != null)
			{
				memoryStream = new MemoryStream();
				// The output format follows the extension, not the decoded content; GetImageFormat
				// throws for unsupported extensions.
				ImageFormat imageFormat = ImageUtilities.GetImageFormat(filePath.FileExtension);

				// Keep bitmaps as is. Else the client's webbrowser will treat them as downloadable objects.
				if (!preserveBitmaps && imageFormat == ImageFormat.Bmp)
				{
					imageFormat = ImageFormat.Png;
				}

				image.Save(memoryStream, imageFormat);
				image.Dispose();
			}

			return memoryStream;
		}

		/// <summary>
		/// Gets the bit depth of an image.
		/// </summary>
		/// <param name="filePath">The image path.</param>
		/// <returns></returns>
		public static int GetBitDepth(IFilePath filePath)
		{
			Validate.ParamNotNull(filePath, "filePath");
			try
			{
				PixelFormat pixelFormat;
				using (Stream fileStream = filePath.OpenRead())
				using (Image img = Image.FromStream(fileStream, false, false))
				{
					pixelFormat = img.PixelFormat;
					return ConvertPixelFormatToInt(pixelFormat);
				}
			}
			catch (Exception)
			{
				// Any failure to open or read the file reports 32 bits instead of throwing.
				return ConvertPixelFormatToInt(PixelFormat.Format32bppArgb);
			}
		}

		/// <summary>
		/// Gets the scaled image byte[].
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <returns></returns>
		public static byte[] GetScaledImageData(FilePath filePath, int width, int height)
		{
			Validate.ParamNotNull(filePath, "filePath");
			Validate.ParamNonNegative(width, "width");
			Validate.ParamNonNegative(width, "height");
			byte[] imageAsByteArray = null;
			using (Image image = GetScaledImage(filePath, width, height))
			{
				if (image != null)
				{
					// Always JPEG, whatever the source format, so transparency is lost.
					imageAsByteArray = image.ImageToByteArray(ImageFormat.Jpeg);
				}
			}
			return imageAsByteArray;
		}

		/// <summary>
		/// Scales by the larger of the two ratios so both sides cover the target, then center-crops
		/// the overflow. Example: 400x200 to 100x100 gives ratio 0.5, a 200x100 copy, and a crop at
		/// x = 50.
		/// </summary>
		public static Bitmap GetScaledImageCroppedToFill(Image originalImage, int requestedWidth, int requestedHeight)
		{
			float originalAspectRatio = (float) originalImage.Width/ (float) originalImage.Height;
			float requestedAspectRatio = (float) requestedWidth / (float) requestedHeight;

			// The names are swapped: widthRatio is the height ratio, and heightRatio is the width
			// ratio.
			double widthRatio = ((double) requestedHeight / (double)originalImage.Height);
			double heightRatio = ((double) requestedWidth / (double)originalImage.Width);

			// Get the larger ratio
			double sizeRatio = originalAspectRatio > requestedAspectRatio ? widthRatio : heightRatio;
			
			// resize image
			int newWidth = (int) Math.Ceiling((sizeRatio*originalImage.Width));
			// Ceiling keeps the resized side at least as large as the requested one, so the crop
			// rectangle stays inside the bitmap.
			int newHeight = (int) Math.Ceiling((sizeRatio*originalImage.Height));
			
			var resizedBitmap = new Bitmap(newWidth, newHeight);
			using (Graphics graphics = Graphics.FromImage(resizedBitmap))
			{
				graphics.DrawImage(originalImage, 0, 0, newWidth, newHeight);
			}

			// we want to crop centered
			int centerCropX = originalAspectRatio > requestedAspectRatio ? (resizedBitmap.Width - requestedWidth)/2
				: 0;
			int centerCropY = originalAspectRatio < requestedAspectRatio ? (resizedBitmap.Height - requestedHeight)
				/2 : 0;


			Rectangle rect = new Rectangle(centerCropX, centerCropY, requestedWidth, requestedHeight);
			Bitmap croppedBitmap =  resizedBitmap.Clone(rect, PixelFormat.DontCare);
			resizedBitmap.Dispose();
			return croppedBitmap;
		}

		/// <summary>
		/// Gets the property item of the embedded empty image.
		/// </summary>
		/// <returns></returns>
		public static PropertyItem ConstructPropertyItem()
		{
			// The loaded item is cached in a static field, so every caller gets the same
			// PropertyItem instance.
			if (__propertyItem != null)
			{
				return __propertyItem;
			}

			Assembly asm = Assembly.GetExecutingAssembly();
			using (Stream stream = asm.GetManifestResourceStream("Torrora.Media.Images.empty.jpg"))
			{
				using (Image bitmap = Image.FromStream(stream))
				{
					// Takes the first property item of the embedded resource; the resource name
					// must match the assembly's default namespace and file.
					__propertyItem = bitmap.PropertyItems[0];
				}
			}

			return __propertyItem;
		}

		/// <summary>
		/// get the bitdepth from the bitmap pixelformat
		/// for description see http://msdn.microsoft.com/en-us/library/system.drawing.imaging.pixelformat.aspx
		/// </summary>
		/// <param name="pixelFormat"></param>
		/// <returns></returns>
		private static int ConvertPixelFormatToInt(PixelFormat pixelFormat)
		{
			switch (pixelFormat)
			{
				//1bpp:
				case PixelFormat.Format1bppIndexed:
					return 1;
					//4bpp:
				case PixelFormat.Format4bppIndexed:
					return 4;
					//8bpp:
				case PixelFormat.Format8bppIndexed:
					return 8;

					//16bpp:
				case PixelFormat.Format16bppArgb1555:
				case PixelFormat.Format16bppGrayScale:
				case PixelFormat.Format16bppRgb555:
				case PixelFormat.Format16bppRgb565:
					return 16;

					//24bpp:
				case PixelFormat.Format24bppRgb:
					return 24;

					//32bpp:
				case PixelFormat.Format32bppArgb:
				case PixelFormat.Format32bppPArgb:
				case PixelFormat.Format32bppRgb:
					return 32;

					//48bpp:
				case PixelFormat.Format48bppRgb:
					return 48;

					//64bpp:
				case PixelFormat.Format64bppArgb:
				case PixelFormat.Format64bppPArgb:
					return 64;
				// Unknown formats, including the indexed or extended ones not listed, report 32.
				default:
					//safe default:
					return 32;
			}
		}
	}
}
