using System.Windows.Controls;
using System.Windows.Input;

namespace CalneVio.Common.Controls
{
    /// <summary>
    /// The filter box of the lists: a text box that Escape clears.
    /// </summary>
    public class SearchTextField : TextBox
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape && !string.IsNullOrEmpty(Text))
            {
                Text = string.Empty;
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }
}
