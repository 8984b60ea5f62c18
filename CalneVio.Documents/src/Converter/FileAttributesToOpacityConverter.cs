/*
 * Multi-binding converter that returns the opacity given as the converter parameter when a file's
 * attributes include every flag of a comparison value, and full opacity (1.0) otherwise.
 */
using System;
using System.Globalization;
using Torrora.Common.Utilities;
using System.Windows.Data;
using System.IO;

namespace CalneVio.Documents.Converter
{
    /// <summary>
    /// Returns an opacity value based on whether the file attributes contain the comparison attributes.
    /// </summary>
    public class FileAttributesToOpacityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Validate.AssertIsTrue<InvalidOperationException>(values.Length == 2);

            Validate.ParamNotNull(values[0], "FileAttributes");
            Validate.ParamNotNull(values[1], "FileAttributes enum comparison value");

            const double defaultOpacity = 1.0;
            double returnValue = defaultOpacity;

            // Any first value that is not a FileAttributes yields 1.0 instead of failing.
            if (!(values[0] is FileAttributes))
            {
                return returnValue;
            }

            FileAttributes attributes;
            FileAttributes compareAttributes;
            double opacity;
            CultureInfo enUSCulture;
            try
            {
                attributes = (FileAttributes)values[0];
                compareAttributes = (FileAttributes)values[1];
                enUSCulture = CultureInfo.GetCultureInfo("en-US");
                // The parameter is parsed with en-US number rules, so "0.5" reads the same in
                // every UI culture. A failed cast or parse falls back to 1.0.
                opacity = double.Parse((string) parameter, enUSCulture.NumberFormat);
            }
            catch (Exception)
            {
                return returnValue;
            }

            // All compared flags must be set: Hidden|ReadOnly matches Hidden but does not match
            // Hidden|System. A comparison value of zero always matches.
            bool haveAttribute = (attributes & compareAttributes) == compareAttributes;
            return haveAttribute ? opacity : returnValue;
        }

        // Because the convert() method is not returning an array, this method cannot be called.
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
