using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CalneVio.BackupRestore.Resources;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Value converter from the backup load state to the visibility of the backup content.  
    /// </summary>
    public class BackupNoLoadConverter : IValueConverter
    {
        /// <summary>
        /// Convert from the backup load state to a visibility value.
        /// </summary>
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>Returns the visibility state.</returns>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (o != null)
            {
                // Null or any other state gives Visible; loading, no data and unselected hide the
                // content.
                BackupLoadState state = (BackupLoadState)o;
                if (state == BackupLoadState.LOADING || state == BackupLoadState.NO_DATA
                    || state == BackupLoadState.UNSELECTED)
                {
                    return Visibility.Hidden;
                }
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>        
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>This method is not supported.</returns>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Value converter for enable/disable control value converter.
    /// </summary>
    public class RestoreUIEnableConverter : IValueConverter
    {
        /// <summary>
        /// Convert from the backup load state to a boolean that enables the restore controls.
        /// </summary>
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>Returns the enable value.</returns>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (o != null)
            {
                BackupLoadState state = (BackupLoadState)o;
                // Controls are disabled only while loading or decrypting. Null and all other
                // states enable them.
                if (state == BackupLoadState.LOADING || state == BackupLoadState.DECRYPTING)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>        
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>This method is not supported.</returns>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Value converter from a backup file to the visibility of its restore content.  
    /// </summary>
    public class RestoreContentConverter : IValueConverter
    {
        /// <summary>
        /// Convert from the backup file to a visibility value.
        /// </summary>
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>Returns the visibility state.</returns>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (o == null)
            {
                return Visibility.Hidden;
            }

            // A direct cast: a non-null value that is not a BackupFileInfo throws rather than
            // reaching the null check below.
            var file = (BackupFileInfo)o;

            if (file == null)
            {
                return Visibility.Hidden;
            }

            // Content stays hidden until SetCategories has finished.
            if (!file.ContentLoaded)
            {
                return Visibility.Hidden;
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>        
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>This method is not supported.</returns>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Value converter from the backup load state to the visibility of the decrypt controls.  
    /// </summary>
    public class DecryptVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Convert from the backup load state to a visibility value.
        /// </summary>
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>Returns the visibility state.</returns>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (o != null)
            {
                BackupLoadState state = (BackupLoadState)o;
                // Decrypt controls hide only while decrypting. A failed decrypt shows them again
                // for another try.
                if (state == BackupLoadState.DECRYPTING)
                {
                    return Visibility.Hidden;
                }
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>        
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>This method is not supported.</returns>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Value converter from the backup load state to a loading message.  
    /// </summary>
    public class ContentLoadConverter : IValueConverter
    {
        /// <summary>
        /// Convert from the backup load state to a message string.
        /// </summary>
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>Returns the message, or null.</returns>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (o != null)
            {
                BackupLoadState state = (BackupLoadState)o;
                // Null or any state other than the two legacy states gives null. This matches
                // ContentLoadVisibilityConverter, which collapses the message in those cases.
                if (state == BackupLoadState.LEGACY_LOADING)
                {
                    return Language.RestoreInfoLoading;
                }
                else if (state == BackupLoadState.LEGACY_LOAD_FAILED)
                {
                    return Language.RestoreInfoFailed;
                }
            }

            return null;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>        
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>This method is not supported.</returns>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Value converter from the backup load state to the visibility of the loading message.  
    /// </summary>
    public class ContentLoadVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Convert from the backup load state to a visibility value.
        /// </summary>
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>Returns the visibility state.</returns>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (o != null)
            {
                BackupLoadState state = (BackupLoadState)o;
                if (state == BackupLoadState.LEGACY_LOADING ||
                    state == BackupLoadState.LEGACY_LOAD_FAILED)
                {
                    return Visibility.Visible;
                }
            }

            // Collapsed rather than Hidden, so the message takes no layout space when not shown.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>        
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>This method is not supported.</returns>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Value converter from the backup load state to a decryption message.  
    /// </summary>
    public class DecryptInfoConverter : IValueConverter
    {
        /// <summary>
        /// Convert from the backup load state to a message string.
        /// </summary>
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>Returns the message.</returns>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (o != null)
            {
                BackupLoadState state = (BackupLoadState)o;
                if (state == BackupLoadState.DECRYPTING)
                {
                    return Language.RestoreInfoDecrypting;
                }
                else if (state == BackupLoadState.DECRYPT_FAILED)
                {
                    return Language.RestoreInfoDecryptFailed;
                }
            }

            // Null and every other state fall back to the password prompt text.
            return Language.RestoreEncryptionPasswordRestoreContent;
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>        
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>This method is not supported.</returns>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
