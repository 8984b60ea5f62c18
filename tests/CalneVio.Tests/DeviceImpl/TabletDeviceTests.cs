/*
 * Attaches a tablet through the native-device path and drives it against an HttpListener that
 * plays the tablet's CGI endpoints. WithTablet picks a free loopback port and writes a device.xml
 * naming it. It points NATIVEDEVICE_PATH at that folder and starts the listener on a background
 * thread. It then starts a DeviceMonitorService and waits for DeviceAttachedEvent before handing
 * the attached device to the test. The finally block tears all of this down even when the test
 * fails.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.HttpControlChannel;
using CalneVio.Services.QNXDevice;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Unity;
using Xunit;

namespace CalneVio.Tests.DeviceImpl
{
    /// <summary>
    /// The tablet path: the native-device stand-in attaches a tablet whose network address (device.xml, in the
    /// folder the NativeDevice.Path setting names) points at an HttpListener on 127.0.0.1 answering its CGI calls.
    /// </summary>
    [Collection("NativeDevice")]
    public class TabletDeviceTests
    {
        private static string Reply(string command, string content)
        {
            // Wraps a command's content in the tablet response envelope, for example
            // <Auth>...</Auth> inside the root element.
            return "<?xml version=\"1.0\"?><TorroraTabletResponse><" + command + ">" + content + "</" + command + "></TorroraTabletResponse>";
        }

        /// <summary>login.cgi hands out the share credentials and a session cookie; dynamicProperties.cgi wants that cookie.</summary>
        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once the listener is closed, which ends this thread.
                try { context = listener.GetContext(); } catch (Exception) { return; }
                string reply = null;
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/login.cgi":
                        // The cookie "s1" is what dynamicProperties.cgi checks, so the device must
                        // send login's cookie back on later calls.
                        context.Response.AppendCookie(new Cookie("dtmauth", "s1", "/"));
                        reply = Reply("Auth", "<Status>Success</Status><User>media</User><Pwd>share</Pwd>");
                        break;
                    case "/metadata.cgi":
                        // The metadata is a JSON array inside CDATA, here holding one entry.
                        reply = Reply("GetMetadata", "<Metadata><![CDATA[[{\"fid\":7}]]]></Metadata>");
                        break;
                    case "/backup.cgi":
                        // An error reply whose description the BackupRestoreException message is
                        // expected to carry.
                        reply = Reply("BackupList", "<Status>Error</Status><ErrorIdentifier>4</ErrorIdentifier><ErrorDescription>Cancelled on the device</ErrorDescription>");
                        break;
                    case "/dynamicProperties.cgi":
                        Cookie auth = context.Request.Cookies["dtmauth"];
                        // Without the login cookie the reply is an error, so reading the platform
                        // version proves the session cookie was reused.
                        reply = auth != null && auth.Value == "s1"
                            ? Reply("GetDynamicProperties", "<Status>Success</Status><PlatformVersion>2.1.0.1526</PlatformVersion><BatteryLevel>80</BatteryLevel>")
                            : Reply("GetDynamicProperties", "<Status>Error</Status>");
                        break;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "");
                // Unknown paths get an empty 404 body.
                context.Response.StatusCode = reply == null ? 404 : 200;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        [Fact]
        public void Tablet_LogsInAndReadsDynamicPropertiesFromTheHttpStandIn()
        {
            WithTablet(tablet =>
            {
                tablet.InitializeDevice(false);

                Assert.Equal("2.1.0.1526", tablet.DeviceSoftware.PlatformVersion);
                string user = null;
                SecureString password = null;
                Assert.True(tablet.GetSambaCredentials(ref user, ref password, false));
                // The user name is the tablet's host from device.xml joined to the User from
                // login.cgi.
                Assert.Equal("127.0.0.1\\media", user);
            });
        }

        [Fact]
        public void Tablet_MetadataRequestReachesTheControlChannel()
        {
            WithTablet(tablet =>
            {
                using (var reader = tablet.MetadataClient.GetPicturesMetadata(MetadataSource.SdCard))
                {
                    // HasMetadata is true because metadata.cgi returned a non-empty entry list.
                    Assert.True(reader.HasMetadata);
                }
            });
        }

        [Fact]
        public void Tablet_CategoryListCancelledOnTheDeviceThrowsAUserCancel()
        {
            WithTablet(tablet =>
            {
                IBackupRestoreDeviceService service = tablet.BackupRestoreService(null, null);

                // The BackupList error is reported as a user cancel, not a generic failure.
                BackupRestoreException e = Assert.Throws<BackupRestoreException>(() => service.DeviceDatabases());
                Assert.Equal(BackupRestoreErrorCode.UserCancelledOperation, e.ErrorCode);
                Assert.Contains("Cancelled on the device", e.Message);
            });
        }

        private static void WithTablet(Action<QNXDeviceInternal> job)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the OS choose a free port; the probe is stopped so the HttpListener can
            // bind it.
            string address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            string root = Path.Combine(Path.GetTempPath(), "tablet-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            // The device entry's address is the listener's host and port, which is where the
            // tablet's CGI calls go.
            File.WriteAllText(Path.Combine(root, "device.xml"), "<device pin='3C4D5E6F' class='tablet' address='" + address + "'/>");
            Environment.SetEnvironmentVariable("NATIVEDEVICE_PATH", root);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://" + address);
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();

            EventAggregator events = new EventAggregator();
            // The module is built with the aggregator that the attach subscription below listens
            // on.
            new DeviceModule(new UnityContainer(), events);
            QNXDeviceInternal tablet = null;
            ManualResetEvent attached = new ManualResetEvent(false);
            // Subscribing before the monitor starts makes sure the attach event is not missed.
            events.GetEvent<DeviceAttachedEvent>().Subscribe(d => { tablet = d as QNXDeviceInternal; attached.Set(); });
            DeviceMonitorService monitor = new DeviceMonitorService();
            try
            {
                monitor.StartMonitor(IntPtr.Zero, null);
                // Fails after 20 seconds if no tablet is attached.
                Assert.True(attached.WaitOne(20000), "tablet not attached");
                job(tablet);
            }
            finally
            {
                monitor.Dispose();
                // Closing the listener ends Serve, and clearing the variable keeps later
                // native-device tests from seeing this folder.
                listener.Close();
                Environment.SetEnvironmentVariable("NATIVEDEVICE_PATH", null);
                Directory.Delete(root, true);
            }
        }
    }
}
