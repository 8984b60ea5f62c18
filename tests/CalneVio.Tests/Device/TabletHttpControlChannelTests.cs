/*
 * Runs WebClientTorroraTablet and MetadataCgiClient against FakeTablet, an HttpListener that
 * answers each request with what the test's reply function returns. FakeTablet also records the
 * method, path, body and session cookie of every request. Reply wraps content in a
 * TorroraTabletResponse element, though the discovery reply in the first test is sent without it.
 * The tests check the order of requests and the cookie, the error reply made from a failed HTTP
 * call, metadata streamed through MetadataResultReader, and another login after a failed one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CalneVio.Services.Device.HttpControlChannel;
using CalneVio.Services.QNXDevice.HttpControlChannel;
using Xunit;
using WebResultParser = CalneVio.Services.Device.HttpControlChannel.WebResultParser;

namespace CalneVio.Tests.Device
{
    /// <summary>
    /// The tablet's HTTP control channel against a tablet played by an HttpListener on 127.0.0.1.
    /// </summary>
    public class TabletHttpControlChannelTests
    {
        /// <summary>A tablet on a free loopback port: answers each cgi with the reply the test gives.</summary>
        private sealed class FakeTablet : IDisposable
        {
            /// <summary>
            /// Listens on the address chosen in the constructor; Dispose closes it, which ends
            /// Serve.
            /// </summary>
            private readonly HttpListener _listener = new HttpListener();
            private readonly Func<HttpListenerRequest, HttpListenerResponse, string> _reply;
            /// <summary>
            /// Written by the Serve thread under a lock on the list itself; the tests read it after
            /// their calls return.
            /// </summary>
            public readonly List<string> Requests = new List<string>();

            public FakeTablet(Func<HttpListenerRequest, HttpListenerResponse, string> reply)
            {
                // A TcpListener on port 0 gets a free port from the system and releases it again
                // so that HttpListener can take it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                HostAddress = "127.0.0.1:" + port + "/";
                _reply = reply;
                // HttpListener prefixes need the scheme and must end in a slash, which HostAddress
                // already does.
                _listener.Prefixes.Add("http://" + HostAddress);
                _listener.Start();
                // A background thread, so a listener thread still blocked in GetContext does not
                // keep the process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            /// <summary>The address handed to the client, as QNXDeviceInternal hands it the tablet's.</summary>
            public string HostAddress { get; private set; }

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is closed, and that ends the loop and
                    // the thread.
                    try { context = _listener.GetContext(); } catch (Exception) { return; }
                    // The body is read so it can be logged; for a GET it is empty, which leaves
                    // the trailing space seen in the expected entries.
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    Cookie auth = context.Request.Cookies["dtmauth"];
                    lock (Requests)
                    {
                        // Each entry is method, path with query, a space and the body, plus
                        // cookie=value when the dtmauth cookie was sent.
                        Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + body + (auth != null ? " cookie=" + auth.Value : ""));
                    }
                    string reply = _reply(context.Request, context.Response);
                    byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "");
                    context.Response.ContentType = "text/xml";
                    // A null reply from the test becomes an empty body with status 404; the error
                    // test uses this to make every call fail.
                    context.Response.StatusCode = reply == null ? 404 : 200;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        private static string Reply(string command, string content)
        {
            // For example, Reply("Auth", "<Status>Success</Status>") gives the XML declaration
            // followed by
            // <TorroraTabletResponse><Auth><Status>Success</Status></Auth></TorroraTabletResponse>.
            return "<?xml version=\"1.0\"?><TorroraTabletResponse><" + command + ">" + content + "</" + command + "></TorroraTabletResponse>";
        }

        [Fact]
        public void LogsInThenReadsDiscoveryAndDynamicPropertiesWithTheSessionCookie()
        {
            using (var tablet = new FakeTablet((request, response) =>
            {
                switch (request.Url.AbsolutePath)
                {
                    case "/login.cgi":
                        // The cookie set here is what the dynamic properties request must send
                        // back.
                        response.AppendCookie(new Cookie("dtmauth", "s1", "/"));
                        return Reply("Auth", "<Status>Success</Status>");
                    case "/discovery.cgi":
                        return "<device_characteristics><Status>Success</Status><PlatformVersion>2.1.0</PlatformVersion></device_characteristics>";
                    case "/dynamicProperties.cgi":
                        return Reply("GetDynamicProperties", "<Status>Success</Status><HasPower>true</HasPower>");
                }
                return null;
            }))
            {
                var client = new WebClientTorroraTablet(tablet.HostAddress);
                // The user and password given here appear as the login's form fields in the
                // expected log below.
                Assert.True(client.UpdateCredential("admin", "secret"));

                // In the expected log, the two calls passing true go out as POST, and the one
                // passing false goes out as a GET without the cookie.
                var login = client.SendCommand(CommandType.ValidatePassword, null, true);
                var discovery = client.SendCommand(CommandType.GetDiscoveryInfo, null, false);
                var properties = client.SendCommand(CommandType.GetDynamicProperties, null, true);

                string error = null;
                // The error string is passed by ref and must stay null while every node is found.
                Assert.Equal("Success", WebResultParser.GetNodeString(login, "Status", ref error));
                Assert.Equal("2.1.0", WebResultParser.GetNodeString(discovery, "PlatformVersion", ref error));
                Assert.Equal("true", WebResultParser.GetNodeString(properties, "HasPower", ref error));
                Assert.Null(error);
                // A node the reply lacks gives null and sets an error that names the node.
                Assert.Null(WebResultParser.GetNodeString(properties, "PlatformVersion", ref error));
                Assert.Contains("PlatformVersion", error);

                // Requests must appear in exactly this order. The dynamic properties body is the
                // command name, URL-encoded, used as both key and value.
                Assert.Equal(new[]
                {
                    "POST /login.cgi user=admin&passwd=secret",
                    "GET /discovery.cgi ",
                    "POST /dynamicProperties.cgi Get%20Dynamic%20Properties=Get%20Dynamic%20Properties cookie=s1",
                }, tablet.Requests);
            }
        }

        [Fact]
        public void AnHttpErrorBecomesAnErrorReplyWithTheWebExceptionCode()
        {
            // Every request is answered with 404.
            using (var tablet = new FakeTablet((request, response) => null))
            {
                var reply = new WebClientTorroraTablet(tablet.HostAddress).SendCommand(CommandType.GetDiscoveryInfo, null, false);

                string error = null;
                Assert.Equal("Error", WebResultParser.GetNodeString(reply, "Status", ref error));
                // The id must equal the numeric WebException code and the message must begin with
                // the [Desktop Error] marker, so a failed HTTP call still yields an ordinary XML
                // reply.
                Assert.Equal((int)ErrorCode.WebException, WebResultParser.ExtractXmlErrorId(reply));
                Assert.StartsWith("[Desktop Error]", WebResultParser.ExtractXmlErrorToTuple(reply).Item2);
            }
        }

        [Fact]
        public void MetadataClientReadsTheMetadataOfAReply()
        {
            // The JSON contains angle brackets, so it travels in a CDATA section and must come
            // back unchanged.
            const string Json = "[{\"fid\":7,\"name\":\"a <b> c.jpg\"}]";
            using (var tablet = new FakeTablet((request, response) =>
                request.Url.AbsolutePath == "/metadata.cgi" ? Reply("GetMetadata", "<Metadata><![CDATA[" + Json + "]]></Metadata>") : null))
            using (var client = new MetadataCgiClient(new WebClientTorroraTablet(tablet.HostAddress), c => { }))
            using (MetadataResultReader reader = client.GetPicturesMetadata(MetadataSource.SdCard))
            {
                Assert.True(reader.HasMetadata);
                var text = new StringBuilder();
                // The JSON is 32 characters long, so the 16-character buffer fills twice and a
                // third Read returns 0, which ends the loop.
                var buffer = new char[16];
                int read;
                while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    text.Append(buffer, 0, read);
                }
                Assert.Equal(Json, text.ToString());
                // Only one request is made, and its query carries the picture type, the sdcard
                // source and descending order.
                Assert.Equal("GET /metadata.cgi?type=picture&source=sdcard&order=desc ", Assert.Single(tablet.Requests));
            }
        }

        [Fact]
        public void MetadataClientLogsInAgainAfterAFailedLogin()
        {
            int logins = 0;
            // No tablet client is given; the login action throws a WebException on its first call
            // only.
            using (var client = new MetadataCgiClient(null, c => { if (++logins == 1) throw new WebException("unreachable"); }))
            {
                // The failed login makes the first call return false instead of throwing. The
                // second call tries again and succeeds, so the action runs twice.
                Assert.False(client.EnsureAuthenticated());
                Assert.True(client.EnsureAuthenticated());
                Assert.Equal(2, logins);
            }
        }
    }
}
