/*
 * Binding converter that formats a byte count given as a uint into display text, using
 * SizeHelper.GetSize with the localized MemoryCapacityFormat. Null or any other type yields null.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;
using CalneVio.AppManagement.ViewModel.Helpers;
using CalneVio.AppManagement.Resources;

namespace CalneVio.AppManagement.ViewModel
{
    public class SizeConverter : IValueConverter
    {
        private const double c_IndentSize = 19.0;

        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            // Only a boxed uint matches, so int or long sizes give null.
            if (o != null && o is uint)
            {
                uint sizeInByte = (uint)o;
                return SizeHelper.GetSize(sizeInByte, Language.MemoryCapacityFormat);
            }
            return null;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
