using SeldeTec.Evaluator;
using SeldeTec.Evaluator.Types;
using SeldeTec.HtmlBuilder.Conversion;
using SeldeTec.Utility.Threading;
using System.Xml;

namespace SeldeTec.HtmlBuilder.Tags
{
    /// <summary>
    /// A raw tag.
    /// </summary>
    public sealed class RawTag : ITag
    {
        private XHtmlConverter _xhtmlConverter;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="xhtmlConverter">The xhtml converter for this tag.</param>
        public RawTag(XHtmlConverter xhtmlConverter)
        {
            _xhtmlConverter = xhtmlConverter;
        }

        /// <summary>
        /// The XmlNode name for this tag.
        /// </summary>
        public string NodeMatch
        {
            get { return "raw"; }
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
            // Unlike the data tag, the string result is converted and parsed as markup, so it
            // becomes real elements.
            string name = node.InnerText;
            Expression expression = new Expression(name, resolver);
            string value = expression.Evaluate<string>();

            // A null result is treated as empty, which produces no nodes.
            if (value == null)
            {
                value = string.Empty;
            }

            XmlElement div = node.OwnerDocument.CreateElement("div");
            string xml = _xhtmlConverter.Apply(value);
            // The hook runs after conversion and before parsing. It receives the converted markup
            // and must return a well-formed fragment, or the InnerXml assignment throws
            // XmlException.
            if (node.Attributes["hook"] != null)
            {
                string hookName = node.Attributes["hook"].Value;
                Expression hookExpression = new Expression(hookName, resolver);
                IHook hook = hookExpression.Evaluate<IHook>();

                // "hook-tag" is optional; without it the hook receives null.
                object tag = null;
                if (node.Attributes["hook-tag"] != null)
                {
                    string hookTagName = node.Attributes["hook-tag"].Value;
                    Expression hookTagExpression = new Expression(hookTagName, resolver);
                    tag = hookTagExpression.Evaluate<object>();
                }

                xml = hook.Apply(xml, tag);
            }
            div.InnerXml = xml;
            return builder.XmlNodeListToArray(div.ChildNodes);
        }
    }
}
