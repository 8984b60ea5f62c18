using System.Collections.Generic;

namespace CalneVio.Services.Device.DataChannel
{
/// class DataSyncChannelResponse Contain response returned by the Data Sync channel.
    public class DataSyncChannelResponse
    {
        /// <summary>
        /// Raw response body; read it according to ContentType.
        /// </summary>
        public byte[] Data { get; set; }
        public string ContentType { get; set; }
    }

    /// interface IDataSyncChannel sends requests and files over the Data Sync channel.
    public interface IDataSyncChannel
    {
        DataSyncChannelResponse SendRequest(Dictionary<string, object> parameters, string request);
        /// <summary>
        /// Like SendRequest, but also uploads the file at fullFilePath under the given fileName and
        /// mimeType.
        /// </summary>
        DataSyncChannelResponse SendFile(Dictionary<string, object> parameters, string request, string fileName, string mimeType, string fullFilePath);
    }
}
