/*
 * Cuts a centred region out of an image so its width-to-height ratio matches the target. When the
 * target is wider than the image, rows are removed evenly from top and bottom. When it is
 * narrower, columns are removed evenly from left and right. An equal ratio yields a full-size copy
 * made with Bitmap.Clone.
 */
using System;
using System.Drawing;

namespace Torrora.Media.Images.Editor
{
    /// <summary>
	/// Crops an image to match the target aspect ratio
	/// </summary>
	public class Crop : IOperation
	{
		private readonly Image _img;
		private readonly double _aspectRatio;

		public Crop(Image img, double aspectRatio)
		{
			if (img == null)
			{
				throw new ArgumentNullException("img == null");
			}
			if (aspectRatio < 0.0)
			{
				throw new ArgumentException("Target aspect ratio [" + aspectRatio + "] cannot be negative.");
			}
			this._img = img;
			this._aspectRatio = aspectRatio;
		}

		public Image Perform()
		{
			Image image = null;
			int oldHeight = this._img.Height;
			int oldWidth = this._img.Width;
			int newHeight;
			int halfOfCropping;
			int newWidth;
			double imageRatio = ((double)this._img.Width) / this._img.Height;
			
			Console.WriteLine("Source image width: "+oldWidth+" height : "+oldHeight+". Target aspect ratio: "+this._aspectRatio);
			// For a 400x300 image and target 2.0, the new height is 200, so the rectangle is (0,
			// 50, 400, 200).
			if (this._aspectRatio > imageRatio)
			{
				// Crop into shape.
				
				newHeight = (int)(this._img.Width / this._aspectRatio);
				halfOfCropping = (this._img.Height - newHeight) / 2;
				image = ((Bitmap)this._img).Clone(new Rectangle(0, halfOfCropping, oldWidth, newHeight), this._img.PixelFormat);
			}
			else if (this._aspectRatio < imageRatio)
			{
				// For a 400x300 image and target 1.0, the new width is 300, so the rectangle is
				// (50, 0, 300, 300).
				newWidth = (int)(this._aspectRatio * this._img.Height);
				halfOfCropping = (this._img.Width - newWidth) / 2;
				image = ((Bitmap)this._img).Clone(new Rectangle(halfOfCropping, 0, newWidth, oldHeight), this._img.PixelFormat);
			}
			else
			{
				image = ((Bitmap)this._img).Clone(new Rectangle(0, 0, oldWidth, oldHeight), this._img.PixelFormat);
			}

			return image;
		}
	}
}
