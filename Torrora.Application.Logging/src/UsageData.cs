/*
 * Holds the device and version values gathered for one usage report, read-only: each value is set
 * once in the constructor and exposed through a getter. LogManager's usage upload turns Pin,
 * Model, JavaAppsVersion and VendorId into the single report row.
 */
namespace Torrora.Application.Logging
{
  public class UsageData
  {
    private readonly uint _iTunesVersionInt;
    private readonly string _iTunesVersionString;
    private readonly string _javaAppsVersion;
    private readonly string _model;
    private readonly uint _pin;
    private readonly string _mediaSyncVersion;
    private readonly uint? _vendorId;

    public UsageData(uint pin, string model, string javaAppsVersion,
      uint iTunesVersionNumber, string iTunesVersionString,
      string mediaSyncVersion, uint? vendorId)
    {
      _pin = pin;
      _model = model;
      _javaAppsVersion = javaAppsVersion;
      _iTunesVersionInt = iTunesVersionNumber;
      _iTunesVersionString = iTunesVersionString;
      _mediaSyncVersion = mediaSyncVersion;
      _vendorId = vendorId;
    }

    public string JavaAppsVersion
    {
      get { return _javaAppsVersion; }
    }

    public string Model
    {
      get { return _model; }
    }

    /// <summary>
    /// Sent in the report as upper-case hex.
    /// </summary>
    public uint Pin
    {
      get { return _pin; }
    }

    public uint ITunesVersionNumber
    {
      get { return _iTunesVersionInt; }
    }

    public string ITunesVersionString
    {
      get { return _iTunesVersionString; }
    }

    public string MediaSyncVersionString
    {
      get { return _mediaSyncVersion; }
    }

    /// <summary>
    /// Null when no vendor id is known; the upload then sends "-1".
    /// </summary>
    public uint? VendorId
    {
      get { return _vendorId; }
    }
  }
}
