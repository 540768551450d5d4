/*
 * Renders an XML template into an HTML page string. Build indexes the handlers from Tags by
 * NodeMatch, deep-clones the loaded template and walks it with ProcessNode. ProcessNode expands %%
 * expressions in the attributes of runat="server" elements and passes any element that matches a
 * handler to that handler, splicing the returned nodes into its place. The tree is then written
 * after the doctype line through XmlAsciiWriter. Handlers receive the builder as IBuilder, whose
 * Build runs the same walk on a copied fragment and reads the map that Build filled.
 */
#region Using
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using SeldeTec.Utility.Threading;
using System.Text;
using SeldeTec.HtmlBuilder.Tags;
using SeldeTec.HtmlBuilder.Conversion;
using Ev = SeldeTec.Evaluator;
#endregion
namespace SeldeTec.HtmlBuilder
{
	#region Builder Class
	public class Builder : IBuilder
	{
		/// <summary>
		/// Uses the XHTML 1.1 doctype and the given converter for raw tags; the other overload uses
		/// a plain XHtmlConverter.
		/// </summary>
		public Builder( string template, Ev::Types.CompositeResolver resolver, XHtmlConverter xhtmlConverter ) : this( "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.1//EN\" \"http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd\">", template, resolver )
		{
			// The chained constructor already checked and stored the resolver; this replaces the
			// plain XHtmlConverter that it created.
			_baseResolver = resolver;
			_xhtmlConverter = xhtmlConverter;
		}
		#region Constructor
		public Builder( string docType, string template, Ev::Types.CompositeResolver resolver )
		{
			if( docType == null )
				throw new ArgumentNullException( "docType" );
			if( template == null )
				throw new ArgumentNullException( "template" );
			if( resolver == null )
				throw new ArgumentNullException( "resolver" );

			this._docType = docType;
			this._baseResolver = resolver;
			this._xhtmlConverter = new XHtmlConverter();
			this._xmlDoc = new XmlDocument();
			// External resources that the template references, such as a DTD, are not fetched, and
			// LoadXml throws if the template is not well-formed.
			this._xmlDoc.XmlResolver = null;
			this._xmlDoc.LoadXml( template );
		}
		#endregion

		#region Build
		public string Build()
		{
			#region Create tag map
			// The map is rebuilt on each call; when two handlers share a NodeMatch, the later one
			// in Tags wins.
			_tagMap = new Dictionary<string, ITag>();
			foreach( ITag tag in this.Tags )
				_tagMap[ tag.NodeMatch ] = tag;
			#endregion

			#region Build template
			// Processing a clone leaves _xmlDoc intact, so Build can be called again with the same
			// template.
			XmlNode rootNode = _xmlDoc.CloneNode( true );
			ProcessNode( rootNode, _baseResolver );

			StringBuilder sb = new StringBuilder();
			sb.AppendLine( _docType );
			using( StringWriter writer = new StringWriter( sb ) )
				using( XmlAsciiWriter xmlWriter = new XmlAsciiWriter( writer ) )
					rootNode.WriteTo( xmlWriter );
			return sb.ToString();
			#endregion
		}
		#endregion

		#region Properties

		#region Tags
		protected virtual ITag[] Tags
		{
			get
			{
				ITag[] tags = new ITag[] {
					new DataTag(),
					new RawTag( _xhtmlConverter ),
					new IteratorTag(),
					new ConditionTag(),
					new CastTag()
				};
				return tags;
			}
		}
		#endregion

		#endregion

		#region ProcessNode
		private void ProcessNode( XmlNode xmlNode, Ev::Types.CompositeResolver resolver )
		{
			// Text and other non-element nodes have null Attributes, so they are never treated as
			// tags.
			XmlAttribute runat = xmlNode.Attributes == null ? null : xmlNode.Attributes.GetNamedItem( "runat" ) as XmlAttribute;
			bool useChildren = true;
			if( runat != null )
			{
				#region Process tag element
				// Any other runat value throws; the attribute is removed so it never appears in
				// the output.
				if( runat.Value != "server" )
					throw new InvalidOperationException( string.Format( "Unknown runat action '{0}'.", runat.Value ) );
				xmlNode.Attributes.Remove( runat );
				foreach( XmlAttribute xmlAttribute in xmlNode.Attributes )
				{
					string attributeValue = xmlAttribute.Value;
					// Odd-numbered parts are expressions: "a%%x%%b" splits into {"a","x","b"} and
					// becomes "a" + x evaluated as a string + "b", while "a%%x" gives an even
					// count and throws.
					string[] parts = attributeValue.Split( new string[] { "%%" }, StringSplitOptions.None );
					if( parts.Length > 1 )
					{
						if( parts.Length % 2 != 1 )
							throw new InvalidOperationException( "Mismatched '%%' in attribute." );
						string finalText = parts[0];
						for( int i = 1; i < parts.Length; i++ )
						{
							if( i % 2 == 1 )
							{
								Ev::Expression expression = new Ev::Expression( parts[i], resolver );
								string s = expression.Evaluate<string>();
								finalText += s;
							}
							else
								finalText += parts[i];
						}
						xmlAttribute.Value = finalText;
					}
				}
				// A runat element with no handler stays in place, and its children are walked as
				// usual.
				if( _tagMap.ContainsKey( xmlNode.Name ) )
				{
					ITag tag = _tagMap[ xmlNode.Name ];
					XmlNode[] xmlNodes = tag.Create( xmlNode, this, resolver );
					// Inserting before the node keeps the returned nodes in order at the node's
					// position; when it is the only child they are appended instead, and the node
					// is removed either way.
					if( xmlNode.ParentNode.ChildNodes.Count == 1 )
						foreach( XmlNode node in xmlNodes )
							xmlNode.ParentNode.AppendChild( node );
					else
						foreach( XmlNode node in xmlNodes )
							xmlNode.ParentNode.InsertBefore( node, xmlNode );
					xmlNode.ParentNode.RemoveChild( xmlNode );
					// Neither the handler's returned nodes nor the original children are walked
					// here.
					useChildren = false;
				}
				#endregion
			}
			if( useChildren )
			{
				// The children are copied first because handlers insert and remove siblings, which
				// would shift the live ChildNodes list.
				List<XmlNode> nodeList = new List<XmlNode>();
				foreach( XmlNode node in xmlNode.ChildNodes )
					nodeList.Add( node );
				foreach( XmlNode node in nodeList )
					ProcessNode( node, resolver );
			}
		}
		#endregion

		#region IBuilder Members

		XmlNode[] IBuilder.Build( XmlNode input, Ev::Types.CompositeResolver resolver, Progress progress )
		{
			XmlDocument xmlDocument = new XmlDocument();
			// The wrapper gives the copy a parent that a handler's replacement nodes can go into;
			// its children, possibly several nodes, are the result.
			XmlElement xmlElement = xmlDocument.CreateElement( "div" );
			XmlNode xmlNode = input.CloneNode( true );
			xmlNode = xmlDocument.ImportNode( xmlNode, true );
			xmlElement.AppendChild( xmlNode );
			this.ProcessNode( xmlNode, resolver );
			return ( this as IBuilder ).XmlNodeListToArray( xmlElement.ChildNodes );
		}

		/// <summary>
		/// Copies a live XmlNodeList into a fixed array that later changes to the tree do not
		/// shift.
		/// </summary>
		XmlNode[] IBuilder.XmlNodeListToArray( XmlNodeList xmlNodeList )
		{
			XmlNode[] output = new XmlNode[ xmlNodeList.Count ];
			int i = 0;
			foreach( XmlNode node in xmlNodeList )
				output[i++] = node;
			return output;
		}

		#endregion

		#region Members
		private string _docType;
		private XmlDocument _xmlDoc;
		private Dictionary<string, ITag> _tagMap;
		private Ev::Types.CompositeResolver _baseResolver;
		private XHtmlConverter _xhtmlConverter;
		#endregion
	}
	#endregion
}
