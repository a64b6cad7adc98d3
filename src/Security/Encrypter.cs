/*
 * Encrypts a string with an RSA public key given as PEM text and returns the ciphertext as Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;

namespace CommonUtilities.Security
{
    public static class Encrypter
    {
        public static string Encrypt(string content, string publicKey)
        {
            RsaKeyParameters rsaKeyParameters;

            using (var reader = new StringReader(publicKey))
            {
                var pemReader = new PemReader(reader);
                // The PEM must hold an RSA public key; any other object type fails this cast.
                rsaKeyParameters = (RsaKeyParameters)pemReader.ReadObject();
            }

            // BouncyCastle big integers become unsigned big-endian byte arrays, the layout
            // RSAParameters expects.
            var rsaParameters = new RSAParameters
            {
                Modulus = rsaKeyParameters.Modulus.ToByteArrayUnsigned(),
                Exponent = rsaKeyParameters.Exponent.ToByteArrayUnsigned(),
            };

            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
            provider.ImportParameters(rsaParameters);
            // false selects PKCS#1 v1.5 padding, the same mode SecurityManager.Decrypt uses.
            var bytes = provider.Encrypt(Encoding.UTF8.GetBytes(content), false);

            return Convert.ToBase64String(bytes);
        }
    }
}
