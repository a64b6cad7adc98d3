/*
 * Carries page authorization data: role names, page nodes, authorization entries keyed by string
 * and the authentication mode.
 */
using System.Collections.Generic;

namespace CommonUtilities.Configuration
{
    public class PageAuthorizeInfo
    {
        public string[] Roles { get; set; }
        public PageNodeInfo[] Pages { get; set; }
        public Dictionary<string, AuthorizeInfo> AuthorizeInfo { get; set; }
        public string AuthenticationMode { get; set; }
    }
}
