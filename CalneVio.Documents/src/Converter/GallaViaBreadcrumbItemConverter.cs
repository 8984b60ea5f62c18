/*
 * Turns breadcrumb navigation items into what a WPF breadcrumb shows for them: an icon, a text
 * label, or no tooltip. Convert picks the item kind and a default aspect when no BreadcrumbInfo
 * parameter is given, then hands off to one of two converters. For folder paths, the injected
 * predicate says whether the drive is internal, which chooses between the internal and external
 * drive label and icon for root folders. Non-root folders show their name and a generic folder
 * icon. Drive-not-ready failures are logged and fall back to an empty label or the folder icon.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Converters;
using CalneVio.Common.Models;
using CalneVio.Common.Resources;
using CalneVio.Documents.Model;

namespace CalneVio.Documents.Converter
{
    public class GallaViaBreadcrumbItemConverter : IValueConverter
    {
        /// <summary>
        /// Called once for each path conversion, for every aspect including tooltips, and with the
        /// path even when that path is null.
        /// </summary>
        private readonly Func<IFolderPath, bool> _isDriveInternal;

        public GallaViaBreadcrumbItemConverter(Func<IFolderPath, bool> isDriveInternal) 
        {
            _isDriveInternal = isDriveInternal;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A parameter of any other type fails this assertion before any conversion starts, so
            // XAML must pass either a BreadcrumbInfo value or nothing.
            Validate.AssertIsTrue<InvalidCastException>(parameter == null || parameter is BreadcrumbInfo);

            if ((value) is MyGallaViaNavigationItem)
            {
                // The special item defaults to its icon, while path items below default to their
                // text.
                return ConvertMyGallaViaNavigationItem(value as MyGallaViaNavigationItem,
                    parameter == null ? BreadcrumbInfo.Icon : (BreadcrumbInfo)parameter);
            }

            // Any value that is not a MyGallaViaNavigationItem is treated as a
            // PathNavigationItem. A value of another type becomes null and throws when FolderPath
            // is read.
            return ConvertPathNavigationItem(value as PathNavigationItem,
                parameter == null ? BreadcrumbInfo.Text : (BreadcrumbInfo)parameter);
        }


        private object ConvertPathNavigationItem(PathNavigationItem pathNavigationItem, BreadcrumbInfo breadcrumbInfo)
        {
            IFolderPath folderPath = pathNavigationItem.FolderPath;
            // Computed before the switch, so the predicate runs even in the tooltip case, which
            // ignores the result.
            bool isDriveInternal = _isDriveInternal(folderPath);
            switch (breadcrumbInfo)
            {
                case BreadcrumbInfo.Icon:
                    return GetIcon(folderPath, isDriveInternal);
                case BreadcrumbInfo.Text:
                    return GetText(folderPath, isDriveInternal);
                case BreadcrumbInfo.ToolTipText:
                    return null;
                default:
                    // Reached only for a BreadcrumbInfo value outside the three handled members,
                    // for example one made by a numeric cast.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private object ConvertMyGallaViaNavigationItem(MyGallaViaNavigationItem myGallaViaNavigationItem, BreadcrumbInfo breadcrumbInfo)
        {
            switch (breadcrumbInfo)
            {
                case BreadcrumbInfo.Icon:
                    // Unlike the path icon, which is a BitmapSource, this case returns a whole
                    // Image control whose tooltip is the item's content. Stretch.None keeps the
                    // picture at its own size.
                    Image image = new Image();
                    BitmapImage bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = new Uri(@"pack://application:,,,/CalneVio.Documents;component/Resources/GallaViaTM_small.png", UriKind.Absolute);
                    bmp.EndInit();
                    image.Source = bmp;
                    image.ToolTip = myGallaViaNavigationItem.Content;
                    image.Stretch = System.Windows.Media.Stretch.None;
                    return image;
                case BreadcrumbInfo.Text:
                    return myGallaViaNavigationItem.Content;

                case BreadcrumbInfo.ToolTipText:
                    return null;

                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion works one way only: a two-way binding through this converter throws when
            // the target value is written back.
            throw new System.NotImplementedException();
        }

        #endregion

        private string GetText(IFolderPath folderPath, bool isDriveInternal)
        {
            // A null path gives an empty label.
            if (folderPath != null)
            {
                try
                {
                    // Root folders are labelled by drive kind instead of by folder name. For
                    // example, the root of a drive the predicate reports as internal reads
                    // Language.InternalDrive.
                    if (folderPath.IsRoot)
                    {
                        if (isDriveInternal)
                        {
                            return Language.InternalDrive;
                        }

                        return Language.ExternalDrive;
                    }

                    return folderPath.FolderName;
                }
                catch (DriveNotReadyException ex)
                {
                    // The exception from reading IsRoot or FolderName is logged, and the method
                    // falls through to the empty label.
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_DEVICE_CONNECT_ERROR);
                }
            }

            return string.Empty;
        }

        private BitmapSource GetIcon(IFolderPath folderPath, bool isDriveInternal)
        {
            if (folderPath != null)
            {
                try
                {
                    // Only root folders get a drive icon. Non-root folders, null paths and
                    // drive-not-ready failures all fall through to the generic folder icon below.
                    if (folderPath.IsRoot)
                    {
                        if (isDriveInternal)
                        {
                            return GetBitmapSource(new Uri(@"pack://application:,,,/CalneVio.Documents;component/Resources/InternalMemoryIcon.png", UriKind.Absolute));
                        }

                        return GetBitmapSource(new Uri(@"pack://application:,,,/CalneVio.Documents;component/Resources/ExternalMemoryIcon.png", UriKind.Absolute));
                    }
                }
                catch (DriveNotReadyException ex)
                {
                    LogManager.FENRETOLogger.WriteExceptionToLog(ex, LogConstants.LOG_ID_DEVICE_CONNECT_ERROR);
                }
            }
            return GetBitmapSource(new Uri(@"pack://application:,,,/CalneVio.Documents;component/Resources/SmallFolder.png", UriKind.Absolute));
        }

        private BitmapSource GetBitmapSource(Uri fileUri)
        {
            var dec = new BitmapImage();
            dec.BeginInit();
            dec.UriSource = fileUri;
            // OnLoad reads the whole image when it loads, and Freeze makes the bitmap read-only so
            // it can be shared across threads and bindings.
            dec.CacheOption = BitmapCacheOption.OnLoad;
            dec.CreateOptions = BitmapCreateOptions.DelayCreation;
            dec.EndInit();
            dec.Freeze();
            return dec;
        }
    }
}
