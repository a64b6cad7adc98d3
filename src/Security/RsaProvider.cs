using System;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace CommonUtilities.Security
{
    /// <summary>
    /// A 1024-bit RSA key pair with its own id and creation time; the public half is handed out as
    /// PEM and the private half decrypts what was encrypted with it.
    /// </summary>
    public class RsaProvider : IDisposable
    {
        readonly DateTime _createDateTime;

        private RsaProvider()
        {
            Id = Guid.NewGuid();
            Provider = new RSACryptoServiceProvider(1024);
            _createDateTime = DateTimeHelper.Instance.GetNow();
        }

        public Guid Id { get; }

        public RSACryptoServiceProvider Provider { get; }

        public static RsaProvider Create()
        {
            return new RsaProvider();
        }

        /// <summary>
        /// The public key as a PEM "PUBLIC KEY" block, with Id as the key's id.
        /// </summary>
        public PemKey GeneratePublicPEMKey()
        {
            using (var writer = new StringWriter())
            {
                new PemWriter(writer).WriteObject(DotNetUtilities.GetRsaPublicKey(Provider));
                return new PemKey(Id.ToString(), writer.ToString());
            }
        }

        /// <summary>
        /// True once the provider is older than the given number of minutes.
        /// </summary>
        public bool CheckTimeout(int minutes)
        {
            return (DateTimeHelper.Instance.GetNow() - _createDateTime).TotalMinutes > minutes;
        }

        public void Dispose()
        {
            Provider.Dispose();
        }
    }
}
