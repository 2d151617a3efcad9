/*
 * Measures how wide a TextBlock's or Button's text would render on one line, building
 * FormattedText from the element's own font family, style, weight, stretch and size.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace EvreRix.Helpers.View
{
    public class ElementSize
    {
        public static double GetTextBlockRealWidth(TextBlock textBlock)
        {
            // The text is laid out without a width limit, so the result is the unwrapped
            // single-line width, excluding padding and borders; the brush does not affect width.
            FormattedText formattedText = new FormattedText(
               textBlock.Text,
               System.Globalization.CultureInfo.CurrentCulture,
               System.Windows.FlowDirection.LeftToRight,
               new Typeface(textBlock.FontFamily,
                   textBlock.FontStyle,
                   textBlock.FontWeight,
                   textBlock.FontStretch),
               textBlock.FontSize,
               Brushes.Black,
               new NumberSubstitution(),
               TextFormattingMode.Display);

            return formattedText.Width;
        }

        public static double GetButtonRealWidth(Button button)
        {
            FormattedText formattedText = new FormattedText(
               (button.Content).ToString(),
               System.Globalization.CultureInfo.CurrentCulture,
               System.Windows.FlowDirection.LeftToRight,
                new Typeface(button.FontFamily,
                    button.FontStyle,
                    button.FontWeight,
                    button.FontStretch),
                button.FontSize,
                Brushes.Black,
                new NumberSubstitution(),
                TextFormattingMode.Display);

            return formattedText.Width;
        }
    }
}
