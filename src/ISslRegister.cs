/*
 * Manages X.509 certificates: adding one from raw bytes, with an optional password, to the local
 * machine store; listing certificates; and binding or unbinding a certificate thumbprint to a
 * port.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace CommonUtilities
{
    public interface ISslRegister
    {
        X509Certificate2 AddCertificateToLocalMachineStore(byte[] rawBytes, string password = "");
        X509Certificate2 GetCertificateOfPort(int port);
        IEnumerable<X509Certificate2> GetCertificates();
        void RegisterPort(int port, string certThumbprint);
        void UnregisterPort(int port);
    }
}
