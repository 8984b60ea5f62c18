using System;
using System.Globalization;
using System.Windows.Data;
using CalneVio.Shell.Resources;

namespace CalneVio.Shell.Dialogs
{
    /// <summary>
    /// Value converter class for the translating from the state of DesktopUpdateWarningViewModel.DownloadComplete to
    /// the appropriate dialog text for the state. Only the Convert method is supported.
    /// </summary>
    public class DesktopUpdateWarningTextConverter : IValueConverter
    {
        /// <summary>
        /// Converts the state of DesktopUpdateWarningViewModel.DownloadComplete to a string for display in the
        /// DesktopUpdateWarning dialog for the update.
        /// </summary>
        /// <param name="o">
        ///  The object from the binding that we will convert.
        /// </param>
        /// <param name="type">
        /// The target type of the conversion. Ignored.
        /// </param>
        /// <param name="parameter">
        /// The converter-defined parameter. Ignored.
        /// </param>
        /// <param name="culture">
        ///  The culture info at the time of the call. Ignored.
        /// </param>
        /// <returns>
        /// The string to display in the dialog for the passed object.
        /// </returns>
        public object Convert( object o, Type type, object parameter, CultureInfo culture )
        {
            // A little defensive programming to handle null argument.
            if ( o != null )
            {
                // A non-null value that is not a bool throws InvalidCastException here; only null
                // falls through to the default text.
                bool downloaded = ( bool ) o;
                if ( downloaded )
                {
                    // Only a true value selects the downloaded text; null and false both reach the
                    // text below.
                    return Language.DesktopUpdateWarningDownloaded;
                }
            }

            // Shown for null as well as false, so a binding that has not yet produced a value
            // reads as "not downloaded".
            return Language.DesktopUpdateWarningNoDownloaded;
        }

        /// <summary>
        /// Returns the result of converting a string for the update state. Not implemented and will throw a
        /// NotSupportedException.
        /// </summary>
        /// <param name="o">
        /// The object to convert back.
        /// </param>
        /// <param name="type">
        /// The data type to which the object should be converted.
        /// </param>
        /// <param name="parameter">
        /// A <see cref="T:System.Object"/> that specifies the converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The <see cref="T:System.Globalization.CultureInfo"/> that is applied to the conversion if needed.
        /// </param>
        /// <returns>
        /// Not implemented always throws a NotSupportedException.
        /// </returns>
        public object ConvertBack( object o, Type type, object parameter, CultureInfo culture )
        {
            // The converter is one-way; a TwoWay binding that tries to write back will throw.
            throw new NotSupportedException();
        }
    }
}
