using System;

namespace CalneVio.Services.Device.SoftwareLoading
{
    /// <summary>
    /// The interface for IAlxLoader.
    /// </summary>
    public interface IAlxLoader : IDisposable
    {
        /// <summary>
        /// Cancels the current operation.
        /// </summary>
        /// <returns>ture if succeeded, false otherwise</returns>
        bool CancelOperation();

        /// <summary>
        /// Connects to the device.
        /// </summary>
        /// <returns>true if succeeded, false otherwise</returns>
        bool ConnectDevice();

        /// <summary>
        /// Disconnects from the device.
        /// </summary>
        /// <returns>true if succeeded, false otherwise</returns>
        bool DisconnectDevice();

        /// <summary>
        /// Checks for a software update.
        /// </summary>
        /// <param name="alxSourceFiles">the source files</param>
        /// <param name="appIDs">the list of IDs of applications to query</param>
        /// <returns>the update summary</returns>
        IAppUpdateSummary CheckUpdate(string[] alxSourceFiles, string[] appIDs);

        /// <summary>
        /// Applies the update.
        /// </summary>
        /// <returns>true if succeeded, false otherwise</returns>
        bool ApplyUpdate();
    }
}
