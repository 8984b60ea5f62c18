/*
 * Maps a MediaItemStatus value to the localized label shown for an item, upper-cased when the
 * binding parameter asks for it. Convert picks the label in one switch and then optionally
 * upper-cases it. Only this direction is supported.
 */
using System.Globalization;
using System;
using System.Windows.Data;
using Torrora.Media;
using CalneVio.Common.Resources;

namespace CalneVio.Media.Converters
{
    /// <summary>
    /// Converts a media item status to the localized string shown to the user, optionally in upper case.
    /// This class handles conversion is one direction only.
    /// </summary>
    public class MediaItemStatusToLocalizedString : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so a null or non-MediaItemStatus binding value throws
            // here instead of producing a label.
            var mediaItemStatus = (MediaItemStatus)value;
            string localizeString;
            bool onlyUpper = false;

            if (parameter != null)
            {
                // A non-null parameter must be a boxed ReturnUppercaseString, or this cast throws.
                // A null parameter keeps the label in its resource casing.
                onlyUpper = (ReturnUppercaseString)parameter == ReturnUppercaseString.True;
            }

            switch (mediaItemStatus)
            {
                case MediaItemStatus.Unsupported:
                    localizeString = Language.___Unsupported;
                    break;
                case MediaItemStatus.DrmProtected:
                    localizeString = Language.___DRMLabel;
                    break;
                case MediaItemStatus.NotCopiedOutOfSpace:
                    localizeString = Language.DriveOutOfSpace;
                    break;
                // Three different file problems share one label, so the text alone does not tell
                // them apart.
                case MediaItemStatus.FileMissing:
                case MediaItemStatus.FileNotRecognized:
                case MediaItemStatus.FileNameInvalid:
                    localizeString = Language.UnsupportedTypeLabel;
                    break;
                case MediaItemStatus.LocalFileMissing:
                    localizeString = Language.NotFoundLabel;
                    break;
                case MediaItemStatus.IsCloudFile:
                    localizeString = Language.___InCloudLabel;
                    break;
                case MediaItemStatus.UNCEnabled:
                    localizeString = Language.UNCPathLabel;
                    break;
                case MediaItemStatus.FileSizeTooBig:
                    localizeString = Language.MaximumFileSizeExceeded;
                    break;
                // Any status not matched above is shown with the supported label.
                default:
                    localizeString = Language.___SupportedLabel;
                    break;
            }

            if (onlyUpper)
            {
                // Upper-casing uses invariant rules and ignores the culture argument passed to
                // Convert.
                localizeString = localizeString.ToUpperInvariant();
            }

            return localizeString;

        }

        //To satisfy the IValueConverter properties we are implementing, we don't need to implement this.
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
