/*
 * Tells a binding whether a file extension string belongs to a given document family. It looks up
 * the lower-cased extension in that family's supported-extension list. Bad input throws instead of
 * yielding false. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Torrora.Application.Utilities.Constants;

namespace CalneVio.Media.Converters
{
    public class DocTypeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a non-empty string, and the parameter must be a DocTypeFamily
            // value itself. A parameter given as plain text in XAML fails this check.
            if (!(value is string) || string.IsNullOrEmpty((string)value) || !(parameter is DocTypeFamily))
            {
                throw new ArgumentException("This converter requires a string value and a DocTypeFamily parameter.");
            }

            var docExtension = ((string)value);
            var docFamily = (DocTypeFamily)parameter;

            switch (docFamily)
            {
                case DocTypeFamily.Doc:
                    // The extension is lower-cased invariantly before lookup, so ".DOCX" and
                    // ".docx" are looked up identically.
                    return ConstantFileExtensions.SupportedDocExtensions.Contains(docExtension.ToLowerInvariant());
                case DocTypeFamily.Xls:
                    return ConstantFileExtensions.SupportedXlsExtensions.Contains(docExtension.ToLowerInvariant());
                case DocTypeFamily.Ppt:
                    return ConstantFileExtensions.SupportedPptExtensions.Contains(docExtension.ToLowerInvariant());
                case DocTypeFamily.Txt:
                    return ConstantFileExtensions.SupportedTxtExtensions.Contains(docExtension.ToLowerInvariant());
                case DocTypeFamily.Pdf:
                    return ConstantFileExtensions.SupportedPdfExtensions.Contains(docExtension.ToLowerInvariant());
                // A family value with no case here throws, including any enum member added later,
                // rather than reporting false.
                default:
                    throw new ArgumentException("Unimplemented doc type detected in converter");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
