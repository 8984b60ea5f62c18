/*
 * Binding converter that passes a TextBlock's Text through as tooltip content, with null for any
 * other input. ToolTipVisibilityConverter separately decides whether that tip is shown.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace CalneVio.AppManagement.ViewModel
{
    public class ToolTipTextConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            string tip = null;

            if (o != null && o is TextBlock)
            {
                TextBlock textBlock = o as TextBlock;
                tip = textBlock.Text;
            }

            return tip;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
