/*
 * Binding converter that shows an element only when its bound string has text. Null or empty
 * collapses the element, so it takes no layout space, and any other string, even whitespace only,
 * makes it visible. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CalneVio.AutoUpdate.Converters
{
    public class StringToVisibilityConverter : IValueConverter
    {
        #region Constructors

        #endregion Constructors

        #region Events

        #endregion Events

        #region Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string throws InvalidCastException here.
            var valueString = (string)value;
            var visible = !string.IsNullOrEmpty(valueString);

            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Methods

        #region Properties

        #endregion Properties

        #region Fields

        #endregion Fields

        #region Interfaces

        #endregion Interfaces

        #region Classes

        #endregion Classes
    }
}
