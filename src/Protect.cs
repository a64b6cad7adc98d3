/*
 * Offers three protection schemes for strings. The first is Windows data protection tied to the
 * user or machine, stored as Base64 of UTF-16 bytes. The second is RSA signing with a key pair
 * made per call, checked later by Verify with the returned public key. The third is AES encryption
 * under a key built from a shared key string. Each scheme has a matching pair of methods that must
 * use the same scope, hash or key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Text;
using System.Security.Permissions;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;


namespace CommonUtilities
{
    public static class Protect
    {
        /// <summary>
        /// 保护一个密码，用于将指定的数据保护起来，仅当前用户账户可以解密
        /// </summary>
        /// <remarks>使用用户的凭证对数据进行加密</remarks>
        /// <param name="password">明文的密码</param>
        /// <param name="scope">数据保护范围</param>
        /// <returns>保护的内容</returns>
        public static string CryptProtectPassword(string password, DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            // Null in gives null out, while CryptUnProtectPassword turns null or empty into an
            // empty string, so the pair does not round-trip null.
            if (password == null)
            {
                return null;
            }

            return Convert.ToBase64String(ProtectedData.Protect(ConvertFromStringToByteArray(password), null, scope));
        }

        /// <summary>
        /// 取消保护一个密码
        /// </summary>
        /// <remarks>使用用户的凭证对保护的密码解密</remarks>
        /// <param name="pwd">密文</param>
        /// <param name="scope">数据保护范围</param>
        /// <returns>明文的密码</returns>
        [DebuggerNonUserCode]
        public static string CryptUnProtectPassword(string pwd, DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            if (string.IsNullOrEmpty(pwd))
            {
                return string.Empty;
            }

            try
            {
                // If the text is not Base64 or cannot be unprotected under this scope and account,
                // the input is returned unchanged instead of throwing.
                return ConvertFromByteArrayToString(ProtectedData.Unprotect(Convert.FromBase64String(pwd), null, scope));
            }
            catch (Exception)
            {
                return pwd;
            }
        }

        private static string ConvertFromByteArrayToString(byte[] bArray)
        {
            return Encoding.Unicode.GetString(bArray);
        }

        private static byte[] ConvertFromStringToByteArray(string str)
        {
            return Encoding.Unicode.GetBytes(str);
        }

        /// <summary>
        /// 用一对 rsa 密钥对训秘钥进行签名
        /// </summary>
        /// <remarks>使用 rsa 密钥对明文签名，安装调用方的公钥对签名进行验证</remarks>
        /// <param name="password">明文密码</param>
        /// <returns>RsaSignData.CompareString：用私钥进行签名后的密文
        /// RsaSignData.PublicKey：公钥</returns>
        internal static RsaSignData RsaSign(string password)
        {
            // A new 1024-bit key pair is generated on every call and its private key is not
            // returned. Only this one signature can be checked with the returned public key, and
            // no further data can be signed with that key.
            RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider(1024);
            string publicKey = rsaCryptoServiceProvider.ToXmlString(false);//false表示只返回公钥
            string privateKey = rsaCryptoServiceProvider.ToXmlString(true);//true表示返回公钥和私钥
            RSACryptoServiceProvider rsaCryptoSignServiceProvider = new RSACryptoServiceProvider(1024);
            rsaCryptoSignServiceProvider.FromXmlString(privateKey);//加载私钥信息
            byte[] sign = rsaCryptoSignServiceProvider.SignData(Encoding.UTF8.GetBytes(password), "MD5");//用私钥数据签名,第二个参数只能是这3个可选值：MD5、SHA1（默认）和 SHA256
            return new RsaSignData() { CompareString = Convert.ToBase64String(sign), PublicKey = publicKey };

        }



        /// <summary>
        /// 验证签名数据
        /// </summary>
        /// <param name="password">明文密码</param>
        /// <param name="compareString">用密钥对明文签名后的密文</param>
        /// <param name="publicKey">公钥</param>
        /// <returns>验证结果</returns>
        public static bool Verify(string password, string compareString, string publicKey)
        {
            if (password == null)
            {
                return false;
            }

            //验证
            RSACryptoServiceProvider rsaCryptoSignServiceProvider = new RSACryptoServiceProvider(1024);
            rsaCryptoSignServiceProvider.FromXmlString(publicKey);//加载公钥信息
            // The hash name must match the one used in RsaSign. A null public key or signature
            // makes the framework throw rather than return false.
            return rsaCryptoSignServiceProvider.VerifyData(Encoding.UTF8.GetBytes(password), "MD5", Convert.FromBase64String(compareString));

        }

        /// <summary>
        /// 加密一个共同问题，用于将账户权限的基础数据进行加密，服务端、端传输使用
        /// </summary>
        /// <remarks>使用秘钥对数据进行加密</remarks>
        /// <param name="pToEncrypt">明文的密码</param>
        /// <param name="sKey">秘钥明文</param>
        /// <returns>被保护的内容</returns>
        public static string CryptProtectCommonString(string pToEncrypt, string sKey)
        {
            if (String.IsNullOrEmpty(pToEncrypt))
            {
                return pToEncrypt;
            }

            // The provider's default CBC mode and PKCS7 padding apply. Because both key and IV
            // come only from sKey, the same text and key always give the same Base64 output.
            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                byte[] inputByteArray = Encoding.UTF8.GetBytes(pToEncrypt);

                //建立加密对象的密钥和偏移量，此值重要，不能修改
                InitKey(sKey, aes);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        // FlushFinalBlock writes the padded last block before the stream is read.
                        // MemoryStream.ToArray still works after the stream is closed.
                        cs.FlushFinalBlock();
                        cs.Close();
                    }
                    string str = Convert.ToBase64String(ms.ToArray());
                    ms.Close();
                    return str;
                }
            }
        }

        /// <summary>
        /// Builds a 32-byte AES key and a 16-byte IV from at most the first eight UTF-8 bytes of
        /// sKey, leaving the rest zero. Key bytes are copied in order and IV bytes in reverse.
        /// Example: sKey abc gives key bytes a, b, c and IV bytes c, b, a, then zeros. Key strings
        /// that share their first eight bytes therefore act alike.
        /// </summary>
        private static void InitKey(string sKey, AesCryptoServiceProvider aes)
        {
            var keys = new byte[32];
            var iv = new byte[16];
            var kBytes = Encoding.UTF8.GetBytes(sKey);
            for (int i = 0; i < Math.Min(kBytes.Length, 8); i++)
            {
                keys[i] = kBytes[i];
                iv[i] = kBytes[kBytes.Length - i - 1];
            }
            aes.Key = keys;
            aes.IV = iv;
        }

        /// <summary>
        /// 解密一个共同问题，用于将账户权限的基础数据进行解密，服务端、端传输使用
        /// </summary>
        /// <remarks>使用秘钥对数据进行解密</remarks>
        /// <param name="pToDecrypt">被保护的内容</param>
        /// <param name="sKey">秘钥明文</param>
        /// <returns>明文的密码</returns>
        public static string CryptUnProtectCommonString(string pToDecrypt, string sKey)
        {
            // Null or empty input passes through unchanged, as on the encrypt side.
            if (String.IsNullOrEmpty(pToDecrypt))
            {
                return pToDecrypt;
            }

            // Invalid Base64 throws here, before any decryption.
            byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);

            using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
            {
                InitKey(sKey, aes);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(inputByteArray, 0, inputByteArray.Length);
                        // A wrong key or altered text usually fails the padding check here with a
                        // CryptographicException, which is not caught.
                        cs.FlushFinalBlock();
                        cs.Close();
                    }
                    string str = Encoding.UTF8.GetString(ms.ToArray());
                    ms.Close();
                    return str;
                }
            }
        }

    }
}
