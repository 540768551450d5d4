/*
 * Maps one character to its replacement character through one shared, lazily built instance.
 * GetRemapping first calls EnsureRemappings. On the first call, EnsureRemappings reads each
 * Mapping element of the Remappings.xml manifest resource, parses its From and To attributes as
 * hexadecimal code points, and keys the results by the From character. Later calls reuse that
 * dictionary.
 */
using SeldeTec.Utility.Assemblies;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace SeldeTec.HtmlBuilder.Encoding
{
    /// <summary>
    /// A collection of character remappings.
    /// </summary>
    public sealed class CharacterRemappings
    {
        private static CharacterRemappings _instance;
        /// <summary>
        /// Stays null until EnsureRemappings first runs.
        /// </summary>
        private Dictionary<char, CharacterRemapping> _mapRemappings;

        /// <summary>
        /// Private constructor.
        /// </summary>
        private CharacterRemappings()
        {
        }

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static CharacterRemappings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CharacterRemappings();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Get an individual character remapping.
        /// </summary>
        /// <param name="from">The original Unicode value to get a remapping for.</param>
        /// <returns></returns>
        public CharacterRemapping GetRemapping(char from)
        {
            // The resource is read on the first lookup only, not when the instance is created.
            EnsureRemappings();

            CharacterRemapping result;
            if (_mapRemappings.TryGetValue(from, out result))
            {
                return result;
            }
            // A character with no Mapping element gives null.
            return null;
        }

        /// <summary>
        /// Ensure the character remappings are loaded.
        /// </summary>
        private void EnsureRemappings()
        {
            if (_mapRemappings != null)
            {
                return;
            }

            ManifestResources resources = new ManifestResources("SeldeTec.HtmlBuilder.Encoding");
            List<CharacterRemapping> remappings = new List<CharacterRemapping>();

            XmlDocument doc = resources.GetXmlDocument("Remappings.xml");
            foreach (XmlNode node in doc.SelectNodes("//Mapping"))
            {
                string fromValue = node.Attributes["From"].Value;
                string toValue = node.Attributes["To"].Value;

                // AllowHexSpecifier parses bare hex digits with no 0x prefix, so "2019" gives
                // 0x2019. The char cast keeps only the low 16 bits, so "1F600" would become
                // 0xF600.
                char from = (char)int.Parse(fromValue, NumberStyles.AllowHexSpecifier);
                char to = (char)int.Parse(toValue, NumberStyles.AllowHexSpecifier);

                CharacterRemapping remapping = new CharacterRemapping(from ,to);
                remappings.Add(remapping);
            }

            _mapRemappings = new Dictionary<char, CharacterRemapping>();
            foreach (CharacterRemapping remapping in remappings)
            {
                // Indexer assignment, so a duplicate From character keeps the last Mapping read
                // instead of throwing.
                _mapRemappings[remapping.From] = remapping;
            }
        }
    }
}
