using Microsoft.Practices.Composite.Presentation.Events;

namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// Composite Event for <see cref="IWindowStateService.RequestWindowStateChange"/>.
    /// </summary>
    public class WindowStateChangeRequested : CompositePresentationEvent<DesktopWindowState> { }

    /// <summary>
    /// Window State.
    /// </summary>
    public enum DesktopWindowState
    {
        /// <summary>
        /// Minimized to tray.
        /// </summary>
        Tray,

        /// <summary>
        /// Normal mode.
        /// </summary>
        Normal,

        /// <summary>
        /// Close command.
        /// </summary>
        Close,

        // The names the Shell's main window (CalneVio.Shell) and the helper (CalneVioHelper) use for these states.
        HIDE = Tray,
        RESTORE = Normal,
        EXIT = Close,
        Showing = Normal,
        Exiting = Close,
    }
}
