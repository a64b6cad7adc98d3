/*
 * Declares host and URL helpers: listing used ports and local IP addresses, building local or
 * host-based server URLs with optional HTTPS, wrapping a message as HTML, expanding a URL into a
 * list, and checking admin rights and port availability.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;

namespace CommonUtilities
{
    public interface IHttpHelper
    {
        IList<int> GetAllUserdPorts();
        IPAddress[] GetLocalIps();
        string GetLocalServerUrl(string appName, int portNumber, bool https = false, bool useLocalhostKeyword = false);
        string GetMessageHtml(string message);
        string GetServerUrl(string hostName, string appName, int portNumber, bool https = false);
        List<string> GetUrlList(string url, bool safe);
        bool IsAdmin();
        bool PortIsUserd(int port);
        bool PortCanBeUse(int websitePort);
    }
}
