/*
 * Reads the camera make and model from an image file's property items by opening the file,
 * decoding it as a Bitmap and scanning its property IDs. Each matching ID is turned into text by
 * GetItemString, and the two strings go into a FenretoExifData. When the file cannot be decoded,
 * the ArgumentException is wrapped, logged and swallowed, so the caller still gets a result whose
 * make and model are null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Format.Exif
{
    public class Exif
    {
        public static FenretoExifData GetExifData(IFilePath filePath)
        {
            string imageMake = null;
            string imageModel = null;

            try
            {
                using (var stream = filePath.OpenRead())
                using (Image image = new Bitmap(stream))
                {
                    // Property IDs other than these two are ignored; if a tag is absent, its value
                    // stays null rather than empty.
                    foreach (int propertyItemId in image.PropertyIdList)
                    {
                        if (propertyItemId == 0x010F) //Camera Make
                        {
                            imageMake = GetItemString(image, propertyItemId);
                        }

                        if (propertyItemId == 0x0110) //Camera Model
                        {
                            imageModel = GetItemString(image, propertyItemId);
                        }
                    }
                }
            }
            catch (ArgumentException ae)
            {
                // sometimes we cannot actually open the exif data
                var exifException = new FenretoExifDataException(
                    string.Format("Cannot get exif data for corrupt file: {0}. Problem with user file.", filePath.OriginalPath),
                                                      ae);
                LogManager.FENRETOLogger.WriteExceptionToLog(exifException, LogConstants.LOG_ID_GENERAL_ERROR);
            }

            return new FenretoExifData(imageMake, imageModel);
        }

        /// <summary>
        /// Converts a property's bytes to a string one byte per char, dropping byte 10 and the
        /// final byte; for bytes 'A','B',10,'C',0 with Len 5 the loop reads indices 0 to 3 and
        /// returns "ABC".
        /// </summary>
        static private string GetItemString(Image image, int id)
        {
            var captionString = new StringBuilder();

            try
            {
                var captionItem = image.GetPropertyItem(id);

                // each exif field is a string and ends with a null-terminator
                // if more than one string exists, each is separated by a newline
                for (var i = 0; i < captionItem.Len - 1; i++)
                {
                    // 10 is the newline char
                    if (captionItem.Value[i] != 10)
                        captionString.Append((char)captionItem.Value[i]);
                }
            }
            catch (ArgumentException exception)
            {
                // A failed property lookup is only logged, so the text built so far, possibly
                // empty, is returned.
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_IGNORED_EXCEPTION);
            }
            catch (Exception ex)
            {
                // Any other failure is logged and then rethrown to the caller.
                LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_UNHANDLED_EXCEPTION);
                throw;
            }
            return captionString.ToString();
        }
    }
}
