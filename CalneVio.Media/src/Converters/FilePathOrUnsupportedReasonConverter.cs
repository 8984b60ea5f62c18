/*
 * Multi-binding converter for a file's display text. It shows a not-supported label with an AC3
 * note when the third value is the reason "HasAC3Audio". Otherwise it passes the first two values
 * to FilePathToRelativePathConverter. It converts one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CalneVio.Common.Converters;
using CalneVio.Common.Resources;

namespace CalneVio.Media.Converters
{
    public class FilePathOrUnsupportedReasonConverter:IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value count other than three yields null rather than an exception.
            if (value.Length != 3)
                return null;

            // A third value that is not a string is treated as no reason.
            var reason = value[2] as string;
            // Only an exact, case-sensitive match shows the label. Any other reason falls through
            // to the path text.
            if (reason == "HasAC3Audio")
                return string.Format("{0} ({1})", Language.___NotSupported, Language.___AC3Label2);

            var input = new[] {value[0], value[1]}; //We pass the filtered input
            var converter = new FilePathToRelativePathConverter();
            // A new relative-path converter is created for every conversion.
            return converter.Convert(input, targetType, parameter, culture);
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported and always throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
