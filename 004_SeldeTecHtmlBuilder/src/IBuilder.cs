using SeldeTec.Evaluator.Types;
using SeldeTec.Utility.Threading;
using System.Xml;

namespace SeldeTec.HtmlBuilder
{
    /// <summary>
    /// A builder that can be used to evaluate nodes of a document.
    /// </summary>
    public interface IBuilder
    {
        /// <summary>
        /// Evaluate an XmlNode and include only the content that the tags allow.
        /// </summary>
        /// <param name="input">The input node to evaluate.</param>
        /// <param name="resolver">The resolver used to resolve expressions.</param>
        /// <param name="progress">The progress so far.</param>
        /// <returns>An array of nodes.</returns>
        XmlNode[] Build(XmlNode input, CompositeResolver resolver, Progress progress);

        /// <summary>
        /// Convert an XmlNodeList to an array of nodes.
        /// </summary>
        /// <param name="xmlNodeList">The xml node list to convert.</param>
        /// <returns>An array of nodes.</returns>
        XmlNode[] XmlNodeListToArray(XmlNodeList xmlNodeList);
    }
}
