using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// Converts false to visible; used for hiding and showing progress bars
    /// </summary>
    public class ShowProgressVisiblityConverter : IValueConverter
    {
        #region IValueConverter Members
        
        /// <summary>
        /// Converts value type
        /// </summary>
        /// <param name="o">object of value to be converted</param>
        /// <param name="type">type</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">culture info</param>
        /// <returns>object</returns>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            Visibility output = Visibility.Collapsed;

            // Only a boxed bool is read; null or any other type stays Collapsed. Example: false
            // gives Visible, true gives Collapsed.
            if (o != null && o is bool)
            {
                bool showSplash = (bool)o;
                if(!showSplash)
                    output = Visibility.Visible;
            }

            return output;
        }

        /// <summary>
        /// This is never used since we have a one way visibility binding
        /// </summary>
        /// <param name="o">object to be converted</param>
        /// <param name="type">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns> A converted value.</returns>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            // The binding is one-way, so converting back is not supported.
            throw new NotSupportedException();
        }

        #endregion

    }
}
