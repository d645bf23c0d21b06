/*
 * Turns a string into the prefix plus Base64 and back. Both methods derive the same key from the
 * shared secret through CreateAes. Encryption writes a fresh random IV in front of the cipher
 * text, and decryption reads that IV back off the front. The prefix is only cut off by its length
 * and is never compared.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace HelloDoor.Encryter
{
    /// <summary>
    /// AES for the secrets kept in settings.xml. The key is derived from the shared secret; the
    /// result is the prefix followed by the Base64 of the IV and the cipher text.
    /// </summary>
    public class Crypto
    {
        /// <summary>
        /// A fixed salt makes one secret always derive one key, so changing it leaves every stored
        /// value unreadable.
        /// </summary>
        private static readonly byte[] salt = Encoding.ASCII.GetBytes("HelloDoor.settings");

        public static string EncryptStringAES(string plainText, string sharedSecret, string prefix)
        {
            using (Aes aes = CreateAes(sharedSecret))
            using (MemoryStream output = new MemoryStream())
            {
                output.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                using (StreamWriter writer = new StreamWriter(crypto))
                {
                    writer.Write(plainText);
                }
                // The writer and CryptoStream are disposed by this point, so the final padded
                // block is already in output.
                return prefix + Convert.ToBase64String(output.ToArray());
            }
        }

        public static string DecryptStringAES(string cipherText, string sharedSecret, string prefix)
        {
            byte[] data = Convert.FromBase64String(cipherText.Substring(prefix.Length));
            using (Aes aes = CreateAes(sharedSecret))
            {
                // AES blocks are 128 bits, so this takes the first 16 bytes as the IV.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (MemoryStream input = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (CryptoStream crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(crypto))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static Aes CreateAes(string sharedSecret)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, salt))
            {
                aes.Key = key.GetBytes(aes.KeySize / 8);
            }
            return aes;
        }
    }
}
