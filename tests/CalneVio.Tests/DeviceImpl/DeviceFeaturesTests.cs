/*
 * Drives device features of DesktopServicesDevice through StandInDevice. The features are
 * transport support read from the device description, the Bluetooth capability of
 * DeviceManagerService, app install marks through the loader client, a device switch by the
 * loader, a backup cancelled from its progress handler, and a data modem connection from a phone
 * book entry. Each test opens its own StandInDevice, and attributes passed to the constructor,
 * such as transports or switchByLoader, change what the device reports. Session, ModemNotify and
 * CancellingHandler are minimal implementations of the callbacks these services take. The
 * NativeDevice collection keeps these tests from running in parallel with the rest of that
 * collection, which matters because one test changes the NATIVEDEVICE_PATH environment variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Interfaces;
using CalneVio.Tests.Shell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;
using Xunit;

namespace CalneVio.Tests.DeviceImpl
{
    /// <summary>
    /// The device features' steps in DesktopServicesDevice on the native-device stand-in, as CalneVio.IPModem, CalneVio.AppManagement, CalneVio.BackupRestore and the Shell call them (their
    /// view models hold WPF types and run on Windows only).
    /// </summary>
    [Collection("NativeDevice")]
    public class DeviceFeaturesTests
    {
        /// <summary>An acquisition of the device, which ends when the test says.</summary>
        private sealed class Session : IDeviceServiceValidator
        {
            /// <summary>
            /// Settable, so a test can end the session at any point by setting it to false.
            /// </summary>
            public bool IsValid { get; set; }
            public event EventHandler ServiceInvalidatedEvent;
        }

        private sealed class ModemNotify : IDataModemConnectionEventNotify
        {
            /// <summary>
            /// Declines any roaming confirmation the connection asks for.
            /// </summary>
            public bool ConfirmGlobalRoamingConnectionRequest() { return false; }
        }

        /// <summary>The progress handler of a user who pressed Cancel (CalneVio.BackupRestore's handler holds its WPF progress view).</summary>
        private sealed class CancellingHandler : IDeviceBackupRestoreEventHandler
        {
            /// <summary>
            /// Every progress delegate returns false for any progress; the backup test expects that
            /// answer to end in UserCancelledOperation.
            /// </summary>
            public CalneVio.Services.Common.HandleProgressDelegate DatabaseProgress { get { return p => false; } }
            public CalneVio.Services.Common.HandleProgressDelegate MediaCardProgress { get { return p => false; } }
            public CalneVio.Services.Common.HandleProgressDelegate ClearDatabaseProgress { get { return p => false; } }
            public CalneVio.Services.Common.HandleProgressDelegate DeviceImageProgress { get { return p => false; } }
            public CalneVio.Services.Common.HandleProgressDelegate InitializationProgress { get { return p => false; } }
            public bool RequestSwitchToExternalMediaCard() { return false; }
            /// <summary>
            /// The media card callbacks abort or decline if the service asks.
            /// </summary>
            public MediaCardFileErrorResponse HandleFileOperationFailed(BackupRestoreOperation operation, IMediaCardFileInformation file) { return MediaCardFileErrorResponse.eAbort; }
            public bool HandleFileOverwrite(IMediaCardFileInformation currentFile, IMediaCardFileInformation newFile) { return false; }
            /// <summary>
            /// Throws, so any recoverable backup file error would fail the test instead of being
            /// answered.
            /// </summary>
            public BackupFileErrorResponse HandleRecoverableBackupFileError(IBackupFileError errorInfo) { throw new NotSupportedException(); }
            public void HandleDeviceRebootOnRestoreCompleteNotification(RestoreRebootType type) { }
        }

        [Fact]
        public void IPModemTransport_Bluetooth_IsOfferedOnlyWhenDeviceXmlNamesIt()
        {
            using (StandInDevice standIn = new StandInDevice("transports='USB BLUETOOTH'"))
            {
                // The description passed here lists BLUETOOTH among its transports, so support
                // must be reported; the default description must not report it.
                Assert.True(standIn.Device.TransportSupported(TransportType.Bluetooth));
            }
            using (StandInDevice standIn = new StandInDevice())
            {
                Assert.False(standIn.Device.TransportSupported(TransportType.Bluetooth));
            }
        }

        /// <summary>CalneVio.Services.DeviceManager's device manager over the stand-in's monitor, as the module registers it.</summary>
        private static IDeviceManager DeviceManagerOn(StandInDevice standIn)
        {
            // Registers what DeviceManagerService is given: the monitor, the events, and an
            // IDevicePasswordPrompter built by InterfaceDouble from an empty member map.
            UnityContainer container = new UnityContainer();
            container.RegisterInstance<IDeviceMonitorService>(standIn.Monitor);
            container.RegisterInstance<IEventAggregator>(standIn.Events);
            container.RegisterInstance(InterfaceDouble<IDevicePasswordPrompter>.With(new Dictionary<string, object>()));
            // The manager is resolved from the same container that Initialize was given.
            new DeviceManagerService(container).Initialize();
            return container.Resolve<IDeviceManager>();
        }

        [Fact]
        public void BluetoothOption_IsSupportedWhereDeviceXmlNamesIt_AndKeepsTheChoice()
        {
            using (StandInDevice standIn = new StandInDevice("transports='USB BLUETOOTH'"))
            {
                IDeviceManager manager = DeviceManagerOn(standIn);
                Assert.True(manager.IsCapabilitySupported(DeviceManagerCapability.Bluetooth));
                // Bluetooth is supported but not enabled at first. SetCapabilityEnabled must
                // return true, and the new value must read back.
                Assert.False(manager.GetCapabilityEnabled(DeviceManagerCapability.Bluetooth));
                Assert.True(manager.SetCapabilityEnabled(DeviceManagerCapability.Bluetooth, true));
                Assert.True(manager.GetCapabilityEnabled(DeviceManagerCapability.Bluetooth));
            }
            using (StandInDevice standIn = new StandInDevice())
            {
                IDeviceManager manager = DeviceManagerOn(standIn);
                Assert.False(manager.IsCapabilitySupported(DeviceManagerCapability.Bluetooth));
                // On a device without Bluetooth, enabling must be refused with false.
                Assert.False(manager.SetCapabilityEnabled(DeviceManagerCapability.Bluetooth, true));
            }
        }

        [Fact]
        public void SoftwareUpdateCheckSession_AndDeadDeviceRecovery_AskForTransportsAUsbDeviceHas()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                // The default description must report both Wifi and Serial.
                Assert.True(standIn.Device.TransportSupported(TransportType.Wifi));
                Assert.True(standIn.Device.TransportSupported(TransportType.Serial));
            }
        }

        [Fact]
        public void MarkingAnAppForInstall_AfterTheSessionEnded_KeepsTheMark()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                string alx = Path.Combine(standIn.Root, "maps.alx");
                // A minimal .alx file that declares one application with the id maps, for
                // AddAppSources to read.
                File.WriteAllText(alx, "<loader><application id='maps'><name>Maps</name><version>1.0</version></application></loader>");
                Session session = new Session { IsValid = true };
                using (ILoaderClient loader = standIn.Device.CreateLoaderClient(session, null, false))
                {
                    Assert.True(loader.ConnectDevice());
                    // The session is made invalid right after connecting, and the calls after it
                    // must still keep the install mark.
                    session.IsValid = false;

                    uint added;
                    // The count of added sources comes back through out and is not checked.
                    loader.AddAppSources(new[] { alx }, true, out added);
                    // The id is passed first in the second array and then in the first. Only the
                    // summary of the second call is checked, and it must show Install for maps.
                    loader.SelectApps(null, new[] { "maps" });
                    IAppUpdateSummary summary = loader.SelectApps(new[] { "maps" }, null);

                    Assert.Equal(UpdateAction.Install, summary.Applications.Single(a => a.ID == "maps").RequiredAction);
                    // ValidateUpdate must also report enough memory for the marked install.
                    Assert.True(loader.ValidateUpdate().EnoughMemory);
                }
            }
        }

        [Fact]
        public void DeviceSwitch_ByTheLoader_CarriesADatabaseToTheNewDevice()
        {
            using (StandInDevice standIn = new StandInDevice("switchByLoader='true'"))
            {
                // The new device gets its own folder beside the old root, with a description that
                // also sets switchByLoader.
                string newRoot = standIn.Root + "-new";
                Directory.CreateDirectory(newRoot);
                File.WriteAllText(Path.Combine(newRoot, "device.xml"), "<device pin='11AA22BB' model='9900' os='7.1.0.100' switchByLoader='true'/>");
                Assert.True(standIn.Device.Capabilities.DeviceSwitchedByLoaderClient);
                DeviceInternal oldDevice = standIn.Device;
                try
                {
                    using (ILoaderClient loader = oldDevice.CreateLoaderClient(StandInDevice.Validator, null, false))
                    {
                        Assert.True(loader.ConnectDevice());
                        // The loader connects and backs up the old device while it is still
                        // attached.
                        Assert.True(loader.BackupDevice(true, false));

                        // Pointing NATIVEDEVICE_PATH at the new folder must make StandInDevice
                        // attach a new device. SpinUntil polls for up to 20000 ms for
                        // standIn.Device to change.
                        Environment.SetEnvironmentVariable("NATIVEDEVICE_PATH", newRoot);
                        Assert.True(SpinWait.SpinUntil(() => standIn.Device != oldDevice, 20000), "new device not attached");
                        DeviceInternal newDevice = standIn.Device;
                        // The same loader is validated against the new device and connected again
                        // before UpdateDevice runs; a null ErrorMessage means the update reported
                        // no error.
                        Assert.True(newDevice.ValidateDeviceAccess(StandInDevice.Validator, loader));
                        Assert.True(loader.ConnectDevice());
                        Assert.Null(loader.UpdateDevice(true).ErrorMessage);

                        using (IBackupRestoreDeviceService service = newDevice.BackupRestoreService(StandInDevice.Validator, null))
                        {
                            // Calendar must hold 2 records on the new device, the same count the
                            // restore test finds on StandInDevice.
                            Assert.Equal(2u, service.DeviceDatabases()["Calendar"].NumRecords);
                        }
                    }
                }
                finally
                {
                    // Runs even if an assertion failed: it points NATIVEDEVICE_PATH back at the
                    // old root and removes the new folder, ignoring an IOException while deleting.
                    Environment.SetEnvironmentVariable("NATIVEDEVICE_PATH", standIn.Root);
                    try { Directory.Delete(newRoot, true); } catch (IOException) { }
                }
            }
        }

        [Fact]
        public void Backup_CancelledByTheUser_StopsWithoutWritingTheImage()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                CancellingHandler handler = new CancellingHandler();
                string image = Path.Combine(standIn.Root, "cancelled.ipd");
                using (IBackupRestoreDeviceService service = standIn.Device.BackupRestoreService(StandInDevice.Validator, handler))
                {
                    // This overload takes no category list. The handler's false progress answer
                    // must end it with a BackupRestoreException carrying UserCancelledOperation.
                    BackupRestoreException e = Assert.Throws<BackupRestoreException>(() => service.BackupDevice(false, image));
                    Assert.Equal(BackupRestoreErrorCode.UserCancelledOperation, e.ErrorCode);
                }
                // Checked after the service is disposed: no image file may remain.
                Assert.False(File.Exists(image));
            }
        }

        [Fact]
        public void FirstDialUpEntry_OfThePhoneBook_Connects()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                // A phone book with two entries; Work comes first in the file and must come first
                // in Profiles.
                File.WriteAllText(Path.Combine(standIn.Root, "rasphone.pbk"), "[Work]\r\nApn=internet.example\r\nUser=ada\r\n\r\n[Home]\r\nUser=bob\r\n");
                // Uninitialize and then Initialize run after the file is written, so the profiles
                // below are read with the new phone book in place.
                DataModemController.Uninitialize();
                DataModemController.Initialize();

                IDataModemConnectionProfile first = DataModemProfileManager.Profiles.First();
                Assert.Equal("Work", first.Name);
                // A repeated transport update while USB stays connected (as after the device is unlocked).
                standIn.Device.TransportUpdate(false);
                // Status is polled for up to 5000 ms, and the last status seen is put into the
                // failure message.
                IDataModemConnection connection = standIn.Device.RequestDataModemConnection(first, new ModemNotify(), null);
                Assert.True(SpinWait.SpinUntil(() => connection.Status == DataModemConnectionStatus.Connected, 5000), "not connected: " + connection.Status);
                // Disconnects before the StandInDevice is disposed.
                connection.Disconnect();
            }
        }
    }
}
