/*
 * Tests ServiceVisitor, a client that posts a method call as JSON to a base URL and hands back the
 * reply as a dictionary, a typed object, a string, bytes or a stream. Most tests talk to a Python
 * stub server that RemoteServiceFixture starts once for the class and stops when the class is
 * done; the assertions show its replies echo the called method and the parameters. The
 * fire-and-forget test uses a bare TcpListener instead, so it can inspect the raw request. The
 * class is in ProcessStateCollection, and the mock test swaps the process-wide visitor factory and
 * restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xunit;

namespace CommonUtilities.Tests
{
    /// <summary>
    /// Starts the stub script with the argument 0 and parses the first line it prints as the port
    /// for Url.
    /// </summary>
    public sealed class RemoteServiceFixture : IDisposable
    {
        private readonly Process _process;

        public RemoteServiceFixture()
        {
            var script = Path.Combine(RepoRoot, "stubs", "remote-service", "remote_service.py");
            _process = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // ReadLine blocks until the stub prints, so Url is only set once the server has
            // written its port.
            Url = "http://127.0.0.1:" + int.Parse(_process.StandardOutput.ReadLine());
        }

        /// <summary>
        /// Walks up from the test output folder until it reaches one that contains a stubs
        /// directory.
        /// </summary>
        public static string RepoRoot
        {
            get
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "stubs")))
                {
                    // Trimming the trailing separator first makes GetDirectoryName return the
                    // parent instead of the same folder.
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                }
                return dir;
            }
        }

        public string Url { get; }

        public void Dispose()
        {
            // Kill and then WaitForExit, so the process has ended before its handle is released.
            _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }

    [Collection(ProcessStateCollection.Name)]
    public class ServiceVisitorTests : IClassFixture<RemoteServiceFixture>
    {
        private readonly string _url;

        public ServiceVisitorTests(RemoteServiceFixture server)
        {
            _url = server.Url;
        }

        /// <summary>
        /// Typed view of the stub's echo reply: the called method and the Name parameter.
        /// </summary>
        public class Reply
        {
            public string Method { get; set; }
            public string Name { get; set; }
        }

        [Fact]
        public void CallMethod_PostsJsonAndReadsTheReply()
        {
            var visitor = ServiceVisitor.CreateServiceVisitor(_url);

            // The anonymous object's properties come back under the same keys; Json.NET reads the
            // integer 2 as a long, hence 2L.
            var result = visitor.CallMethod("GetUser", new { Name = "Ann", Count = 2 });

            Assert.Equal("GetUser", result["Method"]);
            Assert.Equal("Ann", result["Name"]);
            Assert.Equal(2L, result["Count"]);
            Assert.Equal("Typed", visitor.CallMethod<Reply>("Typed", new Reply { Name = "Bo" }).Method);
        }

        [Fact]
        public async Task ResultStringAndBytes_SendAStringParameterAsIs()
        {
            // A base URL ending in a slash is expected to work the same as one without.
            var visitor = ServiceVisitor.CreateServiceVisitor(_url + "/");

            // A string parameter is sent as it is, not JSON-encoded again, so the stub echoes the
            // same array text.
            Assert.Equal("[1,2]", visitor.CallMethodToGetResultString("List", "[1,2]"));
            var bytes = visitor.CallMethodToGetResultByteArray("Bytes", "{\"Name\":\"Cy\"}");
            var reply = JsonConvert.DeserializeObject<Reply>(Encoding.UTF8.GetString(bytes));
            Assert.Equal("Bytes", reply.Method);
            Assert.Equal("Cy", reply.Name);

            // Four calls in a row on a background task; racing them against a 30-second delay
            // turns a hang into a failed assertion, and each three-byte body such as [0] comes
            // back unchanged.
            var repeated = Task.Run(() => Enumerable.Range(0, 4).Select(i => visitor.CallMethodToGetResultByteArray("Bytes", "[" + i + "]").Length).ToList());
            Assert.Same(repeated, await Task.WhenAny(repeated, Task.Delay(30000)));
            Assert.Equal(new[] { 3, 3, 3, 3 }, await repeated);
        }

        [Fact]
        public void RawByteOverload_ReturnsTheResponseStream()
        {
            var visitor = ServiceVisitor.CreateServiceVisitor(_url);

            // A byte array goes out as the raw body and the reply comes back as a stream, which
            // the caller disposes.
            using (var stream = visitor.CallMethod("Raw", new byte[] { 0, 1, 255 }))
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                Assert.Equal(new byte[] { 0, 1, 255 }, ms.ToArray());
            }
        }

        [Fact]
        public void ServerError_Throws()
        {
            // The stub answers Fail with HTTP 500, which surfaces as a WebException carrying the
            // response.
            var ex = Assert.Throws<WebException>(() => ServiceVisitor.CreateServiceVisitor(_url).CallMethod("Fail", new { }));

            Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)ex.Response).StatusCode);
            // The error response is disposed so its connection is released.
            ex.Response.Dispose();
        }

        [Fact]
        public void ProxySettings_RouteTheCallOnlyWhenEnabled()
        {
            var port = new Uri(_url).Port;
            // The proxy points at the stub itself, so a call to the unresolvable .invalid host can
            // only succeed by going through the proxy.
            var proxy = new ProxySettings { EnableProxy = true, ServerName = "127.0.0.1", Port = port, UserName = "u", Password = "p" };

            var viaProxy = ServiceVisitor.CreateServiceVisitor("http://service.invalid").CallMethodToGetResultString("Proxied", new { }, proxy);
            Assert.Equal("Proxied", JsonConvert.DeserializeObject<Reply>(viaProxy).Method);

            // With the proxy turned off the unusable proxy host is ignored and the call goes
            // straight to the stub.
            proxy.EnableProxy = false;
            proxy.ServerName = "service.invalid";
            var direct = ServiceVisitor.CreateServiceVisitor(_url).CallMethodToGetResultString("Direct", new { }, proxy);
            Assert.Equal("Direct", JsonConvert.DeserializeObject<Reply>(direct).Method);

            proxy.EnableProxy = true;
            proxy.Port = null;
            // An enabled proxy with no port is expected to throw InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => ServiceVisitor.CreateServiceVisitor(_url).CallMethodToGetResultString("NoPort", new { }, proxy));
        }

        [Fact]
        public void FireAndForget_SendsTheRequestAndReturnsNull()
        {
            // Port 0 lets the OS pick a free port; the listener never answers, so the call must
            // return without waiting for a reply.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

                // The final false selects fire-and-forget, which returns null instead of a stream.
                Assert.Null(ServiceVisitor.CreateServiceVisitor(url).CallMethodToGetResultStream("Notify", new { Name = "Di" }, null, false));

                // Poll takes microseconds, so this waits up to ten seconds for a pending
                // connection.
                Assert.True(listener.Server.Poll(10000000, SelectMode.SelectRead));
                using (var client = listener.AcceptTcpClient())
                {
                    client.ReceiveTimeout = 10000;
                    var received = new StringBuilder();
                    var buffer = new byte[4096];
                    // Headers and body may arrive in separate reads, so it reads until the JSON
                    // body is seen; a zero count means the client closed early and fails the test.
                    while (!received.ToString().Contains("{\"Name\":\"Di\"}"))
                    {
                        var count = client.GetStream().Read(buffer, 0, buffer.Length);
                        Assert.NotEqual(0, count);
                        received.Append(Encoding.UTF8.GetString(buffer, 0, count));
                    }
                    // The method name becomes the path of a POST request.
                    Assert.StartsWith("POST /Notify HTTP/1.1", received.ToString());
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void FireAndForget_FreesTheConnectionForLaterCalls()
        {
            var visitor = ServiceVisitor.CreateServiceVisitor(_url);
            // Two fire-and-forget calls, the second to the failing method, must not keep
            // connections busy: the normal call after them is expected to finish within 30
            // seconds.
            Assert.Null(visitor.CallMethodToGetResultStream("A", new { Name = "Ed" }, null, false));
            Assert.Null(visitor.CallMethodToGetResultStream("Fail", new { }, null, false));

            var call = Task.Run(() => visitor.CallMethod("C", new { Name = "Ed" }));

            Assert.True(call.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal("C", call.Result["Method"]);
        }

        [Fact]
        public void MockServiceVisitor_ReplacesTheFactoryUntilReset()
        {
            string requested = null;
            try
            {
                // The replacement factory records the base URL passed to CreateServiceVisitor and
                // returns a real visitor aimed at the stub.
                ServiceVisitor.MockServiceVisitor(baseUrl =>
                {
                    requested = baseUrl;
                    return new ServiceVisitorImp(_url);
                });

                var result = ServiceVisitor.CreateServiceVisitor("http://service.invalid/app").CallMethod("Mocked", new { });

                Assert.Equal("http://service.invalid/app", requested);
                Assert.Equal("Mocked", result["Method"]);
            }
            finally
            {
                // Passing null restores the normal factory; doing it in finally keeps a failed
                // assertion from leaving the mock in place for later tests.
                ServiceVisitor.MockServiceVisitor(null);
            }

            requested = null;
            // After the reset a real ServiceVisitorImp is created and the mock factory is not
            // called.
            Assert.IsType<ServiceVisitorImp>(ServiceVisitor.CreateServiceVisitor(_url));
            Assert.Null(requested);
        }
    }
}
