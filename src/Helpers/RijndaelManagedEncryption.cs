/*
 * EncryptRijndael and DecryptRijndael are inverses that share CreateRijndael for the key, so a
 * value decrypts only with the same passphrase, SaltSize and Iterations. Encryption writes salt,
 * IV and cipher text into one buffer, and decryption cuts them back out by their fixed lengths.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ADBulkContacts.Common.Helpers
{
    /// <summary>
    /// Encrypts text with a key derived from a passphrase. The Base64 result holds a random salt
    /// and IV in front of the cipher text, so the same text encrypts differently each time.
    /// </summary>
    public static class RijndaelManagedEncryption
    {
        private const int SaltSize = 16;
        /// <summary>
        /// PBKDF2 rounds; values encrypted under one count do not decrypt under another.
        /// </summary>
        private const int Iterations = 10000;

        public static string EncryptRijndael(string text, string passphrase)
        {
            var salt = new byte[SaltSize];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(salt);
            }
            using (var rijndael = CreateRijndael(passphrase, salt))
            using (var output = new MemoryStream())
            {
                output.Write(salt, 0, salt.Length);
                output.Write(rijndael.IV, 0, rijndael.IV.Length);
                using (var cryptoStream = new CryptoStream(output, rijndael.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    cryptoStream.Write(bytes, 0, bytes.Length);
                }
                // The CryptoStream must be disposed first, since that writes the final padded
                // block. Example: 5 bytes of text pad to 16, so 16 salt + 16 IV + 16 = 48 bytes,
                // or 64 Base64 characters.
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string DecryptRijndael(string cipherText, string passphrase)
        {
            var bytes = Convert.FromBase64String(cipherText);
            var salt = new byte[SaltSize];
            Array.Copy(bytes, salt, SaltSize);
            using (var rijndael = CreateRijndael(passphrase, salt))
            {
                // RijndaelManaged's default block is 128 bits, so the IV is 16 bytes and the
                // cipher text starts at offset 32.
                var iv = new byte[rijndael.BlockSize / 8];
                Array.Copy(bytes, SaltSize, iv, 0, iv.Length);
                rijndael.IV = iv;
                using (var decryptor = rijndael.CreateDecryptor())
                {
                    var offset = SaltSize + iv.Length;
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, offset, bytes.Length - offset));
                }
            }
        }

        private static RijndaelManaged CreateRijndael(string passphrase, byte[] salt)
        {
            using (var keyBytes = new Rfc2898DeriveBytes(passphrase, salt, Iterations))
            {
                // KeySize is set first so that the 32-byte derived key (256 bits) is accepted. The
                // IV stays the random one made with the instance, and DecryptRijndael overwrites
                // it.
                return new RijndaelManaged { KeySize = 256, Key = keyBytes.GetBytes(32) };
            }
        }
    }
}
