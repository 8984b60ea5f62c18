/*
 * Holds three device feature flags, set either to fixed defaults or from an XML element's
 * children, with any missing child taking that same default.
 */
namespace CalneVio.Services.DeviceManager.Characteristics
{
  #region Namespace Inclusions
  using System.Xml.Linq;
  #endregion

  public class FeatureSupportCharacteristics
  {
    internal FeatureSupportCharacteristics()
    {
      this.Login = true;
      this.ImageReload = true;
      this.MediaServer = false;
    }

    /// <summary>
    /// A child whose text is not a valid boolean makes the cast in GetBooleanElement throw
    /// FormatException instead of falling back to the default.
    /// </summary>
    internal FeatureSupportCharacteristics(XElement elem)
    {
      this.Login = elem.GetBooleanElement("Login",true);
      this.ImageReload = elem.GetBooleanElement("ImageLoad", true);
      this.MediaServer = elem.GetBooleanElement("MediaServer", false);
    }
    
    public bool Login { get; internal set; }

    public bool ImageReload { get; internal set; }

    public bool MediaServer {get;internal set;}

    internal static FeatureSupportCharacteristics Default = new FeatureSupportCharacteristics();
  }
}
