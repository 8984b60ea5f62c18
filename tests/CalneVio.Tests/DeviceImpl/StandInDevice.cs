/*
 * Builds a throwaway device folder and attaches it through the real device module and monitor. The
 * constructor writes device.xml (identity, one module, two databases holding three records) and a
 * files tree for two volumes. It then points NATIVEDEVICE_PATH at the folder and starts the
 * monitor with a characteristics provider that answers for a single hardware id. It blocks until
 * the attach event supplies Device and both volumes exist. Dispose stops the monitor before
 * clearing the variable and deleting the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using Xunit;

namespace CalneVio.Tests.DeviceImpl
{
    /// <summary>
    /// A device folder for the native-device stand-in (stubs/NativeDevice), attached through DesktopServicesDevice's own
    /// DeviceMonitorService as the program starts it (DeviceModule, then StartMonitor).
    /// </summary>
    internal sealed class StandInDevice : IDisposable
    {
        /// <summary>
        /// A fresh GUID folder per instance, so parallel or leftover runs never share device files.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The same aggregator is handed to DeviceModule, so tests can subscribe to the attach and
        /// detach events it raises.
        /// </summary>
        public readonly EventAggregator Events = new EventAggregator();
        public readonly DeviceMonitorService Monitor;
        public DeviceInternal Device;

        private sealed class Characteristics : IDeviceInternalCharacteristicsProvider, IDeviceInternalCharacteristics
        {
            public IDeviceInternalCharacteristics FindByHardwareId(uint hardwareId, uint? hardwareVariant)
            {
                // Answers only the hardware id written in device.xml and returns itself as the
                // characteristics; any other id gets null.
                return hardwareId == 0x8C000F03 ? this : null;
            }

            /// <summary>The count that the shipped DeviceCharacteristics.xml (CalneVio.Services.DeviceManager) gives the family of this hardware id.</summary>
            public int MassStorageVolumeCount
            {
                get
                {
                    // The shipped file is found five folders above the test output folder. The
                    // device's family is looked up, then that family's volume count is read.
                    // Single throws if the id or family is missing or listed twice.
                    XElement root = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..",
                        "CalneVio.Services.DeviceManager", "DeviceData", "DeviceCharacteristics.xml"));
                    string family = root.Element("Devices").Elements("Device").Single(d => (string)d.Attribute("HardwareID") == "8C000F03").Attribute("Family").Value;
                    XElement familyElement = root.Element("DeviceFamilies").Elements("DeviceFamily").Single(f => (string)f.Attribute("FamilyID") == family);
                    return (int)familyElement.Element("Hardware").Element("MassStorageVolumes").Attribute("Count");
                }
            }
        }

        /// <summary>
        /// Field bodies in device.xml are base64 of UTF-8; tests use this to build and to search
        /// for them.
        /// </summary>
        public static string Field(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public StandInDevice() : this("")
        {
        }

        /// <summary>A device whose device.xml carries the further attributes given (e.g. transports='USB BLUETOOTH').</summary>
        public StandInDevice(string attributes)
        {
            Directory.CreateDirectory(Path.Combine(Root, "files", "store", "docs"));
            Directory.CreateDirectory(Path.Combine(Root, "files", "SDCard"));
            File.WriteAllText(Path.Combine(Root, "files", "store", "docs", "readme.txt"), "on the device");
            // Record layout: Address Book (handle 1) has uid 7 holding "Ada", and Calendar (handle
            // 2) has uids 3 and 4. The extra attributes string is inserted just before the closing
            // bracket of the device tag.
            File.WriteAllText(Path.Combine(Root, "device.xml"),
                "<device pin='2A3B4C5D' model='9700' os='6.0.0.706' platform='6.6.0.207' vendor='100' hardwareId='0x8C000F03' radio='GPRS' coreApp='6' " + attributes + ">" +
                "<module name='net_app_ribbon' version='6.0.0.706' size='1000'/>" +
                "<database name='Address Book' handle='1'><record uid='7' handle='1'><field tag='1'>" + Field("Ada") + "</field></record></database>" +
                "<database name='Calendar' handle='2'><record uid='3' handle='1'><field tag='2'>" + Field("Meeting") + "</field></record>" +
                "<record uid='4' handle='2'><field tag='2'>" + Field("Lunch") + "</field></record></database>" +
                "</device>");
            // Must be set before StartMonitor, since this process-wide variable tells the native
            // layer which folder is the device.
            Environment.SetEnvironmentVariable("NATIVEDEVICE_PATH", Root);

            new DeviceModule(new UnityContainer(), Events);
            ManualResetEvent attached = new ManualResetEvent(false);
            // Subscribed before the monitor starts, so the attach event cannot be raised before
            // anyone is listening.
            Events.GetEvent<DeviceAttachedEvent>().Subscribe(d => { Device = (DeviceInternal)d; attached.Set(); });

            Monitor = new DeviceMonitorService();
            Monitor.StartMonitor(IntPtr.Zero, new Characteristics());
            Assert.True(attached.WaitOne(20000), "device not attached");
            // Volumes appear after the attach event, so the constructor also waits until both
            // volumes exist, matching the two folders created above.
            Assert.True(SpinWait.SpinUntil(() => Device.MassStorageVolumes.Count == 2, 5000), "volumes not created");
        }

        /// <summary>
        /// Each read returns a new validator.
        /// </summary>
        public static ImplicitDeviceServiceValidator Validator { get { return new ImplicitDeviceServiceValidator(); } }

        public void Dispose()
        {
            // The monitor is stopped before the folder is deleted. A delete that fails with an
            // IOException is ignored so disposal does not throw.
            Monitor.Dispose();
            Environment.SetEnvironmentVariable("NATIVEDEVICE_PATH", null);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
