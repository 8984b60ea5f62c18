using System.Diagnostics.CodeAnalysis;

namespace CalneVio.Common.Constants
{
    /// <summary>
    /// Constants class containing the Windows Communication Foundation common attributes.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506")]
    //To leave just the pipe address here.
    //Current count of class coupling is 95 leaving disable as accepted changes.
    public static class WcfConstants
    {
        /// <summary>
        /// The name of the NamedPipeBinding.
        /// </summary>
        public const string NamedPipeBinding = "NamedPipeBinding";

        /// <summary>
        /// Constant for the DesktopHelper application pipe address.
        /// </summary>
        public static string DesktopHelperApplicationNamedPipeAddress = "net.pipe://localhost/CalneVioHelper.DesktopHelperApplication";
        
        /// <summary>
        /// Constant for the DesktopApplication service pipe address.
        /// </summary>
        public static string DesktopApplicationNamedPipeAddress = "net.pipe://localhost/CalneVio.Shell.DesktopTrayApplication";

    }
}
