/*
 * Resolves a value from an ancestor of an element by walking a dotted property path with
 * reflection, and optionally passes the result through a converter. Convert takes exactly four
 * values: source element, ancestor type, path and an optional IValueConverter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Torrora.Common.Utilities;
using CalneVio.Common.Extensions;

namespace CalneVio.Common.Converters
{
    public class ContextMenuFindAncestorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any count other than four fails validation before any value is cast.
            Validate.ParamWithinRange(values.Length, 4, 4, "Must pass 4 values");

            var source          = values[0] as FrameworkElement;
            var ancestorType    = (Type) values[1];
            var bindingPath     = (String) values[2];
            var valueConverter  = values[3] as IValueConverter;

            Validate.ParamNotNull(ancestorType, "ancestorType");
            Validate.ParamNotNull(bindingPath, "bindingPath");

            // The ancestor is cast with as, so an ancestor that is not a FrameworkElement becomes
            // null.
            var ancestor = source.GetAncestor(ancestorType) as FrameworkElement;
            
            var paths = bindingPath.Split('.');
            object bindingSource = ancestor;

            // Each segment reads one property from the previous result, e.g. "DataContext.Name"
            // reads DataContext, then Name on it; empty segments such as in "A..B" are skipped.
            foreach (string path in paths)
            {
                if (!String.IsNullOrEmpty(path))
                {
                    bindingSource = GetPropertyValue(bindingSource, path);
                }
            }

            if (valueConverter == null)
            {
                return bindingSource;
            }
            return valueConverter.Convert(bindingSource, targetType, parameter, culture);
        }

        private object GetPropertyValue(object sourceObject, string propertyName)
        {
            // Once a step yields null, every later segment returns null too, so the whole path
            // resolves to null.
            if (sourceObject == null)
            {
                return null;
            }

            // A name with no matching public property gives null instead of throwing.
            var property = sourceObject.GetType().GetProperty(propertyName);
            if (property != null)
            {
                return property.GetValue(sourceObject, null);
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
