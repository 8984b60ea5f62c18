/*
 * Checks DataUploader against a local HttpListener on a free loopback port. One upload of a
 * two-table DataSet must arrive as a POST with a pipe-delimited body, and a second upload answered
 * with status 500 must throw WebException. Each server side runs as a task so that Upload can
 * block on its request.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CalneVio.Services.Logging;
using Xunit;

namespace CalneVio.Tests.Logging
{
    public class DataUploaderTests
    {
        [Fact]
        public void UploadPostsTheDataSetAsPipeDelimitedText()
        {
            var table = new DataTable("Usage");
            table.Columns.Add("Pin");
            table.Columns.Add("Count", typeof(int));
            table.Rows.Add("2A|B", 3);
            var other = new DataTable("Sync");
            other.Columns.Add("A");
            other.Columns.Add("B");
            other.Columns.Add("C");
            other.Columns.Add("When", typeof(DateTime));
            other.Rows.Add("x", "y", "z", new DateTime(2010, 3, 4, 5, 6, 7));
            var data = new DataSet();
            data.Tables.Add(table);
            data.Tables.Add(other);

            // Binding to port 0 lets the system pick a free port, which is read and released so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var url = string.Format("http://127.0.0.1:{0}/usage/", port);

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var received = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        // The method is put in front of the body so one string checks both.
                        body = context.Request.HttpMethod + "\n" + reader.ReadToEnd();
                    }
                    context.Response.Close();
                    return body;
                });

                Assert.True(new DataUploader(new[] { url }).Upload(data));
                // The ten-second wait makes a request that never arrives fail the test instead of
                // hanging it.
                Assert.True(received.Wait(10000));

                var nl = Environment.NewLine;
                // Each table gives a Batch|name|1| line, its column names, then its rows, each
                // ending in the platform newline. A | inside a value becomes !, so 2A|B is sent as
                // 2A!B, and the DateTime is written in ISO form. The two-column Usage lines are
                // padded with empty fields to four, the same count as the Sync lines.
                Assert.Equal("POST\n" +
                             "Batch|Usage|1|" + nl + "Pin|Count||" + nl + "2A!B|3||" + nl +
                             "Batch|Sync|1|" + nl + "A|B|C|When" + nl + "x|y|z|2010-03-04T05:06:07" + nl,
                             received.Result);

                var rejected = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                });
                // A 500 answer surfaces as the WebException thrown by the request, not as a false
                // result.
                Assert.Throws<WebException>(() => new DataUploader(new[] { url }).Upload(data));
                Assert.True(rejected.Wait(10000));
            }
        }
    }
}
