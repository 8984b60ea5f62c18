using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using R5C = CalneVio.Common.Converters;

namespace CalneVio.Common.Converters
{
    /// <summary>
    /// Expects at least 12 bindings: parent width, minimum width, bar fraction, five other column
    /// widths (3 to 7) and four other minimum widths (8 to 11).
    /// </summary>
    public class AddRangePercentagesToWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length < 12 || values[0] == null || values[1] == null || values[2] == null)
                return null;

            double parentWidth, minWidth, barPercString;
            double otherColumnWidths = 0;
            double otherColumnMinWidths = 0;

            if (!double.TryParse(values[0].ToString(), out parentWidth) || 
                !double.TryParse(values[1].ToString(), out minWidth) || 
                !double.TryParse(values[2].ToString(), out barPercString))
                return null;

            // The total width is the sum of all the other columns
            for (var i = 3; i < 8; i++)
            {
                double otherColumnWidth;

                // Unparsable or NaN widths, such as auto-sized columns, are left out of the sum.
                if (double.TryParse(values[i].ToString(), out otherColumnWidth)&& !Double.IsNaN(otherColumnWidth))
                {
                    otherColumnWidths += otherColumnWidth;
                }
            }

            // The total min width is the sum of all the other min width columns
            for (int i = 8; i < 12; i++)
            {
                double otherColumnMinWidth;

                if (double.TryParse(values[i].ToString(), out otherColumnMinWidth) && !Double.IsNaN(otherColumnMinWidth))
                {
                    otherColumnMinWidths += otherColumnMinWidth;
                }
            }

            // Determine the new width
            double newWidth = parentWidth * barPercString;

            // if the labels are going to not fit, don't fit them in
            if (!AreTheLabelsGoingToFit(newWidth, otherColumnMinWidths, parentWidth, otherColumnWidths))
            {
                return new GridLength(GetWidthWithReservedWidth(otherColumnMinWidths, parentWidth, otherColumnWidths));
            }

            // Checked only after the fit check, so the minimum width is never applied when the
            // labels do not fit.
            if (newWidth < minWidth)
            {
                return new GridLength(minWidth);
            }

            double otherMinWidthsFree;
            double otherRemainingColumnMinWidths;

            //there is a remaining column Min Width
            if (values.Length > 13 &&
                double.TryParse(values[12].ToString(), out otherMinWidthsFree) &&
                double.TryParse(values[13].ToString(), out otherRemainingColumnMinWidths) &&
                otherRemainingColumnMinWidths > otherMinWidthsFree*parentWidth
                )
            {
                // Example: parent 500, free fraction 0.1 (50), remaining minimum 80 takes 30 off
                // the width.
                var newWidthWithRemainingColMins = newWidth - (otherRemainingColumnMinWidths -
                                                               otherMinWidthsFree*parentWidth);

                if (newWidthWithRemainingColMins < minWidth)
                    return new GridLength(minWidth);

                return new GridLength(newWidthWithRemainingColMins);
            }

            return new GridLength(newWidth);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /*
         * Determines if the new width with the min widths of the other columns will make the other columns go off screen.
         */
        private static bool AreTheLabelsGoingToFit(double newWidth, double otherColumns, double parentWidth, double reserveColumnWidth)
        {
            // If otherColumns + newWidth are greater than the space that we are allowed to use => don't fit them in
            // otherwise => fit them in
            return newWidth + otherColumns + reserveColumnWidth <= parentWidth;
                
        }

        private static double GetWidthWithReservedWidth(double otherColumnWidths, double parentWidth, double reserveColumnWidth)
        {
            return parentWidth - (reserveColumnWidth + otherColumnWidths);
        }
    }
}
