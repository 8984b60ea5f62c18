using System.Collections.Generic;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The interface for the device sim cards.
    /// </summary>
    public interface IDeviceSim
    {
        /// <summary>
        /// Gets the last known home npc.
        /// </summary>
        string HomeNpc { get; }

        /// <summary>
        /// Gets the Icc id.
        /// </summary>
        string IccId { get; }

        /// <summary>
        /// Gets the mobile station service isdn.
        /// </summary>
        string Msisdn { get; }

        /// <summary>
        /// Gets the Efgid1.
        /// </summary>
        string Efgid1 { get; }

        /// <summary>
        /// Gets the imsi.
        /// </summary>
        string Imsi { get; }
    }

    /// <summary>
    /// The interface for the device radio information.
    /// </summary>
    public interface IDeviceRadio
    {
        /// <summary>
        /// Gets the radio version.
        /// </summary>
        string RadioVersion { get; }

        /// <summary>
        /// Gets the current cellular status.
        /// </summary>
        IDeviceCelluarStatus CellularStatus { get; }

        /// <summary>
        /// Gets the installed sims.
        /// </summary>
        IEnumerable<IDeviceSim> Sims { get; }
    }
}
