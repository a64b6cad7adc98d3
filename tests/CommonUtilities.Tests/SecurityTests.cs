/*
 * Round-trips text through Protect, SecurityManager and EncryptDecryptHelper and checks their
 * empty-input and wrong-key behavior. SecurityManager hands out a public PEM key with an id, and
 * Decrypt and Verify look that id up; key rotation is driven through MovableClock, which replaces
 * DateTimeHelper.Instance for one test and is put back in finally, which is why the class joins
 * the non-parallel collection.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CommonUtilities.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Xunit;

namespace CommonUtilities.Tests
{
    [Collection(ProcessStateCollection.Name)]
    public class SecurityTests
    {
        /// <summary>
        /// Lets a test move time forward by setting Now instead of waiting.
        /// </summary>
        class MovableClock : IDateTimeHelper
        {
            public DateTime Now = new DateTime(2024, 5, 1, 8, 0, 0);

            public DateTime GetNow()
            {
                return Now;
            }
        }

        [Fact]
        public void ProtectedPasswordComesBackOnlyThroughUnprotect()
        {
            var protectedText = Protect.CryptProtectPassword("pässwörd 1");

            Assert.NotEqual("pässwörd 1", protectedText);
            Assert.Equal("pässwörd 1", Protect.CryptUnProtectPassword(protectedText));
        }

        [Fact]
        public void UnprotectPasswordPassesEmptyAndUnprotectedTextThrough()
        {
            // Null protects to null, yet unprotecting null gives an empty string, and text that
            // was never protected comes back unchanged.
            Assert.Null(Protect.CryptProtectPassword(null));
            Assert.Equal("", Protect.CryptUnProtectPassword(null));
            Assert.Equal("plain text", Protect.CryptUnProtectPassword("plain text"));
        }

        [Fact]
        public void CommonStringRoundTripsWithTheSameKeyOnly()
        {
            var cipher = Protect.CryptProtectCommonString("用户 data 1", "shared-key");

            // Encrypting again with the same text and key gives the same cipher, while another key
            // gives a different one.
            Assert.Equal(cipher, Protect.CryptProtectCommonString("用户 data 1", "shared-key"));
            Assert.Equal("用户 data 1", Protect.CryptUnProtectCommonString(cipher, "shared-key"));
            Assert.Equal("用户 data 1", Protect.CryptUnProtectCommonString(Protect.CryptProtectCommonString("用户 data 1", "k"), "k"));
            Assert.NotEqual(cipher, Protect.CryptProtectCommonString("用户 data 1", "other-key"));
            // Empty text stays empty, and a null cipher stays null.
            Assert.Equal("", Protect.CryptProtectCommonString("", "shared-key"));
            Assert.Null(Protect.CryptUnProtectCommonString(null, "shared-key"));
        }

        [Fact]
        public void VerifyChecksASignatureMadeWithThePrivateKey()
        {
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                // The signature is made over the UTF-8 bytes with MD5 and checked against the
                // public half passed as an XML key string; other text or null fails.
                var signature = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes("secret 1"), "MD5"));
                var publicKey = rsa.ToXmlString(false);

                Assert.True(Protect.Verify("secret 1", signature, publicKey));
                Assert.False(Protect.Verify("secret 2", signature, publicKey));
                Assert.False(Protect.Verify(null, signature, publicKey));
            }
        }

        [Fact]
        public void ManagerDecryptsWhatWasEncryptedWithItsPublicKey()
        {
            var manager = new SecurityManager();
            var key = manager.GetPublicPEMKey();

            Assert.Equal("secret", manager.Decrypt(Encrypter.Encrypt("secret", key.Value), key.Id));
            Assert.True(manager.Verify(key.Id));
            Assert.False(manager.Verify(Guid.NewGuid().ToString()));
            // An id the manager never issued makes Decrypt throw an ArgumentException or a subtype
            // of it.
            Assert.ThrowsAny<ArgumentException>(() => manager.Decrypt(Encrypter.Encrypt("secret", key.Value), Guid.NewGuid().ToString()));
        }

        [Fact]
        public void ManagerDecryptsACipherWhoseLeadingZeroWasDropped()
        {
            var manager = new SecurityManager();
            var key = manager.GetPublicPEMKey();
            byte[] cipher = { 1 };
            // Fresh encryptions are made, up to 10000 tries, until one starts with a zero byte;
            // dropping that byte yields a cipher one byte short, which the manager must still
            // decrypt.
            for (int i = 0; i < 10000 && cipher[0] != 0; i++)
            {
                cipher = Convert.FromBase64String(Encrypter.Encrypt("secret", key.Value));
            }
            Assert.Equal(0, cipher[0]);

            var shortCipher = new byte[cipher.Length - 1];
            Array.Copy(cipher, 1, shortCipher, 0, shortCipher.Length);

            Assert.Equal("secret", manager.Decrypt(Convert.ToBase64String(shortCipher), key.Id));
        }

        [Fact]
        public void ManagerRenewsItsKeyAfterTwentyMinutesAndKeepsTheLastTwo()
        {
            var savedClock = DateTimeHelper.Instance;
            var clock = new MovableClock();
            DateTimeHelper.Instance = clock;
            try
            {
                var manager = new SecurityManager();
                var first = manager.GetPublicPEMKey();
                // At exactly 20 minutes the key is still reused; one more minute makes the next
                // call issue a new one.
                clock.Now = clock.Now.AddMinutes(20);
                Assert.Equal(first.Id, manager.GetPublicPEMKey().Id);

                clock.Now = clock.Now.AddMinutes(1);
                var second = manager.GetPublicPEMKey();
                Assert.NotEqual(first.Id, second.Id);
                // The previous key still decrypts after a new one has been issued.
                Assert.Equal("old key", manager.Decrypt(Encrypter.Encrypt("old key", first.Value), first.Id));

                clock.Now = clock.Now.AddMinutes(21);
                var third = manager.GetPublicPEMKey();
                // After a third key the first is no longer known, so the manager keeps only the
                // two newest.
                Assert.False(manager.Verify(first.Id));
                Assert.True(manager.Verify(second.Id));
                Assert.True(manager.Verify(third.Id));
            }
            finally
            {
                DateTimeHelper.Instance = savedClock;
            }
        }

        static string ToPem(object key)
        {
            using (var writer = new StringWriter())
            {
                // BouncyCastle's PemWriter writes the key object as PEM text.
                new PemWriter(writer).WriteObject(key);
                return writer.ToString();
            }
        }

        [Fact]
        public void HelperEncryptsWithEitherHalfOfAPemKeyPair()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            var pair = generator.GenerateKeyPair();
            var publicPem = ToPem(pair.Public);
            var privatePem = ToPem(pair.Private);

            // Text encrypted with the public PEM key decrypts with the private one, and the PKCS#1
            // pair below works the other way around.
            var byPublic = EncryptDecryptHelper.Encrypt("template pässword", publicPem);
            Assert.Equal("template pässword", EncryptDecryptHelper.Decrypt(byPublic, privatePem));

            var byPrivate = EncryptDecryptHelper.EncryptPkcs1PrivateToBase64Str("signed text", privatePem);
            Assert.Equal("signed text", EncryptDecryptHelper.DecryptPkcs1PublicFromBase64Str(byPrivate, publicPem));
        }
    }
}
