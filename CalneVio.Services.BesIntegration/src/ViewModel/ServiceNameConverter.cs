/*
 * Turns a bound mail server name into display text. A null or empty string becomes "Desktop", and
 * any other string comes back unchanged.
 */
using System;
using System.Windows.Data;
using CalneVio.Services.BesIntegration.Resources;

namespace CalneVio.Services.BesIntegration.ViewModel
{
    public class ServiceNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, 
                              System.Globalization.CultureInfo culture)
        {
            string targetName = null;
            // A non-null value that is not a string matches neither branch, so targetName stays
            // null; for example, the int 5 returns null.
            if (value == null)
            {
                targetName = "Desktop";
            }
            else if (value is string)
            {
                string mailServer = value as string;
                if (string.IsNullOrEmpty(mailServer))
                {
                    targetName = "Desktop";
                }
                else
                {
                    targetName = mailServer;
                }
            }

            return targetName;
        }

        /// <summary>
        /// Hands the value back unchanged, so "Desktop" would go back as literal text.
        /// </summary>
        public object ConvertBack(object value, Type targetTypes, object parameter, 
                              System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }


}
