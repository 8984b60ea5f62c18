/*
 * Builds a category label from two bound values. Index 0 is the name string. Index 1 is a ulong
 * byte count that SizeConverter.ToFileSizeEx turns into size text. Both are placed into the
 * localized CategoryInfo format, and a null value is passed on as null, which string.Format
 * renders as empty text. The conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CalneVio.Common.ViewModel.Helpers;

namespace CalneVio.BackupRestore.ViewModel
{
    public class CategoryInfoConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// values: [0] = String of category name, [1] = UInt64 of size
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string name = null;
            if (values[0] != null)
            {
                name = (string)values[0];
            }

            string size = null;
            if (values[1] != null)
            {
                // The boxed value must be exactly a ulong for this unboxing cast to succeed.
                // Another numeric type, such as int or long, throws InvalidCastException.
                ulong fsize = (ulong)values[1];
                size = SizeConverter.ToFileSizeEx(fsize);
            }
            
            return string.Format(BackupRestore.Resources.Language.CategoryInfo, name, size);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
