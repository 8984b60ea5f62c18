/*
 * Produces picture thumbnails as streams, applying a per-file orientation stored earlier through
 * AddThumbnailOrientation. On Windows 7 or later it asks the shell for the thumbnail, saves it as
 * PNG and rotates or flips it with System.Drawing; on earlier systems it decodes the file with WPF
 * at 250 pixels wide, rotated, and encodes it as BMP. An orientation must be added before
 * GetThumbnail runs for that file, or the picture is treated as unrotated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.WindowsAPICodePack.Shell;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Pictures
{
    public class DesktopPictureThumbnailService : IThumbnailService
    {
        private readonly global::Torrora.Common.Utilities.OperatingSystem _operatingSystem;
        /// <summary>
        /// Keyed by file path; the first orientation added for a path is kept and later ones are
        /// ignored.
        /// </summary>
        private readonly IDictionary<IFilePath, int> _pictureOrientations;

        public DesktopPictureThumbnailService(global::Torrora.Common.Utilities.OperatingSystem operatingSystem)
        {
            _operatingSystem = operatingSystem;
            _pictureOrientations = new Dictionary<IFilePath, int>();
        }

        /// <summary>
        /// Returns a stream the caller must dispose, or null if anything fails. The returned
        /// stream is rewound to its start.
        /// </summary>
        public Stream GetThumbnail(IMediaItem mediaItem)
        {
            // Created before the try so the catch can dispose it when any step fails.
            var memoryStream = new MemoryStream();
            ShellFile shellFile = null;
            try
            {
                int orientation;
                // Location.FullPath is cast to IFilePath; a path of another type throws, and the
                // catch turns that into a null result.
                if (!_pictureOrientations.TryGetValue((IFilePath)mediaItem.Location.FullPath, out orientation))
                {
                    // 1 is the default, which gives no rotation or flip in either helper below.
                    orientation = 1;
                }

                // Windows 7 or later goes through the shell thumbnail; older systems decode the
                // file with WPF.
                if (_operatingSystem >= global::Torrora.Common.Utilities.OperatingSystem.Win7)
                {
                    // Null for orientation 1 or any value outside 2 to 8, in which case the PNG is
                    // returned as saved.
                    RotateFlipType? rotateType = GetRotateFlipType(orientation);
                    shellFile = ShellFile.FromFilePath(mediaItem.Location.FullPath.OriginalPath);
                    // The requested format is ThumbnailOnly.
                    shellFile.Thumbnail.FormatOption = ShellThumbnailFormatOption.ThumbnailOnly;
                    shellFile.Thumbnail.LargeBitmap.Save(memoryStream, ImageFormat.Png);
                    // Rewound so Image.FromStream reads from the start, or so the caller does when
                    // the stream is returned unchanged.
                    memoryStream.Position = 0;
                    
                    Stream thumbnailStream;
                    if (rotateType.HasValue)
                    {
                        // A fresh stream receives the transformed image; for example orientation 6
                        // applies Rotate90FlipNone and saves the result as PNG.
                        thumbnailStream = new MemoryStream();            
                        var image = Image.FromStream(memoryStream);
                        image.RotateFlip(rotateType.Value);
                        image.Save(thumbnailStream, ImageFormat.Png);
                        thumbnailStream.Position = 0;
                    }
                    else
                    {
                        thumbnailStream = memoryStream;
                    }

                    return thumbnailStream;
                }
                else
                {
                    // Before Windows 7 the full file is decoded with WPF instead of a shell
                    // thumbnail.
                    var image = new BitmapImage();
                    image.BeginInit();
                    
                    image.UriSource = new Uri(mediaItem.Location.FullPath.NativePath);
                    // Only the width is set, so WPF scales the height to keep the aspect ratio.
                    image.DecodePixelWidth = 250;

                    // OnLoad reads the whole image during EndInit, so the source file is not kept
                    // open afterwards.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    // Only 3, 6 and 8 rotate here; the flip orientations 2, 4, 5 and 7 come out
                    // unrotated on this path, unlike on the Windows 7 path.
                    image.Rotation = GetRotationForBitmap(orientation);
                    image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;

                    image.EndInit();
                    // Freezing makes the bitmap read-only and usable from other threads.
                    image.Freeze();
                    
                    // Encoded as BMP, while the Windows 7 path yields PNG, so callers can receive
                    // either format.
                    var bitmapEncoder = new BmpBitmapEncoder();
                    bitmapEncoder.Frames.Add(BitmapFrame.Create(image));
                    bitmapEncoder.Save(memoryStream);
                    memoryStream.Position = 0;
                    return memoryStream;
                }
            }
            catch (Exception)
            {
                // Any failure, from a missing location to a shell or decode error, disposes the
                // buffer and falls through to return null.
                memoryStream.Dispose();
            }
            finally
            {
                // Runs after both success and failure, so the shell file is released even after a
                // return.
                if (shellFile != null)
                {
                    shellFile.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the orientation only for a path not yet present; a second call for the same path
        /// with another value has no effect.
        /// </summary>
        public void AddThumbnailOrientation(IFilePath filePath, int orientation)
        {
            if (!_pictureOrientations.Keys.Contains(filePath))
            {
                _pictureOrientations.Add(filePath, orientation);
            }
        }

        /// <summary>
        /// Maps only the pure rotations: 3 to 180°, 6 to 90° and 8 to 270°; every other value,
        /// including the flips, gives no rotation.
        /// </summary>
        private static Rotation GetRotationForBitmap(int orientation)
        {
            if (orientation == 3)
            {
                return Rotation.Rotate180;
            }
            if (orientation == 6)
            {
                return Rotation.Rotate90;
            }
            if (orientation == 8)
            {
                return Rotation.Rotate270;
            }
            return Rotation.Rotate0;
        }

        /// <summary>
        /// Maps values 2 to 8 to the System.Drawing rotate-flip equivalent; 1 and anything else
        /// give null, meaning the image is left as it is.
        /// </summary>
        private static RotateFlipType? GetRotateFlipType(int orientation)
        {
            RotateFlipType? returnType = null;
            //2 – Horizontal flip
            if (orientation == 2)
            {
                returnType = RotateFlipType.RotateNoneFlipX;
            }
            //3 – 180° rotation
            else if (orientation == 3)
            {
                returnType = RotateFlipType.Rotate180FlipNone;
            }
            //4 – Vertical flip
            else if (orientation == 4)
            {
                returnType = RotateFlipType.Rotate180FlipX;
            }
            //5 – Vertical flip + 90° rotation
            else if (orientation == 5)
            {
                returnType = RotateFlipType.Rotate90FlipX;
            }
            //6 – 90° rotation
            else if (orientation == 6)
            {
                returnType = RotateFlipType.Rotate90FlipNone;
            }
            //7 – Horizontal flip + 90° rotation
            else if (orientation == 7)
            {
                returnType = RotateFlipType.Rotate270FlipX;
            }
            //8 – 270° rotation
            else if (orientation == 8)
            {
                returnType = RotateFlipType.Rotate270FlipNone;
            }
            return returnType;
        }

        public MemoryStream GetAlbumArt(IMediaItem mediaItem)
        {
            // Not supported for pictures; any call throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
