/*
 * RSA with PKCS#1 v1.5 padding through BouncyCastle, with keys given as PEM text and ciphertext as
 * Base64. Encrypt and Decrypt form a pair that encrypts with the public key and decrypts with the
 * private key. The Pkcs1 pair reverses the roles. Each call processes one RSA block, so the UTF-8
 * input must fit in it: a 2048-bit key allows at most 256 - 11 = 245 bytes. A private-key PEM must
 * read as a key pair and a public-key PEM as a key parameter, otherwise the casts throw.
 */
using System.IO;
using System.Text;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;

namespace CommonUtilities.Security
{

    /// <summary>
    /// 实现思路：
    /// 后端加密，加密时用公钥加密（代码在App项目，用来加密模板配置文件的密码）
    /// 客户端解密，解密的时候用私钥解密（本方法在客户端调用，解密后台返回的密码）
    /// </summary>
    public static class EncryptDecryptHelper
    {
        /// <summary>
        /// Encrypts with the public key. Random PKCS#1 padding makes the Base64 output differ
        /// between calls for the same input.
        /// </summary>
        public static string Encrypt(string content, string publicKey)
        {
            byte[] data = Encoding.UTF8.GetBytes(content);
            var engine = new Pkcs1Encoding(new RsaEngine());
            using (var txtreader = new StringReader(publicKey))
            {
                var keyParameter = (Org.BouncyCastle.Crypto.AsymmetricKeyParameter)new PemReader(txtreader).ReadObject();
                engine.Init(true, keyParameter);
            }
            var bytes = engine.ProcessBlock(data, 0, data.Length);
            return System.Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Reverses Encrypt using the private half of the key pair read from the PEM.
        /// </summary>
        public static string Decrypt(string base64Input, string privateKey)
        {
            byte[] cipherBytes = System.Convert.FromBase64String(base64Input);
            var engine = new Pkcs1Encoding(new RsaEngine());
            using (var txtreader = new StringReader(privateKey))
            {
                var keyPair = (Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair)new PemReader(txtreader).ReadObject();
                engine.Init(false, keyPair.Private);
            }

            var deData = engine.ProcessBlock(cipherBytes, 0, cipherBytes.Length);
            return Encoding.UTF8.GetString(deData);
        }


        /// <summary>
        /// Encrypts with the private key, so anyone who holds the public key can recover the
        /// content with DecryptPkcs1PublicFromBase64Str.
        /// </summary>
        public static string EncryptPkcs1PrivateToBase64Str(string content, string privateKey)
        {
            byte[] contentBytes = Encoding.UTF8.GetBytes(content);
            var engine = new Pkcs1Encoding(new RsaEngine());
            using (StringReader privateKeyReader = new StringReader(privateKey))
            {
                var keyPair = (Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair)new PemReader(privateKeyReader).ReadObject();
                engine.Init(true, keyPair.Private);
            }
            var outBytes = engine.ProcessBlock(contentBytes, 0, contentBytes.Length);
            return System.Convert.ToBase64String(outBytes);
        }

        /// <summary>
        /// Reverses EncryptPkcs1PrivateToBase64Str using the public key. Invalid Base64 or a
        /// mismatched key throws rather than returning text.
        /// </summary>
        public static string DecryptPkcs1PublicFromBase64Str(string base64Input, string publicKey)
        {
            byte[] cipherBytes = System.Convert.FromBase64String(base64Input);
            var engine = new Pkcs1Encoding(new RsaEngine());
            using (var publicKeyReader = new StringReader(publicKey))
            {
                var keyParameter = (Org.BouncyCastle.Crypto.AsymmetricKeyParameter)new PemReader(publicKeyReader).ReadObject();
                engine.Init(false, keyParameter);
            }
            var deData = engine.ProcessBlock(cipherBytes, 0, cipherBytes.Length);
            return Encoding.UTF8.GetString(deData);
        }
    }
}
