using System.Diagnostics.CodeAnalysis;

namespace CalneVio.Services.DeviceManager.Characteristics
{
    /// <summary>
    /// Represents which device form factor is being used.
    /// </summary>
    public enum FormFactor
    {
        /// <summary>
        /// Tablet form factor
        /// </summary>
        // ReSharper disable once InconsistentNaming
        Tablet,

        /// <summary>
        /// SmartPhone form factor
        /// </summary>
        SmartPhone
    }

    /// <summary>
    /// Holds the form factor assumed when a device does not report one.
    /// </summary>
    internal static class HardwareSettingDefaults
    {

        /// <summary>
        /// The suppressions keep this constant grouped by setting rather than by StyleCop's member
        /// order.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "lowercase hard to read"), SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "grouping by setting")]
        internal const FormFactor DefaultFormFactor = FormFactor.SmartPhone;
    }
}
