using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Base of the application's views (user controls shown for a view model).
    /// </summary>
    public class ViewBase : UserControl
    {
    }
}
