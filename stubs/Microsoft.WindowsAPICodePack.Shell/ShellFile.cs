// Stand-in for Microsoft.WindowsAPICodePack.Shell (not served on NuGet): the shell file thumbnail names that the
// media thumbnail services (Torrora.Media Desktop*ThumbnailService) call. The Windows shell makes thumbnails of any file type;
// this stand-in makes them for the image files GDI+ can read (scaled to the large thumbnail size) and has none for
// other files.
using System;
using System.Drawing;
using System.IO;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public enum ShellThumbnailFormatOption
    {
        Default,
        ThumbnailOnly,
        IconOnly
    }

    public class ShellException : System.Runtime.InteropServices.ExternalException
    {
        private const int E_FAIL = unchecked((int)0x80004005);

        public ShellException(string message) : base(message, E_FAIL)
        {
        }
    }

    public class ShellFile : ShellObject
    {
        private ShellFile(string path)
        {
            ParsingName = path;
            Thumbnail = new ShellThumbnail(path);
        }

        public static ShellFile FromFilePath(string path)
        {
            if (!File.Exists(path))
            {
                throw new ShellException("The file does not exist: " + path);
            }
            return new ShellFile(path);
        }

        public ShellThumbnail Thumbnail { get; private set; }
    }

    public class ShellThumbnail
    {
        private const int LargeSize = 256;
        private readonly string _path;

        internal ShellThumbnail(string path)
        {
            _path = path;
        }

        public ShellThumbnailFormatOption FormatOption { get; set; }

        /// <summary>
        /// The image scaled to fit 256 x 256. A file that is no image has no thumbnail: asking for
        /// ThumbnailOnly throws InvalidOperationException, otherwise ShellException.
        /// </summary>
        public Bitmap LargeBitmap
        {
            get
            {
                Image image;
                try
                {
                    image = Image.FromFile(_path);
                }
                catch (Exception e) when (e is OutOfMemoryException || e is ArgumentException || e is IOException)
                {
                    if (FormatOption == ShellThumbnailFormatOption.ThumbnailOnly)
                    {
                        throw new InvalidOperationException("The file has no thumbnail: " + _path);
                    }
                    throw new ShellException("The file has no thumbnail: " + _path);
                }
                using (image)
                {
                    double scale = Math.Min(1.0, Math.Min((double)LargeSize / image.Width, (double)LargeSize / image.Height));
                    return new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
                }
            }
        }
    }
}
