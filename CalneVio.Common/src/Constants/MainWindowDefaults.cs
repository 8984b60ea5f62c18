namespace CalneVio.Common.Constants
{
  /// <summary>
  /// Default variables for the main (shell) window
  /// </summary>
  public static class MainWindowDefaults
  {
    /// <summary>
    /// The main window minimum height
    /// </summary>
    public static double WindowMinimumHeight = 100;

    /// <summary>
    /// The main window minimum width
    /// </summary>
    public static double WindowMinimumWidth = 100;
  }
}
