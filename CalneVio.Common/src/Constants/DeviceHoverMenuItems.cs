namespace CalneVio.Common.Constants
{
  using Torrora.Common.Utilities.Attributes;

  /// <summary>
  /// A collection of Device Hover Menu Items.
  /// </summary>
  [CoverageExcludeAttribute]
  public static class DeviceHoverMenuItems
  {
    /// <summary>
    /// The Software Update Hover Quick Fix
    /// </summary>
    public const string SoftwareUpdateHoverRegion = "SoftwareUpdateHoverRegion";
  }
}
