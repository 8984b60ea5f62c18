using Torrora.Common.Utilities.Attributes;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// The architecture for the executing CPU.
    /// </summary>
    public enum CpuArchitecture
    {
        /// <summary>
        /// 32 bit CPU
        /// </summary>
        X86,

        /// <summary>
        /// 64 bit CPU
        /// </summary>
        X64,

        /// <summary>
        /// Unknown CPU architecture
        /// </summary>
        Unknown
    }
}
