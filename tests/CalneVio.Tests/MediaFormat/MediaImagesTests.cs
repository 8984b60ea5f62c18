/*
 * Checks image helpers on pictures the test draws and saves in a temporary folder that Dispose
 * deletes: cropping versus stretching in thumbnails, crop-to-fill scaling, reading dimensions from
 * saved JPEG, PNG, GIF and BMP files, and ImageInfo's size estimate for a scaled image. Striped's
 * bands let a pixel's colour tell which horizontal part of the source it came from.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CalneVio.Tests.Services;
using Torrora.Common.Filesystem;
using Torrora.Media.Images;
using Torrora.Media.Images.Editor;
using Torrora.Media.Images.Utilities;
using Xunit;

namespace CalneVio.Tests.MediaFormat
{
    public class MediaImagesTests : IDisposable
    {
        private readonly string _root = TempFolderFileSystem.CreateFolder();

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        // A picture whose left, middle and right thirds of the width have their own colours.
        private static Bitmap Striped(int width, int height)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                // The bands are a quarter, a half and a quarter of the width: at 400 wide, red
                // covers x 0–99, lime 100–299 and blue 300–399.
                graphics.FillRectangle(Brushes.Red, 0, 0, width / 4, height);
                graphics.FillRectangle(Brushes.Lime, width / 4, 0, width / 2, height);
                graphics.FillRectangle(Brushes.Blue, width * 3 / 4, 0, width / 4, height);
            }
            return bitmap;
        }

        private string Save(Image image, string name, ImageFormat format)
        {
            string path = Path.Combine(_root, name);
            image.Save(path, format);
            return path;
        }

        [Fact]
        public void FormattedThumbnailCropsToTheTargetShapeBeforeScaling()
        {
            using (var source = Striped(400, 200))
            using (var thumbnail = (Bitmap)ImageEditor.GetFormattedThumbnail(source, 50, 50, ImageEditor.CROP_TO_FILL))
            using (var stretched = (Bitmap)ImageEditor.GetFormattedThumbnail(source, 50, 50, ImageEditor.STRETCH_TO_FILL))
            {
                Assert.Equal(new Size(50, 50), thumbnail.Size);
                // The square crop keeps only the middle of the wide picture.
                Assert.Equal(Color.Lime.ToArgb(), thumbnail.GetPixel(2, 25).ToArgb());
                // Stretching squeezes all 400 columns into 50, so column 2 still comes from the
                // red quarter.
                Assert.Equal(Color.Red.ToArgb(), stretched.GetPixel(2, 25).ToArgb());
            }
        }

        [Fact]
        public void ScaledImageCroppedToFillCoversTheRequestedBox()
        {
            using (var source = Striped(400, 200))
            using (var filled = ImageUtilities.GetScaledImageCroppedToFill(source, 100, 100))
            {
                Assert.Equal(new Size(100, 100), filled.Size);
                // Covering a square from a 2:1 source leaves room for only the middle half of the
                // width, source x 100–299, so even column 1 is lime.
                Assert.Equal(Color.Lime.ToArgb(), filled.GetPixel(1, 50).ToArgb());
            }
        }

        [Fact]
        public void ImageInfoReadsDimensionsFromTheFileHeaders()
        {
            var info = new ImageInfo();
            using (var picture = Striped(37, 23))
            {
                // One bitmap is saved in each format, so a single expected size checks every
                // header reader.
                Assert.Equal(new Size(37, 23), info.GetImageDimension(new FilePath(Save(picture, "a.jpg", ImageFormat.Jpeg))));
                Assert.Equal(new Size(37, 23), info.GetImageDimension(new FilePath(Save(picture, "a.png", ImageFormat.Png))));
                Assert.Equal(new Size(37, 23), info.GetImageDimension(new FilePath(Save(picture, "a.gif", ImageFormat.Gif))));
                Assert.Equal(new Size(37, 23), info.GetImageDimension(new FilePath(Save(picture, "a.bmp", ImageFormat.Bmp))));
            }
        }

        [Fact]
        public void ScaledSizeEstimateUsesTheSourceOnlyWithinItsBounds()
        {
            var info = new ImageInfo();
            // Neither file is written, so the estimate works from the path's extension and the
            // numbers passed in.
            var jpeg = new FilePath(Path.Combine(_root, "big.jpg"));
            var png = new FilePath(Path.Combine(_root, "big.png"));

            // Per-pixel size of the JPEG source times 0.7 over the fitted 1000x500.
            Assert.Equal(175000, info.EstimateScaledImageSize(jpeg, 1000000, new Size(2000, 1000), new Size(1000, 1000)));
            // Other formats: the fitted area over 3.8.
            Assert.Equal(131578, info.EstimateScaledImageSize(png, 1000000, new Size(2000, 1000), new Size(1000, 1000)));
            // A source outside 300..5000 falls back to the target area.
            Assert.Equal(200000, info.EstimateScaledImageSize(jpeg, 1000000, new Size(6000, 1000), new Size(1000, 760)));
        }
    }
}
