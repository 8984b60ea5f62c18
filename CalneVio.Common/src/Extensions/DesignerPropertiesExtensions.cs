/*
 * Exposes a static check for whether WPF code is running inside a visual designer.
 */
namespace CalneVio.Common.Extensions
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    public static class DesignerPropertiesExtensions
    {
        public static bool IsDesignMode
        {
            get
            {
                // Each read builds a new button, so call it on a WPF UI thread.
                return DesignerProperties.GetIsInDesignMode(new Button());
            }
        }
    }
}
