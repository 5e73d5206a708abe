/*
 * Encrypts text with AES-128 in CBC mode with PKCS7 padding into Base64, and reverses it. Both
 * directions build their provider through GetProvider. GetProvider fixes the block and key size,
 * sets an IV of sixteen zero bytes, and uses GetKey to repeat or cut the key text to the
 * algorithm's minimum legal key length. No IV travels with the ciphertext, so DecryptString needs
 * only the same key string to reverse EncryptString. The same key and plaintext give the same
 * Base64 text each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DorvoTia.Wallet.Services.Interfaces;

namespace DorvoTia.Wallet.Services
{
    public class EncryptionService : IEncryptionService
    {
        #region Encryption

        public string EncryptString(string key, string toEncrypt)
        {
            // The key text is turned into bytes with Encoding.Default while the payload uses
            // UTF-8, so a key with non-ASCII characters can give different key bytes where the
            // default encoding differs.
            using (AesCryptoServiceProvider provider = GetProvider(Encoding.Default.GetBytes(key)))
            {
                var stringBytes = Encoding.UTF8.GetBytes(toEncrypt);

                ICryptoTransform cTransform = provider.CreateEncryptor();
                MemoryStream memStream = new MemoryStream();
                CryptoStream cryptStream = new CryptoStream(memStream, cTransform, CryptoStreamMode.Write);

                cryptStream.Write(stringBytes, 0, stringBytes.Length);
                // FlushFinalBlock writes the last padded block; without it the output would be
                // short and could not be decrypted. For example, 20 UTF-8 bytes pad to 32 bytes of
                // ciphertext, which is 44 Base64 characters.
                cryptStream.FlushFinalBlock();

                return Convert.ToBase64String(memStream.ToArray());
            }
        }

        /// <summary>
        /// Returns a plain text string object of the encrypted string sent in via the toDecrypt parameter
        /// </summary>
        /// <param name="key">The key to decrypt by </param>
        /// <param name="toDecrypt">The encrypted string</param>
        /// <returns></returns>
        public string DecryptString(string key, string toDecrypt)
        {
            using (AesCryptoServiceProvider provider = GetProvider(Encoding.Default.GetBytes(key)))
            {
                // Text that is not Base64 throws a FormatException here; a wrong key or damaged
                // data typically fails later in ReadToEnd with a CryptographicException when the
                // padding does not check out.
                byte[] converted = Convert.FromBase64String(toDecrypt);

                ICryptoTransform cTransform = provider.CreateDecryptor();
                MemoryStream memStream = new MemoryStream(converted, 0, converted.Length);
                CryptoStream cryptStream = new CryptoStream(memStream, cTransform, CryptoStreamMode.Read);

                return new StreamReader(cryptStream).ReadToEnd();
            }
        }

        #endregion

        AesCryptoServiceProvider GetProvider(byte[] key)
        {
            AesCryptoServiceProvider result = new AesCryptoServiceProvider();
            result.BlockSize = 128;
            result.KeySize = 128;
            result.Mode = CipherMode.CBC;
            result.Padding = PaddingMode.PKCS7;

            result.GenerateIV();
            // The random IV from GenerateIV is overwritten, so encryption and decryption both use
            // the same fixed IV, and the ciphertext can be decrypted without it.
            result.IV = new byte[16];

            result.Key = GetKey(key, result);

            return result;
        }

        byte[] GetKey(byte[] suggestedKey, SymmetricAlgorithm algorithm)
        {
            List<byte> keyBytes = new List<byte>();
            // For AES the minimum legal key size is 128 bits, so the loop runs 16 times (i = 0, 8,
            // ..., 120) and takes key byte (i / 8) modulo the key length. A 5-byte key repeats as
            // bytes 0-4, 0-4, 0-4 and then 0, and a 20-byte key keeps only its first 16 bytes. An
            // empty key throws DivideByZeroException.
            for (int i = 0; i < algorithm.LegalKeySizes[0].MinSize; i += 8)
            {
                keyBytes.Add(suggestedKey[(i / 8) % suggestedKey.Length]);
            }

            return keyBytes.ToArray();
        }
    }
}
