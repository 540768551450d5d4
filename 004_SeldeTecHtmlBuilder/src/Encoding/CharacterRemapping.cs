namespace SeldeTec.HtmlBuilder.Encoding
{
    /// <summary>
    /// Represents a character remapping.
    /// </summary>
    public sealed class CharacterRemapping
    {
        /// <summary>
        /// An immutable pair: a character and the character that replaces it. Both values are set
        /// only by the constructor.
        /// </summary>
        private char _from;
        private char _to;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="from">The original Unicode value.</param>
        /// <param name="to">The new Unicode value.</param>
        public CharacterRemapping(char from, char to)
        {
            _from = from;
            _to = to;
        }

        /// <summary>
        /// The original Unicode value.
        /// </summary>
        public char From
        {
            get { return _from; }
        }

        /// <summary>
        /// The new Unicode value.
        /// </summary>
        public char To
        {
            get { return _to; }
        }
    }
}
