/*
 * Declares calls to a remote service by method name, returning the result as a stream, a
 * dictionary, a typed value, bytes or a string. Two overloads take optional ProxySettings, and the
 * stream variant also takes a sync flag that defaults to true.
 */
using Forguncy.Common;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace CommonUtilities
{
    public interface IServiceVisitor
    {
        Stream CallMethod(string methodName, byte[] byteArray);
        Dictionary<string, object> CallMethod(string methodName, object parameters);
        T CallMethod<T>(string methodName, object parameters);
        byte[] CallMethodToGetResultByteArray(string methodName, object parameters);
        Stream CallMethodToGetResultStream(string methodName, object parameters, ProxySettings proxySettings = null, bool sync = true);
        string CallMethodToGetResultString(string methodName, object parameters, ProxySettings proxySettings = null);
    }
}
