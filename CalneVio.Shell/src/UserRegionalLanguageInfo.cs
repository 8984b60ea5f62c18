using System.Globalization;

namespace CalneVio.Shell
{
    /// <summary>
    /// The user's own regional culture, kept by App.OnStartup before the threads take the installer's language.
    /// </summary>
    public static class UserRegionalLanguageInfo
    {
        public static CultureInfo RegionalLanguageInfo { get; set; }
    }
}
