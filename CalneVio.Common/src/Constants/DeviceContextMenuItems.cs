namespace CalneVio.Common.Constants
{
  using Torrora.Common.Utilities.Attributes;

  /// <summary>
  /// A collection of Device Context Menu Items.
  /// </summary>
  [CoverageExcludeAttribute]
  public static class DeviceContextMenuItems
  {
    /// <summary>
    /// The context menu backup
    /// </summary>
    public const string contextMenuBackup = "Backup";

    /// <summary>
    /// The context menu restore
    /// </summary>
    public const string contextMenuRestore = "Restore";

    /// <summary>
    /// The context menu device software updates
    /// </summary>
    public const string contextMenuDeviceSoftwareUpdates = "SoftwareUpdates";

    /// <summary>
    /// The context menu last backup
    /// </summary>
    public const string contextMenuLastBackup = "LastBackup";

    /// <summary>
    /// The remove Device menu.
    /// </summary>
    public const string contextMenuRemoveDevice = "RemoveContext";

    /// <summary>
    /// The create logs context menu
    /// </summary>
    public const string contextMenuCreateLogs = "CreateLogs";

    /// <summary>
    /// The create pim sync context menu
    /// </summary>
    public const string contextMenuPimSync = "pimSync";
  }
}
