/*
 * Keeps a read-only attached IsTextTrimmed flag up to date on TextBlocks. The static constructor
 * registers a SizeChanged class handler for all TextBlocks, including already-handled events, so
 * every resize recomputes the flag. The flag is true only when TextTrimming is enabled and
 * measuring the text shows it does not fit.
 */
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace CalneVio.Common.Utils
{
    public class TextBlockService
    {
        [AttachedPropertyBrowsableForType(typeof(TextBlock))]
        public static bool GetIsTextTrimmed(TextBlock target)
        {
            return (bool)target.GetValue(IsTextTrimmedProperty);
        }

        public static readonly DependencyPropertyKey IsTextTrimmedKey = DependencyProperty.RegisterAttachedReadOnly("IsTextTrimmed", typeof(bool), typeof(TextBlockService), new PropertyMetadata(false));
        public static readonly DependencyProperty IsTextTrimmedProperty = IsTextTrimmedKey.DependencyProperty;

        static TextBlockService()
        {
            // The registration happens only once this type is first touched, such as by a binding
            // to IsTextTrimmedProperty.
            EventManager.RegisterClassHandler(typeof(TextBlock), FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(OnTextBlockSizeChanged), true);
        }

        public static void OnTextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var targetTextBlock = sender as TextBlock;

            if (targetTextBlock == null) 
                return;

            ResetIsTextTrimmed(targetTextBlock);
        }

        public static void ResetIsTextTrimmed(TextBlock target)
        {
            // With TextTrimming set to None the measurement is skipped and the flag is false.
            SetIsTextTrimmed(target, target.TextTrimming != TextTrimming.None && CalculateIsTextTrimmed(target));            
        }

        private static void SetIsTextTrimmed(TextBlock target, bool value)
        {
            target.SetValue(IsTextTrimmedKey, value);
        }

        private static bool CalculateIsTextTrimmed(TextBlock textBlock)
        {
            // Before arrange, with trimming off, the stored value is returned unchanged.
            if (!textBlock.IsArrangeValid && textBlock.TextTrimming == TextTrimming.None)
                return GetIsTextTrimmed(textBlock);

            var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
            var formattedText = new FormattedText(textBlock.Text, Thread.CurrentThread.CurrentCulture, textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground);
            // A single word wider than the block cannot wrap, so it counts as trimmed without
            // measuring height.
            if (  formattedText.Width > textBlock.ActualWidth &&
                 !string.IsNullOrEmpty(formattedText.Text) &&
                 !formattedText.Text.Contains(" ") )
            {
                return true;
            }
            // Otherwise the text is wrapped at the actual width plus one unit and counts as
            // trimmed if the wrapped height exceeds the actual height.
            formattedText.MaxTextWidth = textBlock.ActualWidth + 1;
            return formattedText.Height > textBlock.ActualHeight;
        }
    }
}
