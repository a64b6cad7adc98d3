/*
 * Two implementations of one certificate-and-port interface. SslRegister uses the Windows
 * local-machine personal store and netsh HTTP SSL bindings. SSLRegisterLinux keeps certificate
 * files, a JSON map of certificate entries and a JSON port-to-thumbprint map in a Certs folder two
 * levels above the working directory. SslRegisterFactory holds a settable delegate that returns
 * whichever implementation was assigned. In both, RegisterPort binds a port to a thumbprint, and
 * GetCertificateOfPort resolves the port back to a loaded certificate, returning null when no
 * binding or stored certificate matches.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace CommonUtilities
{
    public class SslRegisterFactory
    {
        /// <summary>
        /// Null until assigned, so it must be set before callers invoke it.
        /// </summary>
        public static Func<ISslRegister> GetInstance { get; set; }
    }

    public class SslRegister : ISslRegister
    {
        public X509Certificate2 AddCertificateToLocalMachineStore(byte[] rawBytes, string password = "")
        {
            // MachineKeySet with PersistKeySet stores the private key in the machine key
            // container, where it outlives this object and this process. A null password is
            // treated as empty.
            var certificate = new X509Certificate2(rawBytes, password ?? "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
            return AddCertificateToLocalMachineStore(certificate);
        }

        private X509Certificate2 AddCertificateToLocalMachineStore(X509Certificate2 certificate)
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(certificate);
                store.Close();
            }
            return certificate;
        }

        public System.Collections.Generic.IEnumerable<System.Security.Cryptography.X509Certificates.X509Certificate2> GetCertificates()
        {
            // The certificates are copied into a list, so the result stays usable after the store
            // is closed.
            var certificates = new System.Collections.Generic.List <X509Certificate2>();
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);
                var e = store.Certificates.GetEnumerator();
                while (e.MoveNext())
                {
                    certificates.Add(e.Current);
                }

                store.Close();
            }
            return certificates;
        }

        /// <summary>
        /// 获取与端口对应的https证书；如果没有，返回null
        /// </summary
        public X509Certificate2 GetCertificateOfPort(int port)
        {
            var certificateThumbprint = GetCertificateThumbprintOfPort(port);
            if(string.IsNullOrEmpty(certificateThumbprint))
            {
                return null;
            }

            X509Certificate2 cert = null;
            using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadWrite);

                // validOnly is false, so expired or untrusted certificates still match; when
                // several match, the first one is returned.
                var matched = store.Certificates.Find(X509FindType.FindByThumbprint, certificateThumbprint, false);
                if (matched != null && matched.Count > 0)
                {
                    cert = matched[0];
                }

                store.Close();
            }
            return cert;
        }

        public void RegisterPort(int port, string certThumbprint)
        {
            // The thumbprint must be non-empty hex, which also keeps the netsh argument free of
            // spaces or extra options.
            if (string.IsNullOrEmpty(certThumbprint) || !certThumbprint.All(Uri.IsHexDigit))
            {
                throw new ArgumentException(nameof(certThumbprint));
            }
            // An existing binding on the port is deleted first, so the add below replaces it
            // rather than colliding with it.
            if (GetCertificateThumbprintOfPort(port) != null)
            {
                UnregisterPort(port);
            }
            // Every registration gets a fresh random application id.
            var guid = Guid.NewGuid();
            // Binds on all IPv4 addresses. The triple braces in the interpolated string emit the
            // GUID wrapped in a single pair of braces.
            RunNetshCommand($@"http add sslcert ipport=0.0.0.0:{port} certhash={certThumbprint} appid={{{guid}}}");
        }

        public void UnregisterPort(int port)
        {
            // Throws InvalidOperationException when netsh exits nonzero, for example when the port
            // has no binding; RegisterPort calls this only after finding one.
            RunNetshCommand($@"http delete sslcert ipport=0.0.0.0:{port}");
        }

        private string GetCertificateThumbprintOfPort(int port)
        {
            string thumbprint = string.Empty;
            var ipEndPoint = $"0.0.0.0:{port}";
            // The thumbprint is expected on the line right after the one naming the endpoint, in
            // the form "Certificate Hash : <hex>". Anything other than 40 characters, the length
            // of a SHA-1 hex thumbprint, is treated as unbound.
            // netsh exits nonzero for a port with no binding; its output then names no endpoint.
            var outputs = RunNetshCommand($@"http show sslcert {ipEndPoint}", true).Split('\n');
            var portLine = outputs.FirstOrDefault(v => v.Contains(ipEndPoint));
            int lineIndex = Array.IndexOf(outputs, portLine);

            if (lineIndex >= 0)
            {
                // The text after the first colon is taken and trimmed, so "Certificate Hash :
                // <hex>" yields the bare hex.
                thumbprint = outputs.ElementAt(lineIndex + 1)?.Split(':')?[1]?.Trim();
            }

            // This also covers the empty starting value when no line names the endpoint, so both
            // cases return null.
            if (thumbprint?.Length != 40)
            {
                return null;
            }

            return thumbprint;
        }

        private static string RunNetshCommand(string arguments, bool allowNonzeroExit = false)
        {
            var sb = new System.Text.StringBuilder();
            // Only standard output is redirected, so error text written by netsh to standard error
            // is not in the returned string or in the exception message.
            var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("netsh", arguments) { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true });
            // All output is read before waiting for exit, so a full output buffer cannot block the
            // child process. A nonzero exit code, unless allowed, or a run longer than 3 seconds
            // throws, with the output as the message.
            while (!process.StandardOutput.EndOfStream)
            {
                var line = process.StandardOutput.ReadLine();
                sb.AppendLine(line);
                TraceHelper.Write("HttpsCertificate - netsh: " + line);
            }

            // After a timeout the process is left running. The || short-circuits, so ExitCode is
            // read only once the process has exited.
            if (!process.WaitForExit(3000) || (process.ExitCode != 0 && !allowNonzeroExit))
            {
                throw new InvalidOperationException(sb.ToString());
            }

            return sb.ToString();
        }
    }

    public class SSLRegisterLinux : ISslRegister
    {
        /// <summary>
        /// File names inside the Certs folder: bind.ini holds the port-to-thumbprint JSON map, and
        /// cert.ini holds the thumbprint-to-CertSaveInfo JSON map.
        /// </summary>
        string BindFileName = "bind.ini";
        string CertInfoName = "cert.ini";
         /// <summary>
         /// Base64 of a fixed UTF-8 string, used as the key to protect and unprotect stored
         /// certificate passwords; changing it makes existing entries unreadable.
         /// </summary>
         string haskey = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{PROTECTION-KEY-PLACEHOLDER}"));
        string HttpsCertSavePath
        {
            get
            {
                // 获取设计器目录
                string filePath = new System.IO.DirectoryInfo(Environment.CurrentDirectory).Parent?.Parent?.FullName?.TrimEnd(System.IO.Path.DirectorySeparatorChar);
                // Example: working directory /opt/app/bin/run gives /opt/app/Certs. The folder is
                // created on first access, so every read of this property may touch the file
                // system.
                var certSavePath = filePath + System.IO.Path.DirectorySeparatorChar + "Certs";
                if (!System.IO.Directory.Exists(certSavePath))
                {
                    System.IO.Directory.CreateDirectory(certSavePath);
                }
                return certSavePath;
            }
        }

        public X509Certificate2 AddCertificateToLocalMachineStore(byte[] rawBytes, string password = "")
        {
            // The certificate is parsed before anything is written, so a wrong password or bad
            // bytes throw without changing any file.
            var certificate = new X509Certificate2(rawBytes, password ?? "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);

            var certInfoPath = HttpsCertSavePath + "/" + CertInfoName;
            //  证书信息列表
            var certInfos = SafeReadObjectFromFile<System.Collections.Generic.Dictionary<string, CertSaveInfo>>(certInfoPath);
            if (certInfos == null)
            {
                certInfos = new System.Collections.Generic.Dictionary<string, CertSaveInfo>();
            }

            string certificateThumbprint = certificate.Thumbprint;
            var certSavePath = HttpsCertSavePath + "/" + certificateThumbprint + ".data";

            CertSaveInfo info = new CertSaveInfo()
            {
                Password = CommonUtilities.Protect.CryptProtectCommonString(password, haskey),
                SaveParth = certSavePath
            };
            // Adding the same thumbprint again replaces its entry and overwrites its data file, so
            // a re-import updates the stored password.
            if (!certInfos.ContainsKey(certificateThumbprint))
            {
                certInfos.Add(certificateThumbprint, info);
            }
            else
            {
                certInfos[certificateThumbprint] = info;
            }
            // The data file is written before the info map. If the second write fails, a file is
            // left without an entry, never an entry without its file.
            System.IO.File.WriteAllBytes(certSavePath, rawBytes);
            System.IO.File.WriteAllText(certInfoPath, Newtonsoft.Json.JsonConvert.SerializeObject(certInfos));
            return certificate;
        }

        /// <summary>
        /// Returns default, null here, when the file does not exist, so callers treat a missing
        /// file as an empty map. Reading an existing file is left to JsonUtilities.
        /// </summary>
        T SafeReadObjectFromFile<T>(string fileName)
        {
            if(!System.IO.File.Exists(fileName))
            {
                return default;
            }
            return JsonUtilities.ReadObjectFromFile<T>(fileName);
        }

        public System.Collections.Generic.IEnumerable<X509Certificate2> GetCertificates()
        {
            System.Collections.Generic.List<X509Certificate2> certificates = new System.Collections.Generic.List<X509Certificate2>();
            var certInfoPath = HttpsCertSavePath + "/" + CertInfoName;
            var certInfos = SafeReadObjectFromFile<System.Collections.Generic.Dictionary<string, CertSaveInfo>>(certInfoPath);
            if (certInfos == null || certInfos.Count == 0)
            {
                return certificates;
            }

            foreach (var info in certInfos)
            {
                // Every entry is loaded, so a missing data file or a failed unprotect throws and
                // stops the whole listing.
                certificates.Add(LoadX509Certificate(info.Value));
            }

            return certificates;
        }

        /// <summary>
        /// 获取与端口对应的https证书；如果没有，返回null
        /// </summary
        public X509Certificate2 GetCertificateOfPort(int port)
        {
            // 端口对应的证书hash路径
            var bindPath = HttpsCertSavePath + "/" + BindFileName;
            var portBinds = SafeReadObjectFromFile<System.Collections.Generic.Dictionary<string, string>>(bindPath);

            var portKey = port.ToString();
            // The lookup takes two steps: port key to thumbprint in bind.ini, then thumbprint to
            // file and password in cert.ini. A thumbprint that is bound to a port but absent from
            // cert.ini gives null.
            if (portBinds != null && portBinds.ContainsKey(portKey))
            {
                var certInfoPath = HttpsCertSavePath + "/" + CertInfoName;
                var certInfos = SafeReadObjectFromFile<System.Collections.Generic.Dictionary<string, CertSaveInfo>>(certInfoPath);
                if (certInfos == null)
                {
                    certInfos = new System.Collections.Generic.Dictionary<string, CertSaveInfo>();
                }
                var certificateThumbprint = portBinds[portKey];
                if (certInfos.ContainsKey(certificateThumbprint))
                {
                    return LoadX509Certificate(certInfos[certificateThumbprint]);
                }
            }
            return null;
        }

        X509Certificate2 LoadX509Certificate(CertSaveInfo info)
        {
            // The password must be unprotected with the same key that protected it in
            // AddCertificateToLocalMachineStore.
            var password = CommonUtilities.Protect.CryptUnProtectCommonString(info.Password, haskey);
            return new X509Certificate2(System.IO.File.ReadAllBytes(info.SaveParth), password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
        }

        public void RegisterPort(int port, string certThumbprint)
        {
            // 端口对应的证书hash路径
            var bindPath = HttpsCertSavePath + "/" + BindFileName;
            // The thumbprint is stored as given, with no format check and no lookup in cert.ini.
            // Until a matching certificate is added, GetCertificateOfPort returns null for this
            // port.
            var portBinds = SafeReadObjectFromFile<System.Collections.Generic.Dictionary<string, string>>(bindPath);

            var portKey = port.ToString();
            if (portBinds == null)
            {
                portBinds = new System.Collections.Generic.Dictionary<string, string>();
            }

            // Registering a port again overwrites its previous thumbprint.
            if (portBinds.ContainsKey(portKey))
            {
                portBinds[portKey] = certThumbprint;
            }
            else
            {
                portBinds.Add(portKey, certThumbprint);
            }

            System.IO.File.WriteAllText(bindPath, Newtonsoft.Json.JsonConvert.SerializeObject(portBinds));
        }

        public void UnregisterPort(int port)
        {
            // 端口对应的证书hash路径
            var bindPath = HttpsCertSavePath + "/" + BindFileName;
            var portBinds = SafeReadObjectFromFile<System.Collections.Generic.Dictionary<string, string>>(bindPath);

            // A missing or empty map has nothing to remove, so the file is not rewritten. It is
            // also left unchanged when the port was not bound.
            if (portBinds == null || portBinds.Count == 0)
            {
                return;
            }
            var portKey = port.ToString();
            if (portBinds.ContainsKey(portKey))
            {
                portBinds.Remove(portKey);
                System.IO.File.WriteAllText(bindPath, Newtonsoft.Json.JsonConvert.SerializeObject(portBinds));
            }

        }
    }

    /// <summary>
    /// One JSON entry of cert.ini: Password holds the protected password text, and SaveParth holds
    /// the full path of the stored certificate bytes.
    /// </summary>
    public class CertSaveInfo
    {
        public string Password { get; set; }

        public string SaveParth { get; set; }
    }
}
