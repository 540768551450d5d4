using SeldeTec.Evaluator;
using SeldeTec.Evaluator.Types;
using SeldeTec.Utility.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace SeldeTec.HtmlBuilder.Tags
{
    /// <summary>
    /// An iterator tag.
    /// </summary>
    public sealed class IteratorTag : ITag
    {
        /// <summary>
        /// The XmlNode name for this tag.
        /// </summary>
        public string NodeMatch
        {
            get { return "iterator"; }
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
            // Both "over" and "instance" are required attributes.
            string name = node.Attributes["over"].Value;
            string instanceName = node.Attributes["instance"].Value;

            Expression expression = new Expression(name, resolver);
            XmlElement div = node.OwnerDocument.CreateElement("div");

            // The sequence is enumerated in full once, before any child is built. A null result
            // throws at the foreach.
            IEnumerable instance = expression.Evaluate<IEnumerable>();
            List<object> instances = new List<object>();
            foreach (object obj in instance)
            {
                instances.Add(obj);
            }

            foreach (object obj in instances)
            {
                // Each item gets a fresh copy of the resolver, so a pass sees only its own
                // instance variable. An empty sequence gives an empty array.
                CompositeResolver copyResolver = resolver.Copy();
                copyResolver.AddVariableResolver(new SingleVariableResolver(instanceName, obj));

                foreach (XmlNode testNode in node.ChildNodes)
                {
                    XmlNode[] subNodes = builder.Build(testNode, copyResolver, Progress.Empty);
                    foreach (XmlNode subNode in subNodes)
                    {
                        XmlNode importNode = div.OwnerDocument.ImportNode(subNode, true);
                        div.AppendChild(importNode);
                    }
                }
            }
            return builder.XmlNodeListToArray(div.ChildNodes);
        }
    }
}
