/*
 * Chains the converters listed in XAML, feeding each one's result into the next, and ConvertBack
 * runs the chain backwards. With an empty list the value comes back unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

using Torrora.Common.Utilities;

namespace CalneVio.Common.Converters
{
   [ContentProperty("Converters")]
   public class MultiValueConverter : IValueConverter
   {
      public MultiValueConverter()
      {
         Converters = new List<IValueConverter>();
      }

      [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
      public List<IValueConverter> Converters
      {
         get;
         private set;
      }

      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         object lastValue = value;
         foreach (var converter in Converters)
         {
            // Each step gets the runtime type of the current value, or null, as its target type,
            // never the binding's targetType.
            var lastType = lastValue != null ? lastValue.GetType() : null;
            try
            {
               lastValue = converter.Convert(lastValue, lastType, parameter, culture);
            }
            catch
            {
               // An exception in any step makes the whole chain yield null rather than a partial
               // result.
               return null;
            }
         }
         return lastValue;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         object lastValue = value;
         // ToArray copies the list first, so Enumerable.Reverse is used and Converters itself is
         // never reordered, as List.Reverse would do in place.
         foreach (var converter in Converters.ToArray().Reverse())
         {
            var lastType = lastValue != null ? lastValue.GetType() : null;
            try
            {
               lastValue = converter.ConvertBack(lastValue, lastType, parameter, culture);
            }
            catch
            {
               // As in Convert, one failing step turns the whole backward chain into null.
               return null;
            }
         }
         return lastValue;
      }
   }
}
