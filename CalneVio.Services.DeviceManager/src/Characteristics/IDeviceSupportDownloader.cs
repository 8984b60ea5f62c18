/*
 * Contract pairing a Download call with a DownloadComplete event that callers subscribe to.
 */
using System;

namespace CalneVio.Services.DeviceManager.Characteristics
{
    public interface IDeviceSupportDownloader
    {
        event EventHandler DownloadComplete;

        void Download();
    }
}
