/*
 * Runs HttpWebClient against a one-shot HttpListener on a loopback port. Each test captures the
 * request headers the client sent and checks the body it read. The tests cover browser-like
 * headers, cookies and the TLS setting, an unfollowed redirect, and gzip decoding.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using libmpv.HttpWeb;
using Xunit;

namespace Tests
{
    public class HttpWebClientTests
    {
        /// <summary>
        /// Serves one request on 127.0.0.1 with the given answer and returns the request's headers
        /// </summary>
        private static async Task<WebHeaderCollection> ServeOnce(HttpWebClient client, Action<HttpListenerResponse> respond, Action<string> checkBody)
        {
            // The port is looked up first so the listener prefix and the request URL agree.
            var port = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // The download starts before the context is awaited; it runs through Task.Run so
                // its blocking call cannot hold up the listener.
                var body = Task.Run(() => client.DownloadString(new Uri($"http://127.0.0.1:{port}/video")));
                var context = await listener.GetContextAsync();
                // Headers are copied before the response closes the exchange.
                var headers = new WebHeaderCollection { context.Request.Headers };
                respond(context.Response);
                // Closing ends the response; the download's task completes only after this, so the
                // body is awaited afterwards.
                context.Response.Close();
                checkBody(await body);
                return headers;
            }
        }

        private static int FreePort()
        {
            // Port 0 makes the system pick an unused port, which is read back and released for
            // HttpListener to take.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }

        [Fact]
        public async Task DownloadSendsBrowserSettings()
        {
            var client = new HttpWebClient { UserAgent = "TestAgent/1.0", Referer = "http://127.0.0.1/start" };
            client.AddCookie(new Cookie("session", "abc", "/", "127.0.0.1"));

            var headers = await ServeOnce(client, response =>
            {
                var bytes = Encoding.UTF8.GetBytes("ok");
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }, body => Assert.Equal("ok", body));

            Assert.Equal("TestAgent/1.0", headers["User-Agent"]);
            Assert.Equal("http://127.0.0.1/start", headers["Referer"]);
            // The Accept header must equal whatever default the client holds.
            Assert.Equal(client.Accept, headers["Accept"]);
            Assert.Equal("session=abc", headers["Cookie"]);
            // A process-wide setting, read after a download has run.
            Assert.Equal(SecurityProtocolType.Tls12, ServicePointManager.SecurityProtocol);
        }

        [Fact]
        public async Task RedirectIsNotFollowedByDefault()
        {
            await ServeOnce(new HttpWebClient(), response =>
            {
                // The 3xx answer's own body comes back, showing the Location is not followed.
                response.Redirect("/moved");
                var bytes = Encoding.UTF8.GetBytes("redirect");
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }, body => Assert.Equal("redirect", body));
        }

        [Fact]
        public async Task GzipBodyIsDecompressedWhenAsked()
        {
            var client = new HttpWebClient { AutomaticDecompression = true };

            var headers = await ServeOnce(client, response =>
            {
                var packed = new MemoryStream();
                // Disposing the GZipStream writes the gzip trailer before the bytes are copied
                // out.
                using (var gzip = new GZipStream(packed, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes("unpacked text");
                    gzip.Write(bytes, 0, bytes.Length);
                }
                response.AddHeader("Content-Encoding", "gzip");
                var data = packed.ToArray();
                response.OutputStream.Write(data, 0, data.Length);
            }, body => Assert.Equal("unpacked text", body));

            // Turning on decompression must also advertise gzip in the request.
            Assert.Contains("gzip", headers["Accept-Encoding"]);
        }
    }
}
