/*
 * Looks up a bound value in a string-keyed dictionary filled from XAML and returns the stored
 * object. It returns null when the value is null, cannot be turned into a key, or has no entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Markup;
using Torrora.Common.Utilities;

namespace CalneVio.Common.Converters
{
  [ContentProperty("Content")]
  public class KeyValuePairConverter : IValueConverter
  {
    readonly Dictionary<string, object> _content = new Dictionary<string, object>();

    public IDictionary Content
    {
      get { return _content; }
      // Ignores assignment, so XAML content is added into the existing dictionary instead of
      // replacing it.
      set{ }
    }

    public Type KeyType { get; set; }

    public Type ValueType { get; set; }

    public object Convert(object value,Type targetType,object parameter,System.Globalization.CultureInfo culture)
    {
      Validate.AssertNotNull(KeyType);
      Validate.AssertNotNull(ValueType);

      var converter = TypeDescriptor.GetConverter(KeyType);
      object result = null;

	  string key = null;

      // The key is normalized through KeyType's TypeConverter and then ToString: with KeyType int
      // and the value "07", Int32Converter yields 7 and the lookup key is "7".
      if(value != null && converter != null && converter.CanConvertFrom(value.GetType()))
      {
        key = converter.ConvertFrom(value).ToString();
      }
      else if(value != null && value.GetType() == KeyType)
      {
        // Fallback for a value exactly of KeyType whose converter cannot convert from that type.
        key = value.ToString();
      }

      if (key != null)
      {
        _content.TryGetValue(key, out result);
      }
      
      return result;
    }

    public object ConvertBack(object value,Type targetType,object parameter,System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
