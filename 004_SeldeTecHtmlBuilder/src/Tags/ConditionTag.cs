using SeldeTec.Evaluator;
using SeldeTec.Evaluator.Types;
using SeldeTec.Utility.Threading;
using System.Xml;

namespace SeldeTec.HtmlBuilder.Tags
{
    /// <summary>
    /// A condition tag.
    /// </summary>
    public sealed class ConditionTag : ITag
    {
        /// <summary>
        /// The XmlNode name for this tag.
        /// </summary>
        public string NodeMatch
        {
            get { return "condition"; }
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
            // The "if" attribute is required, and its expression must evaluate to a bool.
            string name = node.Attributes["if"].Value;
            Expression expression = new Expression(name, resolver);
            bool include = expression.Evaluate<bool>();
            if (include)
            {
                // Children are built with the caller's resolver, since this tag adds no variables.
                // The div is only a container and is not returned.
                XmlElement div = node.OwnerDocument.CreateElement("div");
                foreach (XmlNode testNode in node.ChildNodes)
                {
                    XmlNode[] subNodes = builder.Build(testNode, resolver, Progress.Empty);
                    foreach (XmlNode subNode in subNodes)
                    {
                        XmlNode importNode = div.OwnerDocument.ImportNode(subNode, true);
                        div.AppendChild(importNode);
                    }
                }
                return builder.XmlNodeListToArray(div.ChildNodes);
            }

            // A false condition removes the tag together with all its children.
            return new XmlNode[0];
        }
    }
}
