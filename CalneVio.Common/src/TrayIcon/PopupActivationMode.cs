/*
 * Selects which mouse action activates the tray popup; the combined modes accept either of the
 * listed clicks.
 */
namespace CalneVio.Common.TrayIcon
{
    /// <summary>
    /// Custom mouse events
    /// </summary>
    public enum PopupActivationMode
    {
        LeftClick = 0,
        RightClick,
        DoubleClick,
        LeftOrRightClick,
        LeftOrDoubleClick,
        MiddleClick,
        All,
    }
}
