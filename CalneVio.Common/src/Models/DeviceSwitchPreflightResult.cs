namespace CalneVio.Common.Models
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// To be used by the User Interface Layer. (Desktop Manager)
  /// </summary>
  public class DeviceSwitchPreflightResult
  {
    /// <summary>
    /// Will there be DataMigration or Software Update?
    /// </summary>
    public Boolean WillTransferAnyData { get; set; }

    /// <summary>
    /// The message collection of errors (for display purposes)
    /// </summary>
    public List<string> Errors { get; set; }
  }
}
