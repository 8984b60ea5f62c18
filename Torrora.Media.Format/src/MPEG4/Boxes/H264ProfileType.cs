/*
 * Names H.264 profile codes as short enum values, with UnknownProfile as zero.
 */
namespace Torrora.Media.Format.MPEG4.Boxes {
  public enum H264ProfileType : short {
    BaselineProfile = 66,
    MainProfile = 77,
    AdvancedProfile = 88,
    HighProfile = 100,
    High10Profile = 110,
    High422Profile = 122,
    High444Profile = 144,
    High444PredictiveProfile = 244,
    /// <summary>
    /// Zero is also the value an unassigned field of this enum holds.
    /// </summary>
    UnknownProfile = 0
  }
}
