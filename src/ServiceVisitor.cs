/*
 * Posts JSON to named methods under a base URL and returns the reply as a stream, string, byte
 * array or deserialized object. ServiceVisitor is the factory: it returns a ServiceVisitorImp
 * unless a creation function was registered through MockServiceVisitor, which then serves every
 * later call until it is replaced. The string, byte-array and typed calls all go through
 * CallMethodToGetResultStream, which builds the request, writes the body and returns the response
 * stream. The byte-array overload of CallMethod sends raw bytes on its own path.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CommonUtilities
{
    public class ServiceVisitor
    {
        /// <summary>
        /// Static, so it is shared by all callers; setting it back to null restores the real
        /// implementation.
        /// </summary>
        static Func<string, IServiceVisitor> _mockCreateFun;

        public static void MockServiceVisitor(Func<string, IServiceVisitor> mockCreateFun)
        {
            _mockCreateFun = mockCreateFun;
        }

        public static IServiceVisitor CreateServiceVisitor(string baseUrl)
        {
            if (_mockCreateFun == null)
            {
                return new ServiceVisitorImp(baseUrl);
            }
            else
            {
                return _mockCreateFun(baseUrl);
            }
        }
    }

    public class ServiceVisitorImp : IServiceVisitor
    {
        string _baseUrl;

        public ServiceVisitorImp(string baseUrl)
        {
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            _baseUrl = baseUrl;
        }

        /// <summary>
        /// 获取返回结果的字符串形式
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public string CallMethodToGetResultString(string methodName, object parameters, ProxySettings proxySettings = null)
        {
            var stream = CallMethodToGetResultStream(methodName, parameters, proxySettings);
            // Disposing the reader also disposes the response stream it wraps.
            using (var sr = new StreamReader(stream))
            {
                return sr.ReadToEnd();
            }
        }

        public byte[] CallMethodToGetResultByteArray(string methodName, object parameters)
        {
            using (var stream = CallMethodToGetResultStream(methodName, parameters))
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public Stream CallMethodToGetResultStream(string methodName, object parameters, ProxySettings proxySettings = null, bool sync = true)
        {
            // This setting is process-wide, so it applies to every later request in the process,
            // not only to this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

            var request = WebRequest.Create(_baseUrl + methodName) as HttpWebRequest;
            // The server certificate is accepted only when the TLS check reports no policy error;
            // any error makes the request fail.
            request.ServerCertificateValidationCallback += (object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error) =>
            {
                return error == SslPolicyErrors.None;
            };
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            request.Accept = "application/json";

            if (proxySettings?.EnableProxy == true)
            {
                // Port.Value throws when the proxy is enabled without a port.
                var webProxy = new WebProxy(proxySettings.ServerName, proxySettings.Port.Value);
                if (proxySettings.UseDefaultCredentials)
                {
                    webProxy.Credentials = CredentialCache.DefaultCredentials;
                }
                else
                {
                    webProxy.Credentials = new NetworkCredential(proxySettings.UserName, proxySettings.Password);
                }
                request.Proxy = webProxy;
            }

            string requestContent;
            // A string is sent as is and is expected to hold JSON already; anything else is
            // serialized by Json.NET, so a null parameter becomes the text "null".
            if (parameters is string)
            {
                requestContent = (string)parameters;
            }
            else
            {
                requestContent = JsonConvert.SerializeObject(parameters);
            }
            var byteArray = Encoding.UTF8.GetBytes(requestContent);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(byteArray, 0, byteArray.Length);
            }

            if (sync)
            {
                var response = request.GetResponse() as HttpWebResponse;
                // The caller owns the returned stream and must dispose it to release the
                // connection.
                CheckResponse(response);
                return response.GetResponseStream();
            }
            else
            {
                // Fire-and-forget: the callback ends and closes the response, so its connection is
                // freed, and ignores any failure; the caller receives null, so callers must not read
                // from the result.
                request.BeginGetResponse((r) =>
                {
                    try
                    {
                        request.EndGetResponse(r).Close();
                    }
                    catch (WebException ex)
                    {
                        ex.Response?.Close();
                    }
                }, request);
                //请求发送出去之后就可以了
                return null;
            }
        }

        public Dictionary<string, object> CallMethod(string methodName, object parameters)
        {
            var resultString = CallMethodToGetResultString(methodName, parameters);
            // Nested JSON objects and arrays come back as Json.NET token objects, not as
            // dictionaries or lists.
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(resultString);
        }

        public T CallMethod<T>(string methodName, object parameters)
        {
            var resultString = CallMethodToGetResultString(methodName, parameters);
            return JsonConvert.DeserializeObject<T>(resultString);
        }

        public Stream CallMethod(string methodName, byte[] byteArray)
        {
            // Unlike the JSON path, this sets no content type, proxy or certificate callback and
            // runs no status check.
            var request = WebRequest.Create(_baseUrl + methodName) as HttpWebRequest;
            request.Method = "POST";
            using (var stream = request.GetRequestStream())
            {
                stream.Write(byteArray, 0, byteArray.Length);
            }
            var response = request.GetResponse() as HttpWebResponse;
            return response.GetResponseStream();
        }

        public void CheckResponse(HttpWebResponse response)
        {
            // Only status 500 raises an error here; every other status passes through.
            if (response.StatusCode == HttpStatusCode.InternalServerError)
            {
                throw new Exception();
            }
        }
    }
}
