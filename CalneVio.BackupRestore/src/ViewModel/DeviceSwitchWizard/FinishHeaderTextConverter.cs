using System;
using System.Windows.Data;
using System.Globalization;

namespace CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard
{
    /// <summary>
    /// Converts true to finish header text; started used for restore wizard
    /// </summary>
    public class FinishHeaderTextConverter : IValueConverter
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
            // The restore headline is the default for null or non-bool input; only true switches
            // to the finish text.
            string HeaderText = Resources.Language.RestoreDeviceHeadline;

            if (o != null && o is bool)
            {
                bool showHeaderText = (bool)o;
                if (showHeaderText)
                    HeaderText = Resources.Language.DSWFinishText;
            }

            return HeaderText;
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
