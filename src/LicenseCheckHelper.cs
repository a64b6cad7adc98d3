/*
 * Two internal contracts: one activates and deactivates a license from a data dictionary through
 * the given proxy settings, returning ActiveResult. The other checks a password for a user name,
 * with a willIgnoreEmpty flag.
 */
using CommonUtilities;
using Forguncy.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace CommonUtilities
{
    internal interface ILicenseActiveServer
    {
        ActiveResult Active(Dictionary<string, object> data, ProxySettings proxySettings);
        ActiveResult Deactive(Dictionary<string, object> data, ProxySettings proxySettings);
    }

    internal interface IPasswordChecker
    {
        ResultData Check(string password, string username, bool willIgnoreEmpty);
    }
}
