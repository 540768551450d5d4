using SeldeTec.Evaluator.Types;
using System.Xml;

namespace SeldeTec.HtmlBuilder
{
    /// <summary>
    /// A tag to evaluate to produce valid nodes.
    /// </summary>
    public interface ITag
    {
        /// <summary>
        /// The XmlNode name for this tag.
        /// </summary>
        string NodeMatch { get; }

        /// <summary>
        /// Create the nodes for this tag.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="builder">The builder currently being used.</param>
        /// <param name="resolver">The resolver to use in the evaluation.</param>
        /// <returns>The array of nodes.</returns>
        XmlNode[] Create(XmlNode node, IBuilder builder, CompositeResolver resolver);
    }
}
