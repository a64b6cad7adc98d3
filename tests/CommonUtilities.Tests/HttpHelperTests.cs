/*
 * Tests HttpHelper: detecting local requests from connection addresses, building server and listen
 * URLs, checking ports against a live listener, and wrapping messages in HTML. Context and
 * Connection are minimal subclasses that carry only the two IP addresses. Every other HttpContext
 * feature throws, so IsLocalRequest fails loudly if it reaches beyond the connection. Tests that
 * replace HttpHelper.Instance or SystemUserHelper.IsAdmin restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Xunit;

namespace CommonUtilities.Tests
{
    [Collection(ProcessStateCollection.Name)]
    public class HttpHelperTests
    {
        /// <summary>
        /// A null remote address is not local even when the local address is loopback. IPv4, IPv6
        /// and IPv4-mapped loopback remotes count as local. A remote equal to the machine's own
        /// address also counts, while any other remote does not.
        /// </summary>
        [Theory]
        [InlineData(null, "127.0.0.1", false)]
        [InlineData("127.0.0.1", null, true)]
        [InlineData("::1", null, true)]
        [InlineData("::ffff:127.0.0.1", null, true)]
        [InlineData("own", "own", true)]
        [InlineData("198.51.100.7", "own", false)]
        public void IsLocalRequest_AcceptsLoopbackAndTheMachinesOwnAddress(string remote, string local, bool expected)
        {
            // Picks the first non-loopback IPv4 address of this machine. If none exists, a fixed
            // address is used so the "own" rows still pass matching remote and local values.
            var own = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))
                ?? IPAddress.Parse("203.0.113.5");
            // "own" maps to that address and null stays null, so the same data rows can describe
            // both kinds of case.
            var context = new Context(remote == "own" ? own : remote == null ? null : IPAddress.Parse(remote), local == "own" ? own : local == null ? null : IPAddress.Parse(local));

            Assert.Equal(expected, HttpHelper.IsLocalRequest(context));
        }

        [Theory]
        [InlineData("host", "app", 8080, false, "http://host:8080/app")]
        [InlineData("host", "/app", 80, false, "http://host/app")]
        [InlineData("host", null, 443, false, "http://host:443")]
        [InlineData("https://host", "", 443, true, "https://host")]
        [InlineData("host", "app", 80, true, "https://host:80/app")]
        [InlineData(null, "app", 80, false, null)]
        public void GetServerUrl_AddsSchemeSlashAndNonDefaultPort(string host, string app, int port, bool https, string expected)
        {
            Assert.Equal(expected, HttpHelper.Instance.GetServerUrl(host, app, port, https));
        }

        [Fact]
        public void Instance_RebuiltAfterNull_AndLocalServerUrlUsesHostName()
        {
            var saved = HttpHelper.Instance;
            try
            {
                // Reading Instance after null was assigned is expected to build a new helper, not
                // return null.
                HttpHelper.Instance = null;
                var helper = HttpHelper.Instance;

                // With the last argument true the URL uses localhost, otherwise the DNS host name.
                Assert.Equal("http://localhost:5000/app", helper.GetLocalServerUrl("app", 5000, false, true));
                Assert.Equal("https://" + Dns.GetHostName() + ":5000/app", helper.GetLocalServerUrl("app", 5000, true));
            }
            finally
            {
                HttpHelper.Instance = saved;
            }
        }

        [Fact]
        public void GetUrlList_OnLinuxBindsRootAndWildcardOnlyForAdmin()
        {
            var helper = HttpHelper.Instance;
            var saved = SystemUserHelper.IsAdmin;
            try
            {
                SystemUserHelper.IsAdmin = false;
                // With the second argument true, an https URL binds the wildcard host on its port
                // with no path, while localhost is kept. With it false, a non-admin gets the URL
                // unchanged, and text that is not a URL comes back as is.
                Assert.Equal(new List<string> { "https://*:8443" }, helper.GetUrlList("https://host:8443/app", true));
                Assert.Equal(new List<string> { "http://localhost:8080" }, helper.GetUrlList("http://localhost:8080/app", true));
                Assert.Equal(new List<string> { "http://host:8080/app" }, helper.GetUrlList("http://host:8080/app", false));
                Assert.Equal(new List<string> { "not a url" }, helper.GetUrlList("not a url", false));

                SystemUserHelper.IsAdmin = true;
                // Admins get the wildcard binding even with the second argument false.
                Assert.Equal(new List<string> { "http://*:8080" }, helper.GetUrlList("http://host:8080/app", false));
            }
            finally
            {
                SystemUserHelper.IsAdmin = saved;
            }
        }

        [Fact]
        public void PortChecks_SeeAnOpenListener()
        {
            // Port 0 makes the OS pick a free port, which is then read back from the endpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.True(HttpHelper.Instance.PortIsUserd(port));
                Assert.False(HttpHelper.Instance.PortCanBeUse(port));
            }
            finally
            {
                listener.Stop();
            }

            // Once the listener stops, both checks flip. The repeated PortIsUserd call shows
            // PortCanBeUse left nothing bound to the port.
            Assert.False(HttpHelper.Instance.PortIsUserd(port));
            Assert.True(HttpHelper.Instance.PortCanBeUse(port));
            Assert.False(HttpHelper.Instance.PortIsUserd(port));
        }

        [Fact]
        public void GetMessageHtml_TurnsCrLfIntoBreaks()
        {
            var html = HttpHelper.Instance.GetMessageHtml("a\r\nb\nc <i>");

            Assert.StartsWith("<!DOCTYPE html>", html);
            // Only "\r\n" becomes <br>. The lone "\n" and the "<i>" pass through unchanged,
            // wrapped between <p> tags inside body.
            Assert.Contains("<body>\r\n<p>a<br>b\nc <i><p>\r\n</body>", html);
        }

        /// <summary>
        /// Supplies only the connection addresses that IsLocalRequest needs. Settable members are
        /// plain auto-properties, and the feature getters throw.
        /// </summary>
        private sealed class Context : HttpContext
        {
            private readonly Connection _connection = new Connection();

            public Context(IPAddress remote, IPAddress local)
            {
                _connection.RemoteIpAddress = remote;
                _connection.LocalIpAddress = local;
            }

            public override ConnectionInfo Connection => _connection;
            public override IFeatureCollection Features => throw new NotSupportedException();
            public override HttpRequest Request => throw new NotSupportedException();
            public override HttpResponse Response => throw new NotSupportedException();
            public override WebSocketManager WebSockets => throw new NotSupportedException();
            [Obsolete]
            public override Microsoft.AspNetCore.Http.Authentication.AuthenticationManager Authentication => throw new NotSupportedException();
            public override ClaimsPrincipal User { get; set; }
            public override IDictionary<object, object> Items { get; set; }
            public override IServiceProvider RequestServices { get; set; }
            public override CancellationToken RequestAborted { get; set; }
            public override string TraceIdentifier { get; set; }
            public override ISession Session { get; set; }
            public override void Abort()
            {
            }
        }

        private sealed class Connection : ConnectionInfo
        {
            public override string Id { get; set; }
            public override IPAddress RemoteIpAddress { get; set; }
            public override int RemotePort { get; set; }
            public override IPAddress LocalIpAddress { get; set; }
            public override int LocalPort { get; set; }
            public override X509Certificate2 ClientCertificate { get; set; }
            /// <summary>
            /// Returns the stored certificate, which stays null unless a test sets it.
            /// </summary>
            public override Task<X509Certificate2> GetClientCertificateAsync(CancellationToken cancellationToken = default) => Task.FromResult(ClientCertificate);
        }
    }
}
