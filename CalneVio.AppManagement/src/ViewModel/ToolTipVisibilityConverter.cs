/*
 * Binding converter that shows a tooltip only when a TextBlock's text does not fit in its rendered
 * height. The text is measured with the block's own font settings and wrapped to the block's
 * current width. The resulting height is then compared with the height the block actually has.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System;
using System.Globalization;

namespace CalneVio.AppManagement.ViewModel
{
    public class ToolTipVisibilityConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Hidden;

            if (o != null && o is TextBlock)
            {
                TextBlock textBlock = o as TextBlock;
                // Null or non-TextBlock input keeps the default Hidden.
                if (CalculateIsTextTrimmed(textBlock, culture))
                    visibility = Visibility.Visible;
            }

            return visibility;
        }

        static bool CalculateIsTextTrimmed(TextBlock textBlock, CultureInfo culture)
        {
            Typeface typeface = new Typeface(
            textBlock.FontFamily,
            textBlock.FontStyle,
            textBlock.FontWeight,
            textBlock.FontStretch);

            // FormattedText is used to measure the whole width of the text held up by TextBlock container
            FormattedText formattedText = new FormattedText(
            textBlock.Text,
            culture,
            textBlock.FlowDirection,
            typeface,
            textBlock.FontSize,
            textBlock.Foreground);

            // Limiting the width makes FormattedText wrap, so text that does not fit shows up as
            // extra lines and a greater height. For example, two lines in a block one line high
            // make the tip visible.
            formattedText.MaxTextWidth = textBlock.ActualWidth;

            // ActualWidth and ActualHeight come from layout, so the result reflects the last
            // layout pass before the binding was evaluated.
            return formattedText.Height > textBlock.ActualHeight;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
