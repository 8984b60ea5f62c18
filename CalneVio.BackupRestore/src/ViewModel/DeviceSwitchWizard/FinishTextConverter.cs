using System;
using System.Windows.Data;
using System.Windows.Threading;
using System.Globalization;
 
namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// Converts true to finish wizard informational text
    /// </summary>
    public class FinishTextConverter : IValueConverter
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
            // Null for false, null or non-bool input, so the text is empty unless the value is
            // true.
            string finishText = null;

            if (o != null && o is bool)
            {
                bool showSplash = (bool)o;
                if (showSplash)
                    finishText = Resources.Language.DisconnectDeviceForDSWText;
            }

            return finishText;
        }

        /// <summary>
        /// This method converts back.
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
