namespace CalneVio.Common.Models
{
  /// <summary>
  /// The Switch Meta Data Type Enums
  /// </summary>
  public enum DeviceSwitchOperationType
  {
    /// <summary>
    /// Migrate the data to the new device.
    /// </summary>
    DataMigration,

    /// <summary>
    /// When we cannot migrate list, upgrade the device to match instead.
    /// </summary>
    SoftwareUpdate
  }
}
