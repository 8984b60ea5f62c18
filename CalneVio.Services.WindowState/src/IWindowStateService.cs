namespace CalneVio.Services.WindowState
{
    /// <summary>
    /// Window State Service.
    /// </summary>
    public interface IWindowStateService
    {
        /// <summary>
        /// Requests Application Window state change.
        /// Supported states are Close (Application window closed), Tray (minimized to tray),
        /// Normal (restored to normal since tray) states.
        /// </summary>
        /// <param name="requestedState">Desired state.</param>
        void RequestWindowStateChange(DesktopWindowState requestedState);

        /// <summary>
        /// Gets or sets current window state.
        /// </summary>
        DesktopWindowState CurrentWindowState { get; set; }
    }
}
