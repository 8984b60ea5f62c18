/*
 * Tracks one device storage volume: whether it is present, whether it is mounted, and its paths
 * and device name. AssociatePhysicalVolume fills that state from an unmanaged information
 * structure, switches the status to On and signals the present event. UnassociatePhysicalVolume
 * undoes each of those steps. SetMounted updates the mounted flag and two manual-reset events
 * together under m_lock, and WaitForMount and WaitForUnmount block on those events through the
 * owning device's WaitWhileValid. Internal store volumes skip every wait and return a fixed
 * result.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

using CalneVio.Services.Device;
using CalneVio.Services.Device.FileSystem;
using CalneVio.Services.Device.Storage;

namespace CalneVio.Services.Device
{
    /// <summary>
    /// The MassStorageVolume object maintains the presence status, mounted status,
    /// paths and device name of a volume.
    /// </summary>
    internal partial class MassStorageVolume : IMassStorageVolume
    {
        //------------------------------------------------------------
        //Constructors

        #region constructors

        public MassStorageVolume(DeviceInternal device,
            MassStorageVolumeType type)
        {
            m_device = device;
            m_type = type;
            // All three events start unsignaled, so any wait blocks until a later association or
            // SetMounted call signals it.
            m_eventMounted = new ManualResetEvent(false);
            m_eventUnmounted = new ManualResetEvent(false);
            m_eventPresent = new ManualResetEvent(false);

            m_isMounted = false;
            // The status stays Off until AssociatePhysicalVolume succeeds.
            m_status = MassStorageVolumeStatus.Off;
            m_enableErrorCode = FileSystemDetailedErrorCode.Unknown;
            m_lock = new object();

            // The device-side path depends only on the volume type. Media and internal stores
            // share one path; any other type leaves m_dftpPath null.
            if (m_type == MassStorageVolumeType.MediaStore || 
                m_type == MassStorageVolumeType.InternalStore)
            {
                m_dftpPath = "\\\\\\device\\store";
            }
            else if (m_type == MassStorageVolumeType.ExternalStore)
            {
                m_dftpPath = "\\\\\\device\\SDCard";
            }

            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::MassStorageVolume::MassStorageVolume:{0}] " +
                "Creating volume. Type: {1}.", m_device.Uid, m_type);
        }

        #endregion

        //------------------------------------------------------------
        //Public methods

        #region public methods

        /// <summary>
        /// Retrieves the device volume path using an unmanaged interop structure
        /// </summary>
        public unsafe void AssociatePhysicalVolume(_tag_gallavia_mass_storage_information *bmsi)
        {
            // Reads the device name and mounted flag from the same structure offsets that are used
            // further down, so the log matches the stored state.
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::MassStorageVolume::AssociatePhysicalVolume:{0}] " +
                "Associating Physical Volume. Type: {1} Device: {2} Mounted: {3}.", m_device.Uid,
                m_type, new string((char *)Module1.GetStringBuffer((std.StdWString *)((byte *)bmsi + 32))),
                *((byte *)bmsi + 28) != 0 ? "true" : "false");

            // The type check comes before any field is changed, so a mismatched structure throws
            // and leaves the volume untouched.
            if (!IsType(bmsi))
            {
                throw new ArgumentException(
                    string.Format("[Torrora::Desktop::Services::Device::MassStorageVolume::AssociatePhysicalVolume] " +
                    "Attempting to associate invalid volume type. Type: {0}", m_type));
            }

            m_status = MassStorageVolumeStatus.On;

            // The structure's start is read as a vector of path strings, and the loop re-reads its
            // count on every pass.
            if (Module1.GetElementCount((std.ElementVector *)bmsi) > 0)
            {
                for (uint i = 0; i < Module1.GetElementCount((std.ElementVector *)bmsi); i++)
                {
                    LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::MassStorageVolume::AssociatePhysicalVolume:{0}] " +
                        "VolumePath{1}: {2} .", m_device.Uid, i, 
                        new string((char *)Module1.GetStringBuffer(Module1.GetElementAt((std.ElementVector *)bmsi, i))));
                }
                
                // Only the first path is kept. For example, with three paths all three are logged
                // but LocalPath takes index 0.
                LocalPath = new string((char *)Module1.GetStringBuffer(Module1.GetElementAt((std.ElementVector *)bmsi, 0u)));
            }
            else
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::Device::MassStorageVolume::AssociatePhysicalVolume:{0}] " +
                    "No volume path found.", m_device.Uid);

                // temporarily ignoring this case since we cannot expect the internal store to have
                // an associated volume path.

                LocalPath = String.Empty;
            }

            // A nonzero byte at offset 28 means mounted. SetMounted also flips the mount and
            // unmount events to match.
            SetMounted(*((byte *)bmsi + 28) != 0);
            m_deviceName = new string((char *)Module1.GetStringBuffer((std.StdWString *)((byte *)bmsi + 32)));

            // The present event is signaled last, so a WaitForPhysicalVolume caller that wakes
            // finds the paths, name and status already assigned.
            m_eventPresent.Set();
        }

        public void UnassociatePhysicalVolume()
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::MassStorageVolume::UnassociatePhysicalVolume:{0}] " +
                "Unassociating Physical Volume. Type: {1} VolumeDevice: {2}.", m_device.Uid,
                m_type, m_deviceName);

            // Passing false signals the unmount event, which releases any callers blocked in
            // WaitForUnmount.
            SetMounted(false);

            // Resetting the event makes later WaitForPhysicalVolume calls block until the next
            // association.
            m_eventPresent.Reset();
            m_status = MassStorageVolumeStatus.Off;
            LocalPath = String.Empty;
            m_deviceName = String.Empty;
        }

        // Volume stats

        public virtual string DftpPath
        {
            get
            {
                return m_dftpPath;
            }
            set
            {
                m_dftpPath = value;
            }
        }

        public virtual string LocalPath
        {
            get
            {
                return m_localPath;
            }
            set
            {
                m_localPath = value;
            }
        }

        public virtual string NetworkPath
        {
            get
            {
                return m_networkPath;
            }
            set
            {
                m_networkPath = value;
            }
        }

        /// <summary>
        /// Is the volume being enabled/disabled
        /// </summary>
        public virtual bool IsEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Returns true in every state; nothing in this class changes it.
                return true;
            }
        }

        /// <summary>
        /// Is the volume mounted
        /// </summary>
        public virtual bool IsMounted
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool mounted;

                // Takes the same lock that SetMounted writes under, so the read sees a completed
                // update.
                lock (m_lock)
                {
                    mounted = m_isMounted;
                }
                return mounted;
            }
        }

        /// <summary>
        /// Set the error code reason for a failed device enable
        /// </summary>
        public virtual FileSystemDetailedErrorCode EnableErrorCode
        {
            get
            {
                return m_enableErrorCode;
            }
            set
            {
                m_enableErrorCode = value;
            }
        }

        /// <summary>
        /// Override of ToString
        /// </summary>
        public override string ToString()
        {
            // DftpPath can be null for types other than media, internal and external store;
            // string.Format prints that as empty text.
            string toString = string.Format(
                    "[Volume Type: {0} DevicePath: {1}]",
                    Type, DftpPath);

            return toString;
        }

        #endregion

        //------------------------------------------------------------
        //Internal Methods

        #region internal methods

        /// <summary>
        /// Gets or sets the device name
        /// </summary>
        internal string DeviceName
        {
            get
            {
                return m_deviceName;
            }
            set
            {
                m_deviceName = value;
            }
        }

        internal void SetMounted([MarshalAs(UnmanagedType.U1)] bool mounted)
        {
            lock (m_lock)
            {
                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::MassStorageVolume::SetMounted:{0}] " +
                    "Setting volume mounted state. Type: {1} VolumeDevice: {2} Mounted: {3}.", m_device.Uid,
                    m_type, m_deviceName, mounted);

                // After this call exactly one of the mounted and unmounted events is signaled,
                // which keeps the two waits from both passing at once.
                m_isMounted = mounted;

                if (mounted)
                {
                    m_eventMounted.Set();
                    m_eventUnmounted.Reset();
                }
                else
                {
                    m_eventMounted.Reset();
                    m_eventUnmounted.Set();
                }
            }
        }

        internal IntPtr RegisterCookie
        {
            get { return m_registerCookie; }
            set { m_registerCookie = value; }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal bool WaitForMount(uint timeout)
        {
            // An internal store returns false at once without waiting. Other types return true
            // only when WaitWhileValid returns zero; the uint timeout is cast to int before the
            // call.
            return (m_type == MassStorageVolumeType.InternalStore) ? false : 
                (0 == m_device.WaitWhileValid(m_eventMounted, (int)timeout));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal bool WaitForUnmount(uint timeout)
        {
            // Unlike WaitForMount, an internal store returns true here without waiting.
            return (m_type == MassStorageVolumeType.InternalStore) ? true : 
                (0 == m_device.WaitWhileValid(m_eventUnmounted, (int)timeout));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal bool WaitForPhysicalVolume(uint timeout)
        {
            // An internal store never reports presence through this wait and returns false
            // immediately.
            return (m_type == MassStorageVolumeType.InternalStore) ? false :
                (0 == m_device.WaitWhileValid(m_eventPresent, (int)timeout));
        }

        #endregion

        //------------------------------------------------------------
        //Member variables

        private DeviceInternal m_device;
        private string m_localPath;
        private string m_networkPath;
        private string m_dftpPath;
        private MassStorageVolumeType m_type;
        private bool m_isMounted;
        private string m_deviceName;
        private object m_lock;
        private IntPtr m_registerCookie;
        private ManualResetEvent m_eventMounted, m_eventUnmounted, m_eventPresent;

        private MassStorageVolumeStatus m_status;

        private FileSystemDetailedErrorCode m_enableErrorCode;
    }
}
