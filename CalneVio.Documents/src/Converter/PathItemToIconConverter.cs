namespace CalneVio.Documents.Converter
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;
    using Torrora.Common.Filesystem;
    using CalneVio.Common.Converters;
    using CalneVio.Documents.Utility;

    /// <summary>
    /// Defines a converter to get the icon of a given path.
    /// This converter requires 2 parameters telling whether to provide a small or large icon as well as the UIPathItem on which a Drive level icon is needed.
    /// </summary>
    public class PathItemToIconConverter : IMultiValueConverter
    {
        #region [ IMultiValueConverter ]

        /// <summary>
        /// This method converts input values to get the icon for displaying.
        /// </summary>
        /// <param name="values">Input parameters</param>
        /// <param name="targetType">Return type</param>
        /// <param name="parameter">Parameter passed on to the icon converter</param>
        /// <param name="culture">Culture</param>
        /// <returns>The icon of the path as a BitmapSource</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Validate that we have the right number of inputs in the array.
            if (values.Length != 2)
            {
                // Exactly two values are expected: the UIPathItem, then the icon size name.
                return null;
            }

            var uiPathItem = values[0] as UIPathItem;
            if (uiPathItem != null)
            {
                try
                {
                    // Drive roots get a built-in memory icon; all other paths get their icon from
                    // IconToBitmapConverter.
                    if (uiPathItem.FullPath.IsRoot)
                    {
                        return GetIcon(uiPathItem.PathTypeSortDescription == UIPathType.InternalDrive, values[1] as string);
                    }

                    var iconToBitMapConverter = new IconToBitmapConverter();                
                    return iconToBitMapConverter.Convert(new[] { uiPathItem.FullPath, values[1] }, typeof(BitmapSource), parameter, CultureInfo.CurrentCulture);
                }
                catch (DriveNotReadyException)
                {
                    // A drive that becomes not ready while its icon is read yields no icon, so the
                    // binding does not fail.
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Because the convert() method is not returning an array, this method cannot be called.
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="targetTypes">Target Parameter</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture</param>
        /// <returns>Return Value type description</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region [ Private ]

        /// <summary>
        /// Returns an icon for the given root folder.
        /// </summary>
        /// <param name="isDriveInternal">
        /// Value indicating whether the drive is internal to the mobile computer.
        /// </param>
        /// <param name="iconSize">
        /// Size of the required icon.
        /// </param>
        /// <returns>
        /// An icon presenting the root folder.
        /// </returns>
        private BitmapSource GetIcon(bool isDriveInternal, string iconSize)
        {
            // We are picking up the icon from the Documents file Resources folder
            if (isDriveInternal)
            {
                // Any size name other than "SmallIcon", including null, picks the 32x32 image.
                if (iconSize != "SmallIcon")
                {
                    return GetBitmapSource(new Uri("pack://application:,,,/CalneVio.Documents;component/Resources/InternalMemoryIcon_32x32.png", UriKind.Absolute));
                }

                return GetBitmapSource(new Uri("pack://application:,,,/CalneVio.Documents;component/Resources/InternalMemoryIcon.png", UriKind.Absolute));
            }
            else
            {
                if (iconSize != "SmallIcon")
                {
                    return GetBitmapSource(new Uri("pack://application:,,,/CalneVio.Documents;component/Resources/ExternalMemoryIcon_32x32.png", UriKind.Absolute));
                }

                return GetBitmapSource(new Uri("pack://application:,,,/CalneVio.Documents;component/Resources/ExternalMemoryIcon.png", UriKind.Absolute));
            }
        }

        /// <summary>
        /// Returns a BitmapSource generated from the given URI. This uses BitmapCacheOption.OnLoad which frees the stream associated with the file.
        /// </summary>
        /// <param name="fileUri">
        /// URI of the file.
        /// </param>
        /// <returns>
        /// A BitmapSource representation of the file.
        /// </returns>
        private BitmapSource GetBitmapSource(Uri fileUri)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = fileUri;
            // OnLoad reads the whole image at EndInit so that no stream stays open afterwards.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.CreateOptions = BitmapCreateOptions.DelayCreation;
            bitmap.EndInit();
            // Freezing makes the bitmap read-only, so it can be used from threads other than the
            // one that created it.
            bitmap.Freeze();

            return bitmap;
        }

        #endregion
    }
}
