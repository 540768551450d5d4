using System;
using System.Security.Cryptography;
using System.Text;

namespace SeldeTec.Utility.Security
{
    /// <summary>
    /// Turns a string into a Guid made of the MD5 hash of its UTF-8 bytes, so the same string
    /// gives the same Guid on every machine and run.
    /// </summary>
    public sealed class StringToGuidEncoder : IDisposable
    {
        private MD5 _md5 = MD5.Create();

        public Guid Encode(string value)
        {
            return new Guid(_md5.ComputeHash(Encoding.UTF8.GetBytes(value)));
        }

        /// <summary>
        /// Encodes one string with an encoder of its own; gives what Encode gives.
        /// </summary>
        public static Guid OneOffEncode(string value)
        {
            using (StringToGuidEncoder encoder = new StringToGuidEncoder())
            {
                return encoder.Encode(value);
            }
        }

        public void Dispose()
        {
            if (_md5 != null)
            {
                _md5.Clear();
                _md5 = null;
            }
        }
    }
}
