using System;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.Storage;

namespace CalneVio.Services.Device
{
    internal partial class MassStorageVolume
    {
        public virtual MassStorageVolumeType Type { get { return m_type; } }

        /// <summary>The media card and the media store hold media; the internal store anything.</summary>
        public virtual MassStorageVolumeContentType ContentType
        {
            get
            {
                return (m_type == MassStorageVolumeType.ExternalStore || m_type == MassStorageVolumeType.MediaStore)
                    ? MassStorageVolumeContentType.Media : MassStorageVolumeContentType.Any;
            }
        }

        public virtual MassStorageVolumeTransportType TransportType { get { return MassStorageVolumeTransportType.UsbmsDftp; } }

        public virtual DisableAgentType DisableAgent { get { return DisableAgentType.None; } }

        public virtual MassStorageVolumeStatus Status { get { return m_status; } }

        /// <summary>Whether a native mass-storage record describes a volume of this volume's type.</summary>
        internal unsafe bool IsType(_tag_gallavia_mass_storage_information* bmsi)
        {
            return bmsi->type == FileSystemService.ToNativeVolumeType(m_type);
        }
    }
}
