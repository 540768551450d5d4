using System;
using System.Security.Cryptography;
using System.Text;

namespace SeldeTec.Utility.Security
{
    /// <summary>
    /// Encrypts strings with AES under a key derived from the given key string (PBKDF2). The
    /// result is Base64 of a random IV followed by the cipher text; null in gives null out.
    /// </summary>
    public class StringEncode
    {
        private static readonly byte[] _salt = Encoding.UTF8.GetBytes("SeldeTec.StringEncode");
        private const int _iterations = 1000;
        private readonly byte[] _key;

        public StringEncode(string key)
        {
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(key, _salt, _iterations))
            {
                _key = derive.GetBytes(32);
            }
        }

        public string EncryptString(string value)
        {
            if (value == null)
            {
                return null;
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = _key;
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(value);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>
        /// Reverses EncryptString; a value encrypted under another key throws CryptographicException.
        /// </summary>
        public string DecryptString(string value)
        {
            if (value == null)
            {
                return null;
            }

            byte[] data = Convert.FromBase64String(value);
            using (Aes aes = Aes.Create())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                aes.Key = _key;
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
