using System;
using System.Globalization;
using Torrora.Common.Utilities;
using System.Windows.Markup;
using System.Windows.Data;
using System.IO;
using CalneVio.Documents.Utility;

namespace CalneVio.Documents.Converter
{
    /// <summary>
    /// Returns the opacity of a <see cref="UIPathItem"/> based on whether it is cut and on its file attributes.
    /// </summary>
    public class UIPathItemToOpacityConverter : MarkupExtension, IMultiValueConverter
    {
        private FileAttributesToOpacityConverter _fileAttributesToOpacityConverter;
        /// <summary>
        /// Every XAML use of this markup extension shares this single instance.
        /// </summary>
        private static UIPathItemToOpacityConverter __instance = new UIPathItemToOpacityConverter();

        public UIPathItemToOpacityConverter()
        {
            _fileAttributesToOpacityConverter = new FileAttributesToOpacityConverter();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return __instance;
        }

        /// <summary>
        /// This method converts input values based on the parameter's opacity value.
        /// </summary>
        /// <param name="values">Input values</param>
        /// <param name="targetType">Target Parameter</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture</param>
        /// <returns>The Opacity of the Fading effect on the element</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Three bound values are required: the cut flag, the item's attributes, and the
            // attributes to compare against.
            Validate.AssertIsTrue<InvalidOperationException>(values.Length == 3);

            Validate.ParamNotNull(values[0], "IsCut");
            Validate.ParamNotNull(values[1], "FileAttributes");
            Validate.ParamNotNull(values[2], "FileAttributes enum comparison value");

            const double defaultOpacity = 1.0;
            double returnValue = defaultOpacity;

            // If the parameter cannot be parsed or the cut flag is not a bool, the item is treated
            // as not cut.
            bool isParentCut = false;
            try
            {
                var enUSCulture = CultureInfo.GetCultureInfo("en-US");
                // The same parameter gives the opacity used for a cut item and, further down, the
                // opacity used for an attribute match.
                returnValue = double.Parse((string)parameter, enUSCulture.NumberFormat);
                isParentCut = (bool)values[0];
            }
            catch
            {
            }

            if (isParentCut)
            {
                return returnValue;
            }
            else
            {
                // Items that are not cut fall back to the attribute check with the same parameter.
                return _fileAttributesToOpacityConverter.Convert(new object[] {values[1], values[2]}, targetType, parameter, culture);
            }
        }

        // Because the convert() method is not returning an array, this method cannot be called.
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
