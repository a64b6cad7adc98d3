/*
 * Keeps a short queue of RSA providers, hands out the newest one's public key, and decrypts Base64
 * content with whichever queued provider matches a given id. GetPublicPEMKey adds a new provider
 * when needed, so ids issued earlier stay usable until their provider leaves the queue.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
namespace CommonUtilities.Security
{
    public class SecurityManager
    {
        public PemKey GetPublicPEMKey()
        {
            UpdateProvider();

            return ProviderQueue.Last().GeneratePublicPEMKey();
        }

        public bool Verify(string id)
        {
            return ProviderQueue.Any(value => value.Id.ToString() == id);
        }

        public string Decrypt(string content, string id)
        {
            var bytes = Convert.FromBase64String(content);

            bytes = GetFixedCypherBytes(bytes);

            var decryptBytes = ProviderQueue.FirstOrDefault(value => value.Id.ToString() == id)?.Provider.Decrypt(bytes, false);

            return Encoding.UTF8.GetString(decryptBytes);
        }

        private byte[] GetFixedCypherBytes(byte[] bytes)
        {
            // Left-pads short ciphertext with zeros to 128 bytes; e.g. 127 bytes are copied to
            // offset 1 and result[0] stays 0.
            if (bytes.Length >= 128)
                return bytes;
            else
            {
                byte[] result = new byte[128];
                Buffer.BlockCopy(bytes, 0, result, result.Length - bytes.Length, bytes.Length);
                return result;
            }
        }

        private void UpdateProvider()
        {
            if (ProviderQueue.Count == 0 || ProviderQueue.Last().CheckTimeout(20))
            {
                lock (_lockobj)
                {
                    // Checked again inside the lock so threads that passed the first check while
                    // another thread was adding a provider re-evaluate against the newest entry.
                    if (ProviderQueue.Count == 0 || ProviderQueue.Last().CheckTimeout(20))
                    {
                        ProviderQueue.Enqueue(RsaProvider.Create());

                        // With MaxQueueCount 2, the oldest of three providers is removed and
                        // disposed, so one previous key stays valid for Verify and Decrypt.
                        if (ProviderQueue.Count > MaxQueueCount)
                        {
                            ProviderQueue.TryDequeue(out var provider);//移除队列最前面一个对象
                            provider?.Dispose();
                        }
                    }
                }
            }
        }
        ConcurrentQueue<RsaProvider> ProviderQueue = new ConcurrentQueue<RsaProvider>();
        const int MaxQueueCount = 2;
        private static readonly object _lockobj = new object();
    }
}
