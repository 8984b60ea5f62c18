using System;
using System.Windows.Data;
using System.Globalization;
using CalneVio.BackupRestore.Resources;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Value converter for the backup file name state.  
    /// </summary>
    public class BackupFileNameStateConverter : IValueConverter
    {
        /// <summary>
        /// Convert from the backup file name state to an error message string.
        /// </summary>
        /// <param name="o">The value</param>
        /// <param name="type">The type of value.</param>
        /// <param name="parameter">The converter parameter.</param>
        /// <param name="culture">The culture state.</param>
        /// <returns>Returns the error message, or null when the name is valid.</returns>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            // Null input and any state other than the two handled here give null, meaning no
            // message is shown.
            string result = null;
            if (o != null)
            {
                // This is an unboxing cast, so a bound value that is not a BackupFilenameState
                // throws InvalidCastException.
                BackupFilenameState state = (BackupFilenameState)o;
                if (state == BackupFilenameState.NAME_REQUIRED)
                {
                    result = Language.BackupFilenameRequired;
                }
                else if (state == BackupFilenameState.INVALID_CHAR)
                {
                    result = Language.BackupFilenameInvalidChar;
                }
            }

            return result;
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
            // One-way binding only.
            throw new System.NotSupportedException();
        }
    }
}
