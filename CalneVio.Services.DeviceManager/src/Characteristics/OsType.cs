using System.Diagnostics.CodeAnalysis;

namespace CalneVio.Services.DeviceManager.Characteristics
{
    /// <summary>
    /// Represents which OS is running on the device.
    /// </summary>
    public enum OsType
    {
        /// <summary>
        /// OS unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// QNX.
        /// </summary>
        Qnx,

        /// <summary>
        /// Nessus.
        /// </summary>
        Nessus
    }

    /// <summary>
    /// Holds the operating system assumed when a device does not report one.
    /// </summary>
    internal static class SoftwareSettingsDefaults
    {

        /// <summary>
        /// Defaults to Unknown, the first value, so an unset OsType and this default are the same.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "lowercase hard to read"), SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "grouping by setting")]
        internal const OsType DefaultOsType = OsType.Unknown;
    }
}
