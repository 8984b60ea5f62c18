namespace Torrora.Media.Format.TLE {
  /// <summary>
  /// Called for each field while dumping TLE data.
  /// </summary>
  public delegate void TLEDumpFieldDelegate(int type, DataBuffer buffer);
}
