/*
 * Plain data holder for a sharing client's policy, addresses and names, with a copy constructor
 * that copies each of the six properties from another instance.
 */
namespace Torrora.Media.Sync {
    public class MediaSharingClientInfo {
        /// <summary>
        /// Passing null throws NullReferenceException on the first property read.
        /// </summary>
        public MediaSharingClientInfo(MediaSharingClientInfo clientInfo) {
            SharingPolicy = clientInfo.SharingPolicy;
            MacAddress = clientInfo.MacAddress;
            Name = clientInfo.Name;
            IpAddress = clientInfo.IpAddress;
            ResolvedName = clientInfo.ResolvedName;
            UserFriendlyName = clientInfo.UserFriendlyName;
        }

        public MediaSharingClientInfo() {
        }

        public MediaSharingPolicy SharingPolicy{ get; set;}
        public string MacAddress {get; set;}
        public string Name {get; set;}
        public string IpAddress {get; set;}
        public string ResolvedName {get; set;}
        public string UserFriendlyName {get; set;}

}
}
