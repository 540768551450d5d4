using SeldeTec.Evaluator;
using SeldeTec.Evaluator.Types;
using SeldeTec.Utility.Threading;
using System;
using System.Xml;

namespace SeldeTec.HtmlBuilder.Tags
{
    /// <summary>
    /// A cast tag.
    /// </summary>
    public sealed class CastTag : ITag
    {
        /// <summary>
        /// The XmlNode name for this tag.
        /// </summary>
        public string NodeMatch
        {
            get { return "cast"; }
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
            // The value, type and name attributes are all required; a missing one throws
            // NullReferenceException.
            string name = node.Attributes["value"].Value;
            string typeName = node.Attributes["type"].Value;
            string varName = node.Attributes["name"].Value;

            Type type = resolver.Resolve(typeName);
            Expression expression = new Expression(name, resolver);
            object value = expression.Evaluate<object>();
            // A null value, or a value that does not match the type, drops the tag and all its
            // children.
            if (value != null && type.IsAssignableFrom(value.GetType()))
            {
                // The variable is added to a copy, so it is visible to this tag's children only,
                // not to siblings or the caller.
                CompositeResolver copyResolver = resolver.Copy();
                copyResolver.AddVariableResolver(new SingleVariableResolver(varName, type, value));

                // The div is only a container for importing the built nodes. Its children are
                // returned, not the div itself.
                XmlElement div = node.OwnerDocument.CreateElement("div");
                foreach (XmlNode testNode in node.ChildNodes)
                {
                    XmlNode[] subNodes = builder.Build(testNode, copyResolver, Progress.Empty);
                    foreach (XmlNode subNode in subNodes)
                    {
                        XmlNode importNode = div.OwnerDocument.ImportNode(subNode, true);
                        div.AppendChild(importNode);
                    }
                }
                return builder.XmlNodeListToArray(div.ChildNodes);
            }

            return new XmlNode[0];
        }
    }
}
