namespace CalneVio.Common.Constants
{
  /// <summary>
  /// Our External Website Urls are collected here.
  /// </summary>
  public static class Websites
  {
    /// <summary>
    /// Gallavia ID Information URL
    /// </summary>
    public const string GallaViaIdUrl = "http://accounts.example/info";

    /// <summary>
    /// Gallavia ID Registration page URL
    /// </summary>
    public const string GallaViaIdRegisterUrl = "https://accounts.example/createaccount";
  }
}
