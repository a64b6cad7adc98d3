/*
 * Provides network helpers for hosting: deciding whether a request is local, building server URLs,
 * listing the URLs to listen on and checking which ports are taken. HttpHelper holds a replaceable
 * IHttpHelper instance, by default HttpHelperImp, along with the local-request checks.
 * HttpHelperImp builds every URL through GetServerUrl. Its listen lists depend on the platform,
 * the https scheme, whether the host is localhost and SystemUserHelper.IsAdmin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Microsoft.AspNetCore.Http;

namespace CommonUtilities
{
    public class HttpHelper
    {
        private static IHttpHelper _instance;
        /// <summary>
        /// HttpHelperImp is created lazily on the first read. The setter swaps in another
        /// implementation, and setting null makes the next read create a new default.
        /// </summary>
        public static IHttpHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new HttpHelperImp();
                }
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }

        /// <summary>
        /// 当请求为 本地 网络请求，则允许进行访问,本地网络请求为，127.0.0.1 或者 localhost
        /// </summary>
        public static bool IsLocalRequest(HttpContext context)
        {
            // A missing remote or local address is passed on as null, and a null remote address
            // makes the request non-local.
            return IsLocalRequest(context.Connection.RemoteIpAddress?.ToString(), context.Connection.LocalIpAddress?.ToString());
        }

        /// <summary>
        /// 当请求为 本地 网络请求，则允许进行访问,本地网络请求为，127.0.0.1 或者 localhost
        /// </summary>
        /// <param name="remoteAddress">来自某处的到本地的请求 地址</param>
        /// <param name="localAddress">到达本地的网络地址</param>
        public static bool IsLocalRequest(string remoteAddress, string localAddress)
        {
            TraceHelper.Write("remoteAddress=====>" + remoteAddress + ":localAddress=====>" + localAddress + " " );
            if (string.IsNullOrEmpty(remoteAddress))
            {
                return false;
            }

            if (remoteAddress == "127.0.0.1" || remoteAddress == "::1" || (remoteAddress.StartsWith("::") && remoteAddress.Contains("127.0.")))
            {
                return true;
            }

            // Otherwise a request counts as local only when it arrives from the same address it
            // reached, as when the machine calls itself through its own network address.
            return remoteAddress == localAddress;
        }


    }

    class HttpHelperImp : IHttpHelper
    {
        public bool IsAdmin()
        {
            return SystemUserHelper.IsAdmin;
        }

        public string GetServerUrl(string hostName, string appName, int portNumber, bool https = false)
        {
            if (hostName == null)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(appName))
            {
                if (!appName.StartsWith("/"))
                {
                    appName = "/" + appName;
                }
            }

            // Default ports are dropped: 80 for http and 443 for https. Any other pairing keeps
            // the port, so 443 over http still gives :443.
            string port = ":" + portNumber.ToString();
            if (portNumber == 80 && https == false)
            {
                port = "";
            }
            if (portNumber == 443 && https == true)
            {
                port = "";
            }
            string httpStr = "http://";
            if (https)
            {
                httpStr = "https://";
            }
            if (!hostName.StartsWith(httpStr))
            {
                hostName = httpStr + hostName;
            }
            return hostName + port + appName;
        }

        public string GetLocalServerUrl(string appName, int portNumber, bool https = false, bool useLocalhostKeyword = false)
        {
            string hostName = useLocalhostKeyword ? "localhost" : Dns.GetHostName();
            return GetServerUrl(hostName, appName, portNumber, https);
        }

        public List<string> GetUrlList(string url, bool safe)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return GetUrlListLinux(url);
            }

            List<string> result = new List<string>();
            try
            {
                Uri uri = new Uri(url);
                string hostStr = uri.Host.ToLowerInvariant();

                // The scheme test is a case-sensitive prefix check on the trimmed text. appName
                // takes the URL path, which is "/" when the URL has none.
                bool https = url.Trim().StartsWith("https://");
                string appName = uri.LocalPath;

                // For https, a single wildcard URL is returned, whatever the host or rights.
                if (https)
                {
                    result.Add(GetServerUrl("*", appName, uri.Port, https));
                    return result;
                }

                result.Add(GetServerUrl("localhost", appName, uri.Port));

                if (hostStr != "localhost" && IsAdmin())
                {
                    result.Add(GetServerUrl("127.0.0.1", appName, uri.Port));
                    result.Add(GetLocalServerUrl(appName, uri.Port));

                    if (!safe)
                    {
                        if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
                        {
                            var ips = GetLocalIps();

                            foreach (var ip in ips)
                            {
                                // An address gets its own URL only when it is neither loopback nor
                                // one of the listed IPv6 kinds and is four bytes long, that is,
                                // IPv4.
                                if (ip.IsIPv6LinkLocal || ip.IsIPv6Multicast || ip.IsIPv6SiteLocal || ip.IsIPv6Teredo || IPAddress.IsLoopback(ip))
                                {
                                    continue;
                                }
                                else
                                {
                                    if (ip.GetAddressBytes() != null && ip.GetAddressBytes().Length == 4)
                                    {
                                        result.Add(GetServerUrl(ip.ToString(), appName, uri.Port));
                                    }
                                }
                            }
                        }
                        else
                        {
                            result.Add(GetServerUrl("*", appName, uri.Port, https));
                        }
                    }
                }
            }
            catch
            {
                // Any failure, such as a malformed URL or a DNS error, discards the partial
                // results and falls back to the given URL alone.
                result.Clear();
                result.Add(url);
            }
            return result;
        }

        public List<string> GetUrlListLinux(string url)
        {
            List<string> result = new List<string>();
            try
            {
                Uri uri = new Uri(url);
                string hostStr = uri.Host.ToLowerInvariant();

                bool https = url.Trim().StartsWith("https://");

                if (https)
                {
                    // Every URL here is built with an empty appName, so the path of the input is
                    // dropped.
                    result.Add(GetServerUrl("*", "", uri.Port, https));
                    return result;
                }

                if (hostStr == "localhost")
                {
                    result.Add(GetServerUrl("localhost", "", uri.Port));
                }

                // An admin with a host other than localhost gets only the wildcard. A non-admin
                // with such a host adds nothing here and falls through to the original URL below.
                if (hostStr != "localhost" && IsAdmin())
                {
                    result.Add(GetServerUrl("*", "", uri.Port, https));
                    return result;
                }
            }
            catch
            {
                result.Clear();
                result.Add(url);
            }

            if (result.Count == 0)
            {
                result.Add(url);
            }
            return result;
        }

        public IPAddress[] GetLocalIps()
        {
            // Returns every address that DNS resolves for the machine's own name, IPv4 and IPv6
            // alike.
            IPHostEntry ipHost = Dns.GetHostEntry(Dns.GetHostName());
            return ipHost.AddressList;
        }

        public bool PortIsUserd(int port)
        {
            var usedPorts = GetAllUserdPorts();
            // A port counts as used when any TCP or UDP listener, or any TCP connection, has it as
            // its local port.
            return usedPorts.IndexOf(port) != -1;
        }

        public bool PortCanBeUse(int websitePort)
        {
            System.Net.HttpListener httpListener = new System.Net.HttpListener();
            try
            {
                // The port counts as free only if an HttpListener can start on it; any exception
                // from Add or Start returns false.
                httpListener.Prefixes.Add(string.Format("http://localhost:{0}/", websitePort));
                httpListener.Start();
            }
            catch
            {
                return false;
            }
            finally
            {
                // Mono's Dispose after a failed Start binds the port again and throws; ignore it.
                try
                {
                    if (httpListener.IsListening)
                    {
                        httpListener.Close();
                    }

                    ((IDisposable)httpListener).Dispose();
                }
                catch
                {
                }
            }

            // Reached only when Start succeeded. The finally block has already closed the
            // listener, so the port is released before the caller uses it.
            return true;
        }

        public IList<int> GetAllUserdPorts()
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipsTCP = ipGlobalProperties.GetActiveTcpListeners(); //获得TCP监听的IP和端口   
            IPEndPoint[] ipsUDP = ipGlobalProperties.GetActiveUdpListeners(); //获得UDP监听的IP和端口   
            TcpConnectionInformation[] tcpConnectionInfos = ipGlobalProperties.GetActiveTcpConnections();
            // The list can hold the same port several times, since a port can be both listened on
            // and used by connections.
            IList<int> allports = new List<int>();
            foreach (IPEndPoint endPoint in ipsTCP)
                allports.Add(endPoint.Port);
            foreach (IPEndPoint endPoint in ipsUDP)
                allports.Add(endPoint.Port);
            foreach (TcpConnectionInformation information in tcpConnectionInfos)
                allports.Add(information.LocalEndPoint.Port);

            return allports;
        }

        public string GetMessageHtml(string message)
        {
            string messageHtmlTemplate = "<!DOCTYPE html>\r\n<head>\r\n    <meta charset=\"utf-8\" />\r\n</head>\r\n<body>\r\n<p>{0}<p>\r\n</body>\r\n</html>\r\n";
            // Line breaks become <br> before the message fills the template's single {0}; a null
            // message throws.
            message = message.Replace("\r\n", "<br>");
            return string.Format(messageHtmlTemplate, message);
        }
    }
}
