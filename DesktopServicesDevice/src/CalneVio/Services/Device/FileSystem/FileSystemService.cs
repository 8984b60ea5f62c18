/*
 * Wraps a device's native file-access state and handles requests to switch a device volume into
 * USB mass storage. EnableUsbMassStorage first waits for device installation to finish, then
 * attempts the switch. If that attempt fails because MTP is active, it asks an IDeviceEventHandler
 * resolved from the Unity container whether to force the switch. A yes repeats the attempt through
 * ForceUsbMassStorage, and a no raises a rejection error. Connection state is judged by whether
 * the native file-access pointer is set, and Dispose frees the native device properties.
 */
using System;
using System.Threading;
using CalneVio.Services.Logging;
using log4net;
using Microsoft.Practices.Unity;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Common;

using Torrora.Common.Filesystem;
using CalneVio.Services.FileSystem;
using CalneVio.Services.Device.Storage;

namespace CalneVio.Services.Device.FileSystem
{
    internal unsafe partial class FileSystemService : IFileSystemService, IDisposable
    {
        /// <summary>
        /// Lock object that IsConnected takes while reading m_fileAccess.
        /// </summary>
        private object m_lockConnection;
        /// <summary>
        /// Native file-access pointer; IsConnected reports true exactly when this is non-null.
        /// </summary>
        private global::device_file_access* m_fileAccess;
        private bool? m_using_content_store;
        private DeviceInternal m_device;
        /// <summary>
        /// Native device properties, released through Module1.delete in DisposeAll only when
        /// non-null; the constructor starts it at null.
        /// </summary>
        private global::device_file_access.device_properties* m_deviceProperties;
        /// <summary>
        /// Created unsignaled and set by LockedDeviceUpdateEvent when a locked device loses its USB
        /// transport.
        /// </summary>
        private ManualResetEvent m_eventLockedDeviceDetached;
        private ManualResetEvent m_eventLockedDeviceAttached;
        private HandleProgressDelegate m_handlerProgress;

        public FileSystemService(DeviceInternal device, HandleProgressDelegate handler)
        {
            m_device = device;
            m_handlerProgress = handler;
            m_lockConnection = new object();
            m_deviceProperties = null;
            m_eventLockedDeviceDetached = new ManualResetEvent(false);
        }

        private void DisposeAll()
        {
            if (m_deviceProperties != null)
            {
                global::Module1.delete((void*)m_deviceProperties);
            }
        }

        /// <summary>
        /// Returns null for every volume; being virtual, a derived class can override it.
        /// </summary>
        public virtual IFileSystem AcquireVolumeFileSystem(IMassStorageVolume volume)
        {
            return null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Native memory is released only on the explicit Dispose path, where isDisposing is true.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                DisposeAll();
            }
        }

        internal void EnableUsbMassStorage(MassStorageVolumeType type, bool enable)
        {
            string reason = null;
            string state = null;
            IDeviceOperationContextStringProvider stringProvider = null;
            FileSystemException ex = null;

            // The "True"/"False" string only feeds the log line below.
            if (enable)
            {
                state = "True";
            }
            else
            {
                state = "False";
            }

            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::FileSystemService::EnableUsbMassStorage|{0}] Mass Storage request. Volume: {1} Enable: {2}", m_device.Uid, type, state);

            // Blocks until the device's install event completes, so the switch is never attempted
            // mid-installation.
            m_device.WaitForInstallEventComplete();

            try
            {
                // The third argument is false here, while ForceUsbMassStorage makes the same call
                // with true.
                InternalEnableUsbMassStorage(type, enable, false);
            }
            catch (FileSystemException fse)
            {
                ex = fse;
                // Only the MtpActive detail is recovered by prompting; every other
                // FileSystemException is rethrown unchanged.
                if (ex.DetailedError == FileSystemDetailedErrorCode.MtpActive)
                {
                    LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::FileSystemService::EnableUsbMassStorage|{0}] Mtp active. Prompting user to force UsbMs Volume: {1}", m_device.Uid, type);

                    reason = null;
                    // When the device has no string provider, the handler is asked with a null
                    // reason.
                    stringProvider = m_device.OperationContextStringProvider;

                    if (stringProvider != null)
                    {
                        reason = stringProvider.ForceMtpToUsbMassStorage;
                    }

                    // The handler is resolved fresh for each prompt, and only an answer of exactly
                    // true forces the switch.
                    if (DeviceModule.UnityContainer.Resolve<IDeviceEventHandler>().MtpActiveForceUsbMassStorage(this, reason) == true)
                    {
                        LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::FileSystemService::EnableUsbMassStorage|{0}] User forcing UsbMs. Volume: {1}", m_device.Uid, type);

                        ForceUsbMassStorage(type);
                    }
                    else
                    {
                        LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::FileSystemService::EnableUsbMassStorage|{0}] User refused MTP to UsbMs. Volume: {1}", m_device.Uid, type);

                        // A refusal surfaces as OperationFailed with the
                        // DeviceUserRejectedMtpToUsbMsSwitch detail, letting callers tell a user
                        // rejection apart from a device failure.
                        throw new FileSystemException(string.Format("[{0}] User refused Mtp to Usb Mass Storage Switch", m_device.Uid), FileSystemErrorCode.OperationFailed, FileSystemDetailedErrorCode.DeviceUserRejectedMtpToUsbMsSwitch);
                    }
                }
                else
                {
                    // A bare throw keeps the original exception and its stack trace.
                    throw;
                }
            }
        }

        internal bool IsConnected()
        {
            bool isConnected = false;

            lock (m_lockConnection)
            {
                if (m_fileAccess != null)
                {
                    isConnected = true;
                }
                else
                {
                    isConnected = false;
                }
            }

            return isConnected;
        }

        /// <summary>
        /// Returns the current pointer without taking m_lockConnection, unlike IsConnected.
        /// </summary>
        internal global::device_file_access* RawFileAccess
        {
            get
            {
                global::device_file_access* fileAccess = m_fileAccess;
                return fileAccess;
            }
        }

        private void ForceUsbMassStorage(MassStorageVolumeType type)
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::FileSystemService::ForceUsbMassStorage:{0}] Force USB Mass Storage request. Type: {1}", m_device.Uid, type);

            // Repeats the same internal call as EnableUsbMassStorage, but with the third argument
            // set to true.
            InternalEnableUsbMassStorage(type, true, true);
        }

        private void LockedDeviceUpdateEvent(CalneVio.Services.Device.Events.DeviceUpdateEventData update)
        {
            LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::FileSystemService::LockedDeviceUpdateEvent:{0}] Locked device update: {1}", update.device.Uid, update.updateEvent);

            // Only a TransportRemoved update for a device that no longer supports USB signals the
            // detach event; any other update is just logged.
            if (update.updateEvent == CalneVio.Services.Device.Events.DeviceUpdateEventType.TransportRemoved
                && update.device.TransportSupported(TransportType.Usb) == false)
            {
                LogService.Logger.InfoFormat("[Torrora::Desktop::Services::Device::FileSystem::FileSystemService::LockedDeviceUpdateEvent:{0}] Locked device detached from usb.", update.device.Uid);

                m_eventLockedDeviceDetached.Set();
            }
        }
    }
}
