namespace CalneVio.Services.DeviceManager.Characteristics
{
  #region Namespace Inclusions

  using System.Xml.Linq;
  #endregion

  /// <summary>
  /// Extension methods of <see cref="XElement"/> to support device characteristics.
  /// </summary>
  internal static class XElementExtensions
  {
    /// <summary>
    /// Returns the default only when the child element is absent; a present child must parse as
    /// xs:boolean ("true", "false", "1", "0") or the cast throws FormatException.
    /// </summary>
    internal static bool GetBooleanElement(this XElement elem, string subelementname, bool defaultValue)
    {
      XElement sublement = elem.Element(subelementname);

      if (sublement != null)
      {
        return (bool)sublement;
      }

      return defaultValue;
    }
  }
}
