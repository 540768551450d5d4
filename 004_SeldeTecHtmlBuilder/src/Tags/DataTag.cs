using SeldeTec.Evaluator;
using SeldeTec.Evaluator.Types;
using System.Xml;

namespace SeldeTec.HtmlBuilder.Tags
{
    /// <summary>
    /// A data tag.
    /// </summary>
    public sealed class DataTag : ITag
    {
        /// <summary>
        /// The XmlNode name for this tag.
        /// </summary>
        public string NodeMatch
        {
            get { return "data"; }
        }

        /// <summary>
        /// Create the nodes for this tag.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="builder">The builder currently being used.</param>
        /// <param name="resolver">The resolver to use in the evaluation.</param>
        /// <returns>The array of nodes.</returns>
        public XmlNode[] Create(XmlNode node, IBuilder builder, CompositeResolver resolver)
        {
            // The whole inner text is one expression. Its result becomes a single text node, so
            // any markup in the value stays literal text instead of becoming elements.
            string name = node.InnerText;
            Expression expression = new Expression(name, resolver);
            string value = expression.Evaluate<string>();

            XmlText result = node.OwnerDocument.CreateTextNode(value);
            return new XmlNode[] { result };
        }
    }
}
