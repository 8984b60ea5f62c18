namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// The interface for the device radio cellular status.
    /// </summary>
    public interface IDeviceCelluarStatus
    {
        /// <summary>
        /// Gets the last known npc.
        /// </summary>
        string Npc { get; }

        /// <summary>
        /// Gets the last known cell id.
        /// </summary>
        string CellId { get; }

        /// <summary>
        /// Gets the sim id.
        /// </summary>
        string SimIccId { get; }
    }
}
