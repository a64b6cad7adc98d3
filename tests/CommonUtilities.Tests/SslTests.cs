/*
 * Checks the Linux SSL certificate registrar that CommonUtilitiesWindows.Init installs: adding PFX
 * certificates, binding ports to them by thumbprint, listing them and unbinding. Each test makes a
 * fresh temporary folder two levels deep its current directory before Init, and the first test
 * expects certificate files in a Certs folder at the temporary root. StartupState records the
 * process-wide settings Init changes, and Dispose restores them together with the old current
 * directory. The certificates are self-signed and generated on the fly with BouncyCastle.
 */
using System;
using System.IO;
using System.Linq;
using CommonUtilities;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace CommonUtilities.Tests
{
    [Collection(ProcessStateCollection.Name)]
    public class SslTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ssl-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// Field initializers run before the constructor body, so this records the process state
        /// before Init changes it.
        /// </summary>
        private readonly StartupState _startupState = new StartupState();
        private readonly ISslRegister _register;

        public SslTests()
        {
            // The nesting matters: the certificate file is asserted under _root, two levels above
            // the working directory.
            var workDirectory = Path.Combine(_root, "a", "b");
            Directory.CreateDirectory(workDirectory);
            Environment.CurrentDirectory = workDirectory;
            CommonUtilitiesWindows.Init();
            _register = SslRegisterFactory.GetInstance();
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _oldDirectory;
            _startupState.Dispose();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Builds a PKCS#12 blob holding one self-signed localhost certificate and its 1024-bit RSA
        /// key under the alias key, protected by the given password.
        /// </summary>
        private static byte[] CreatePfx(string password)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new SecureRandom(), 1024));
            var keys = generator.GenerateKeyPair();
            var name = new Org.BouncyCastle.Asn1.X509.X509Name("CN=localhost");
            var certificateGenerator = new X509V3CertificateGenerator();
            certificateGenerator.SetSerialNumber(BigInteger.One);
            certificateGenerator.SetIssuerDN(name);
            certificateGenerator.SetSubjectDN(name);
            // Validity starts a day back, so a small clock difference cannot make the certificate
            // not yet valid.
            certificateGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificateGenerator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certificateGenerator.SetPublicKey(keys.Public);
            var certificate = certificateGenerator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private));
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
            using (var stream = new MemoryStream())
            {
                store.Save(stream, password.ToCharArray(), new SecureRandom());
                return stream.ToArray();
            }
        }

        [Fact]
        public void LinuxRegistrar_BindsPortToAddedCertificate()
        {
            Assert.IsType<SSLRegisterLinux>(_register);

            // The thumbprint of the added certificate is the key used to bind the port.
            var added = _register.AddCertificateToLocalMachineStore(CreatePfx("secret"), "secret");
            _register.RegisterPort(8443, added.Thumbprint);

            var bound = _register.GetCertificateOfPort(8443);
            Assert.Equal(added.Thumbprint, bound.Thumbprint);
            // The bound certificate comes back with its private key.
            Assert.True(bound.HasPrivateKey);
            Assert.True(File.Exists(Path.Combine(_root, "Certs", added.Thumbprint + ".data")));
            Assert.Equal(added.Thumbprint, Assert.Single(_register.GetCertificates()).Thumbprint);

            _register.UnregisterPort(8443);
            Assert.Null(_register.GetCertificateOfPort(8443));
        }

        [Fact]
        public void LinuxRegistrar_KeepsOneEntryPerThumbprintAndPort()
        {
            // A fresh folder starts with no certificates and no binding, and unbinding a port that
            // has no binding does not throw.
            Assert.Empty(_register.GetCertificates());
            Assert.Null(_register.GetCertificateOfPort(8443));
            _register.UnregisterPort(8443);

            var pfx = CreatePfx("secret");
            var first = _register.AddCertificateToLocalMachineStore(pfx, "secret");
            // Adding the same PFX twice keeps one entry, and the password-less PFX adds a second;
            // the lists are sorted before comparing, so listing order does not matter.
            _register.AddCertificateToLocalMachineStore(pfx, "secret");
            var second = _register.AddCertificateToLocalMachineStore(CreatePfx(""));
            Assert.Equal(new[] { first.Thumbprint, second.Thumbprint }.OrderBy(t => t), _register.GetCertificates().Select(c => c.Thumbprint).OrderBy(t => t));

            // Binding to a thumbprint with no stored certificate leaves the port with nothing to
            // return.
            _register.RegisterPort(8443, "00");
            Assert.Null(_register.GetCertificateOfPort(8443));

            _register.RegisterPort(8443, first.Thumbprint);
            _register.RegisterPort(8444, second.Thumbprint);
            // Rebinding 8443 replaces its certificate, and unbinding 8444 leaves 8443 bound even
            // though both point at the same certificate.
            _register.RegisterPort(8443, second.Thumbprint);
            _register.UnregisterPort(8444);
            Assert.Equal(second.Thumbprint, _register.GetCertificateOfPort(8443).Thumbprint);
            Assert.Null(_register.GetCertificateOfPort(8444));
        }
    }
}
