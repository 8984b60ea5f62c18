/*
 * Builds one collage bitmap from a list of image files. Perform loads every readable file and
 * returns null when none load. CreateCollage crops each picture to the canvas aspect ratio with
 * Crop, frames it with AddBorder, and replaces the list entry with the framed copy. It then draws
 * one picture centred, two picture diagonally, or up to six picture at fixed fractional positions
 * from GetPoints. Perform disposes whatever the list holds once the collage is drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;

namespace Torrora.Media.Images.Editor
{
	internal class Collage : IOperation
	{
		private readonly string[] _files;
		private readonly int _width;
		private readonly int _height;
		/// <summary>
		/// Fraction of the picture's longer side that AddBorder adds as a black frame;
		/// SetBorderSize keeps it in 0 or the open range 0 to 1.
		/// </summary>
		private double _borderSize;

		/// <summary>
		/// Each point gives a top-left corner as fractions of canvas width and height; for example,
		/// on an 800x600 canvas (0.3125, 0.484375) becomes (250, 290).
		/// </summary>
		private static readonly PointF[] Points3 = new PointF[] {
			new PointF(0.0234375f, 0.140625f),
			new PointF(0.3125f, 0.484375f),
			new PointF(0.484375f, 0.015625f),
		};
		
		private static readonly PointF[] Points4 = new PointF[] {
			new PointF(0.4375f, 0.03125f),
			new PointF(0.484375f, 0.40625f),
			new PointF(0.03125f, 0.09375f),
			new PointF(0.09375f, 0.46875f),
		};
		
		private static readonly PointF[] Points5 = new PointF[] {
			new PointF(0.03125f, 0.09375f),
			new PointF(0.09375f, 0.4375f),
			new PointF(0.4375f, 0.03125f),
			new PointF(0.484375f, 0.484375f),
			new PointF(0.328125f, 0.21875f),
		};
		
		private static readonly PointF[] Points6 = new PointF[] {
			new PointF(0.03125f, 0.09375f),
			new PointF(0.09375f, 0.4375f),
			new PointF(0.46875f, 0.03125f),
			new PointF(0.484375f, 0.484375f),
			new PointF(0.015625f, 0.265625f),
			new PointF(0.4375f, 0.40625f)
		};

		public Collage(string[] files, int width, int height)
		{
			if (files == null) {
				throw new ArgumentNullException("files==null");
			}
			if (width<=0 || height<=0) {
				throw new ArgumentException("Invalid argument - width: "+width+" height: "+height);
			}
			this._files = files;
			this._width = width;
			this._height = height;
			// Out-of-range values fall back to 0, so 1.0 or -0.2 means no frame at all.
			this.SetBorderSize(0.1);		}

		public void SetBorderSize(double borderSize)
		{
			if (borderSize > 0.0 && borderSize < 1.0)
			{
				this._borderSize = borderSize;
			}
			else
			{
				this._borderSize = 0;
			}
		}

		public Image Perform() {
			// reading images
			List<Image> images = new List<Image>();
			foreach (string file in _files) {
				try {
					// FromFile keeps each file locked until the image is disposed while the
					// collage is built. Only IOException is caught, so an unreadable format still
					// throws.
					images.Add(Image.FromFile(file));
				} catch(IOException e) {
					Console.WriteLine("Failed to read image: "+file);
					Console.WriteLine(e.StackTrace);
				}
			}

			// Also reached when the file list is empty.
			if (images.Count == 0)
			{
				return null;
			}

			Image collage = this.CreateCollage(images);

			// By now the list holds the framed copies made in CreateCollage, because the loaded
			// originals were already disposed there.
			foreach (Image image in images) {
				image.Dispose();
			}
			
			return collage;
		}

		private Image CreateCollage(List<Image> images) {
			Bitmap output = new Bitmap(this._width, this._height);
			Graphics graphics = Graphics.FromImage(output);
			int imageCount = images.Count;
			
			for (int i = 0; i < imageCount; i++) {
				// Each picture is cropped to the canvas aspect ratio and framed before layout; the
				// framed copies replace the list entries, and the originals and crops are
				// disposed.
				Image image = new Crop(images[i], ((double)this._width)/this._height).Perform();
				Image framedImage = this.AddBorder(image);
				// The crop result is disposed only when it is a separate object, so the source is
				// not disposed twice by the next line.
				if (image != images[i]) {
					image.Dispose();
				}
				images[i].Dispose();
				images.RemoveAt(i);
				images.Insert(i, framedImage);
			}

			if (imageCount == 1) {
				// Only one image. Scale the image to show as much as possible in the container (with some spacing).
				Image image = ImageEditor.GetScaledImage(images[0], (int)(this._width * 7f / 8), this._height * 7 / 8, false);
				// Centres the scaled picture: for an 800x600 canvas and a 700x500 result, it is
				// drawn at (50, 50).
				graphics.DrawImage(image, (this._width - image.Width) / 2, (this._height - image.Height) / 2, image.Width, image.Height);
				graphics.DrawRectangle(new Pen(Color.DarkGray), (this._width - image.Width) / 2, (this._height - image.Height) / 2, image.Width, image.Height);
			}
			else if (imageCount == 2) {
				// 2 images. Two scaled boxes in the container (first in upper left, second in lower right).
				graphics.DrawImage(images[0], this._width / 32, this._height / 32, (int)(this._width * 5.0 / 8), (int)(this._width * 5f / 8 / this.GetAspectRatio(images[0])));
				graphics.DrawRectangle(new Pen(Color.DarkGray), this._width / 32, this._height / 32, (int)(this._width * 5f / 8), (int)(this._width * 5 / 8 / this.GetAspectRatio(images[0])));
				// The second box starts at (275, 187) on an 800x600 canvas, so it overlaps the
				// lower right of the first.
				graphics.DrawImage(images[1], (int)(this._width * 11.0 / 32.0), (int)(this._height * 20.0 / 64.0), (int)(this._width * 5.0 / 8.0), (int)((float)(this._width * 5.0 / 8.0) / GetAspectRatio(images[1])));
				graphics.DrawRectangle(new Pen(Color.DarkGray), (int)(this._width * 11f / 32f), (int)(this._height * 20f / 64f), (int)(this._width * 5f / 8f), (int)(this._width * 5 / 8 / this.GetAspectRatio(images[1])));
			}
			else {
				// At least 3 images. The more images we have the more intense the Points parameters need to be positioned so the subimage doesn't overlap each other very much.
				PointF[] points = this.GetPoints(imageCount);
				// The cap of six matches the longest points table; further pictures are not drawn,
				// although Perform still disposes them.
				for (int i = 0; i < imageCount && i < 6; i++) {
					Image image = images[i];
					PointF f = points[i];
					int px = (int)(this._width * f.X);
					int py = (int)(this._height * f.Y);
					// Every tile is half the canvas in each direction, and later pictures are
					// painted over earlier ones.
					graphics.DrawImage(image, px, py, this._width / 2, this._height / 2);
					graphics.DrawRectangle(new Pen(Color.DarkGray), px, py, this._width / 2, this._height / 2);
				}
			}
			graphics.Dispose();
			return output;
		}
		
	
		/// <summary>
		/// Width divided by height, used to derive box heights in the two-image layout.
		/// </summary>
		private double GetAspectRatio(Image image) {
			return (float)image.Width/(float)image.Height;
		}

		private PointF[] GetPoints(int imageCount) {
			PointF[] points;
			switch(imageCount) {
				case 3: points = Collage.Points3;	break;
				case 4: points = Collage.Points4;	break;
				case 5: points = Collage.Points5;	break;
				case 6: points = Collage.Points6;	break;
				// More than six pictures reuse the six-point layout.
				default: points = Collage.Points6;	break;
			}
			return points;
		}

		private Image AddBorder(Image image) 
		{
			int width = image.Width;
			int height = image.Height;
			
			bool portrait = width < height;
			// The same padding is added to both sides: for 400x300 with 0.1 it is 40, giving
			// 440x340, and the picture sits at (20, 20).
			int newWidth = (int)(width + (portrait			? height*this._borderSize : width*this._borderSize));
			int newHeight = (int)(height + (portrait			? height*this._borderSize : width*this._borderSize));
			
			Bitmap newImage = new Bitmap(newWidth, newHeight);
			Graphics graphics = Graphics.FromImage(newImage);
			graphics.FillRectangle(Brushes.Black, 0, 0, newWidth, newHeight);
			graphics.DrawImage(image, (int)(portrait			? height*this._borderSize/2 : width*this._borderSize/2), (int)(portrait			? height*this._borderSize/2 : width*this._borderSize/2), width, height);
			graphics.DrawRectangle(new Pen(Color.DarkGray), (int)(portrait			? height*this._borderSize/2 : width*this._borderSize/2), (int)(portrait			? height*this._borderSize/2 : width*this._borderSize/2), width, height);
			graphics.Dispose();
			return newImage;
		}
	}
}
