using System;
using System.Windows.Input;

namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// Tray Icon Menu Item.
    /// </summary>
    public class TrayMenuItem
    {
        /// <summary>
        /// Order Index of the item.
        /// </summary>
        public int OrderIndex { get; set; }

        /// <summary>
        /// Menu Item Text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Command to execute on MenuItem Click.
        /// </summary>
        public ICommand Command { get; set; }
    }
}
