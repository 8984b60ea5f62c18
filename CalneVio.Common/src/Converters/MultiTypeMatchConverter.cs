/*
 * Tests how the runtime type of a bound object relates to a given Type, with the comparison chosen
 * by a TypeMatchCriteria converter parameter.
 */
using System;
using System.Reflection;
using System.Windows.Data;

namespace CalneVio.Common.Converters
{
    public class MultiTypeMatchConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is the object to test and values[1] the Type to compare with.
            if (values.Length != 2)
            {
                throw new TargetParameterCountException("Expected 2 values to be passed");
            }

            // A missing object or Type counts as no match rather than an error.
            if (values[0] == null || values[1] == null)
            {
                return false;
            }

            var result = false;
            // A null or non-TypeMatchCriteria parameter throws on this cast; an undefined enum
            // value reaches the default case.
            var criteria = (TypeMatchCriteria)parameter;

            switch (criteria)
            {
                case TypeMatchCriteria.Exact:
                    result = values[0].GetType().Equals(values[1]);
                    break;

                case TypeMatchCriteria.AssignableFrom:
                    // True when values[1] is the object's type or derives from it, e.g. a Control
                    // object tested against typeof(Button).
                    result = values[0].GetType().IsAssignableFrom(((Type) values[1]));
                    break;
                case TypeMatchCriteria.AssignableTo:
                    // True when the object's type is values[1] or derives from or implements it,
                    // e.g. a Button object tested against typeof(Control).
                    result = ((Type)values[1]).IsAssignableFrom(values[0].GetType());
                    break;
                case TypeMatchCriteria.AssignableEitherWay:
                    result = values[0].GetType().IsAssignableFrom(((Type) values[1])) ||
                             ((Type) values[1]).IsAssignableFrom(values[0].GetType());
                    break;
                default:
                    throw new ArgumentException("Must pass TypeMatchCriteria as parameter.");
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
