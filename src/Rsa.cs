/*
 * Encrypts text with an RSA public key and decrypts it with the private key, splitting text longer
 * than one RSA block into separately encrypted pieces. RsaKeys and RsaSignData are plain holders;
 * RsaSignData carries the result of Protect.RsaSign.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CommonUtilities
{
    internal struct RsaKeys
    {
        internal RsaKeys(string publicKey, string privateKey)
        {
            this.PublicKey = publicKey;
            this.PrivateKey = privateKey;
        }

        internal string PublicKey { get; set; }

        internal string PrivateKey { get; set; }
    }

    internal class RsaSignData
    {
        internal string CompareString { get; set; }

        internal string PublicKey { get; set; }
    }

    /// <summary>
    /// 提供 RSA 加解密服务
    /// </summary>
    /// <remarks>
    /// 公钥进行加密时，每次按 200 个字节分段加密，私钥进行解密时也进行分段解密。
    /// 为了区分已加密的数据批次，在各批次之间使用“|” 竖线符分隔
    /// </remarks>
    internal static class Rsa
    {

        /// <summary>
        /// rsa加密数据,公钥加密数据
        /// </summary>
        /// <param name="content">原文</param>
        /// <param name="publicKey">RSA 公钥</param>
        /// <returns>加密后的密文字符串</returns>
        /// <remarks>每次按 200 个字节分段加密，各批次之间使用“|”竖线符分隔
        /// </remarks>
        internal static string Encrypt(string content, string publicKey)
        {
            RSA rsa = RSA.Create();
            rsa.FromXmlString(publicKey);

            byte[] source = Encoding.UTF8.GetBytes(content);
            int startIndex = 0;
            List<byte[]> cipList = new List<byte[]>();

            //rsa ，每次加密 200 个字节
            while (startIndex < source.Length)
            {
                // Each piece is at most 200 bytes. PKCS#1 v1.5 fits that only when the key modulus
                // is at least 211 bytes, as with a 2048-bit key. Example: 450 bytes become pieces
                // of 200, 200 and 50.
                byte[] destinationArray = new byte[Math.Min(200, source.Length - startIndex)];
                Array.Copy(source, startIndex, destinationArray, 0, destinationArray.Length);
                byte[] cipData = rsa.Encrypt(destinationArray, RSAEncryptionPadding.Pkcs1);
                cipList.Add(cipData);
                startIndex += 200;
            }
            StringBuilder cipherBuilder = new StringBuilder();
            foreach (var cipData in cipList)
            {
                cipherBuilder.Append(Convert.ToBase64String(cipData));
                // Every piece is followed by a | separator, including the last one. Empty content
                // gives an empty string.
                cipherBuilder.Append("|");
            }

            return cipherBuilder.ToString();
        }

        /// <summary>
        /// rsa解密数据
        /// </summary>
        /// <remarks>使用私钥按“|”分隔的批次逐段解密数据</remarks>
        /// <param name="content">密文字符串</param>
        /// <param name="privateKey">rsa密钥</param>
        /// <returns>解密后字符串</returns>
        internal static string Decrypt(string content, string privateKey)
        {
            RSA rsa = RSA.Create();
            rsa.FromXmlString(privateKey);
            // RemoveEmptyEntries drops the empty entry that follows the trailing |.
            string[] cipherStrings = content.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

            List<byte> outDatas = new List<byte>();
            foreach (var content1 in cipherStrings)
            {
                byte[] data = Convert.FromBase64String(content1);
                byte[] outData = rsa.Decrypt(data, RSAEncryptionPadding.Pkcs1);
                outDatas.AddRange(outData);
            }

            // The bytes of all pieces are joined before UTF-8 decoding, so a character split
            // across a 200-byte boundary is rebuilt correctly.
            return Encoding.UTF8.GetString(outDatas.ToArray());
        }

        //Base64 解码
        private static string GetOriginalString(string base64Str)
        {
            return Encoding.ASCII.GetString(Convert.FromBase64String(base64Str));
        }
    }
}
