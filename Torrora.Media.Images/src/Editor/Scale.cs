using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Torrora.Media.Images.Editor
{
	/// <summary>
	/// Scales an image according to certain parameters
	/// </summary>
	public class Scale : IOperation
	{
		private readonly Image _img;
		private int _width;
		private int _height;
		private bool _iterative = false;

		public Scale(Image img, int width, int height)
		{
			if (img == null)
			{
				throw new ArgumentNullException("img == null");
			}
			if (width < 0 || height < 0)
			{
				throw new ArgumentException("Target width [" + width + "] or height [" + height + "] cannot be negative.");
			}

			// Handle indexed images by mapping them to an in-memory bitmap.
			// See http://support.microsoft.com/kb/812425/en-us
			this._img = this.HandleIndexed(img);
			this._width = width;
			this._height = height;
		}

		private Image HandleIndexed(Image img)
		{
			bool mustHandle = false;

			switch (img.PixelFormat)
			{
				case PixelFormat.DontCare:
				case PixelFormat.Format1bppIndexed:
				case PixelFormat.Format4bppIndexed:
				case PixelFormat.Format8bppIndexed:
				case PixelFormat.Format16bppArgb1555:
				case PixelFormat.Format16bppGrayScale:
					mustHandle = true;
					break;
			}

			return !mustHandle ? img : new Bitmap(img);
		}

		public Image Perform()
		{
			// Fits inside the target box while keeping the source aspect; for example, 800x600
			// into 100x100 becomes 100x75.
			double targetAspectRatio = this._width / (double) this._height;
			int newWidth = this._img.Width;
			int newHeight = this._img.Height;
			var originalRatio = newWidth/(double) newHeight;
			if (targetAspectRatio < originalRatio) {
				_height = (int) (_width/originalRatio);
			} else {
				_width = (int) (_height*originalRatio);
			}
			Image thumbnail = this._img;
			do {
				if(this._iterative) {
					// The loop below scales the image in increasingly smaller steps until it is as small as the target width or height.
					// Use instead of single-step scaling whenever shrinking images (scaling it down).
					
					// Calculate the new scaling factors.
					if (newWidth > _width) {
						// Halving stops at the target size, so for example 800 to 100 goes 400,
						// 200, 100.
						newWidth = newWidth/2;
					}
					if (newHeight > _height) {
						newHeight = newHeight/2;
					}
					
					if (newWidth < _width) {
						newWidth = _width;
					}
					if (newHeight < _height) {
						newHeight = _height;
					}
				}
				else {
					// Do a straight scaling to the final size.
					newWidth = _width;
					newHeight = _height;
				}
				
				// Scale the image to the newly calculated size.
				Image scale = new Bitmap(newWidth, newHeight, _img.PixelFormat);
				Graphics graphics = Graphics.FromImage(scale);
				// Highest quality but slowest scale mode.
				graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
				graphics.DrawImage(thumbnail, 0, 0, newWidth, newHeight);
				
				// Intermediate bitmaps from earlier steps are disposed; the source image is kept.
				if (thumbnail != this._img) {
					thumbnail.Dispose();
				}
				thumbnail = scale;
				graphics.Dispose();
			} while(newWidth != _width || newHeight != _height);
			
			return thumbnail;
		}

		/// <summary>
		/// Sets scaling to be done in increasing steps to the final size.
		/// </summary>
		/// <param name="iterative">Whether or not to use iterative scaling.</param>
		public void SetIterativeScaling(bool iterative)
		{
			_iterative = iterative;
		}
	}
}
