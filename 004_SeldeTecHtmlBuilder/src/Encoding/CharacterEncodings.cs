/*
 * Maps HTML character encodings to CharacterEncoding objects through one shared, lazily built
 * instance. GetEncoding first calls EnsureEncodings. On the first call, EnsureEncodings reads the
 * Encodings.xml manifest resource, turns each Encoding element's Unicode attribute into a string
 * of characters, and fills a dictionary keyed by the element's Html attribute. Later calls reuse
 * that dictionary.
 */
using SeldeTec.Utility.Assemblies;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace SeldeTec.HtmlBuilder.Encoding
{
    /// <summary>
    /// The collection of character encodings.
    /// </summary>
    public sealed class CharacterEncodings
    {
        /// <summary>
        /// Digit table for the Unicode attribute: a digit's index is its value, so only uppercase
        /// hex digits map to 0 to 15.
        /// </summary>
        private const string Hex = "0123456789ABCDEF";

        private static CharacterEncodings _instance;
        /// <summary>
        /// Stays null until EnsureEncodings first runs; keyed by the Html attribute text.
        /// </summary>
        private Dictionary<string, CharacterEncoding> _mapHtmlEncoding;

        /// <summary>
        /// Private constructor.
        /// </summary>
        private CharacterEncodings()
        {
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static CharacterEncodings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CharacterEncodings();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Get an individual character encoding.
        /// </summary>
        /// <param name="htmlEncoding">The original encoded character.</param>
        /// <returns></returns>
        public CharacterEncoding GetEncoding(string htmlEncoding)
        {
            if (htmlEncoding == null)
            {
                throw new System.ArgumentNullException("htmlEncoding");
            }

            // The resource is read on the first lookup only, not when the instance is created.
            EnsureEncodings();

            CharacterEncoding result;
            if (_mapHtmlEncoding.TryGetValue(htmlEncoding, out result))
            {
                return result;
            }
            // An encoding with no matching Encoding element gives null rather than an exception.
            return null;
        }

        /// <summary>
        /// Ensure the encodings are loaded.
        /// </summary>
        private void EnsureEncodings()
        {
            if (_mapHtmlEncoding != null)
            {
                return;
            }

            ManifestResources resources = new ManifestResources("SeldeTec.HtmlBuilder.Encoding");
            List<CharacterEncoding> encodings = new List<CharacterEncoding>();

            XmlDocument doc = resources.GetXmlDocument("Encodings.xml");
            foreach (XmlNode node in doc.SelectNodes("//Encoding"))
            {
                string htmlEncoding = node.Attributes["Html"].Value;
                string unicodeEncoding = node.Attributes["Unicode"].Value;
                string unicodeValue = string.Empty;
                // Every four hex digits make one character, so "00410042" gives two characters.
                // Integer division drops a trailing group shorter than four digits.
                for (int i = 0; i < unicodeEncoding.Length / 4; i++)
                {
                    int w = Hex.IndexOf(unicodeEncoding[i * 4 + 0]);
                    int x = Hex.IndexOf(unicodeEncoding[i * 4 + 1]);
                    int y = Hex.IndexOf(unicodeEncoding[i * 4 + 2]);
                    int z = Hex.IndexOf(unicodeEncoding[i * 4 + 3]);
                    // Each digit is shifted into its own four bits: for "00A9", w=0, x=0, y=10 and
                    // z=9 give 0xA9.
                    char c = (char)((w << 12) + (x << 8) + (y << 4) + z);
                    unicodeValue += c;
                }
                CharacterEncoding encoding = new CharacterEncoding(unicodeValue, htmlEncoding);
                encodings.Add(encoding);
            }

            _mapHtmlEncoding = new Dictionary<string, CharacterEncoding>();
            foreach (CharacterEncoding encoding in encodings)
            {
                // Indexer assignment, so a duplicate Html value keeps the last element read
                // instead of throwing.
                _mapHtmlEncoding[encoding.HtmlEncoding] = encoding;
            }
        }
    }
}
