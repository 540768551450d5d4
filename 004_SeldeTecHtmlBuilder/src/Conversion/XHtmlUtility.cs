using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;

namespace SeldeTec.HtmlBuilder.Conversion
{
    /// <summary>
    /// Utility methods.
    /// </summary>
    public static class XHtmlUtility
    {
        #region Public Methods

        /// <summary>
        /// Highlight search terms within an XmlNode tree.
        /// </summary>
        /// <param name="xmlNode">The node to search.</param>
        /// <param name="getHighlightDetails">Client callback to determine whether text should be replaced.</param>
        public static void HighlightSearchTerms(XmlNode xmlNode, GetHighlightDetails getHighlightDetails)
        {
            // All changes are collected first and applied afterwards. Inserting nodes during the
            // recursive walk would alter the ChildNodes lists being walked.
            Dictionary<XmlText, List<HighlightDetails>> textNodes = new Dictionary<XmlText, List<HighlightDetails>>();
            RecurseCollectTextChanges(xmlNode, getHighlightDetails, textNodes);

            foreach (KeyValuePair<XmlText, List<HighlightDetails>> pair in textNodes)
            {
                List<HighlightDetails> list = pair.Value;
                XmlText originalText = pair.Key;

                // Sort the results in order
                list.Sort(new Comparison<HighlightDetails>(
                    delegate(HighlightDetails h1, HighlightDetails h2)
                    {
                        return h1.FirstCharacter.CompareTo(h2.FirstCharacter);
                    })
                );

                // Remove overlapping results
                for (int i = 1; i < list.Count; )
                {
                    HighlightDetails h1 = list[i - 1];
                    HighlightDetails h2 = list[i];

                    // Ranges are inclusive and compared with the last kept range, so the one that
                    // starts earlier wins. For example, 2–5 and 4–8 keep only 2–5, while 2–5 and
                    // 6–8 keep both. List.Sort is not stable, so with equal starts it is
                    // unspecified which range survives.
                    if (h2.FirstCharacter <= h1.LastCharacter)
                    {
                        list.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }

                // When any ancestor is a span, every piece, plain text included, becomes a span.
                // Each copies the parent's attributes and is placed after the parent element. The
                // parent stays in place; only the original text is removed from it.
                if (HasSpanParent(originalText))
                {
                    XmlNode beforeNode = originalText.ParentNode;
                    XmlNode insertNode = beforeNode;

                    // For example, text "abcdef" with range 2–3 splits into "ab", "cd" and "ef",
                    // and only "cd" gets the class.
                    int currentPosition = 0;
                    foreach (HighlightDetails details in list)
                    {
                        int firstCharacter = details.FirstCharacter;
                        int lastCharacter = details.LastCharacter;
                        // Clamping keeps Substring in bounds: on a 10-character text, 5–99 becomes
                        // 5–9 and a start of -3 becomes 0. The end is never below the start. A range
                        // that clamps onto text already written, as 12–15 after 0–9, is skipped.
                        firstCharacter = Math.Min(Math.Max(0, firstCharacter), originalText.Length - 1);
                        lastCharacter = Math.Min(Math.Max(firstCharacter, lastCharacter), originalText.Length - 1);
                        if (currentPosition > lastCharacter)
                        {
                            continue;
                        }
                        if (currentPosition < firstCharacter)
                        {
                            insertNode = AddSpan(insertNode, beforeNode, originalText.Value.Substring(currentPosition, (firstCharacter - currentPosition)), null);
                        }
                        currentPosition = details.LastCharacter + 1;
                        insertNode = AddSpan(insertNode, beforeNode, originalText.Value.Substring(firstCharacter, lastCharacter - firstCharacter + 1), details.ClassName);
                    }
                    if (currentPosition < originalText.Value.Length)
                    {
                        insertNode = AddSpan(insertNode, beforeNode, originalText.Value.Substring(currentPosition, originalText.Value.Length - currentPosition), null);
                    }

                    // The original is removed only after all pieces are in place, since inserted
                    // nodes are positioned relative to it or to its parent.
                    originalText.ParentNode.RemoveChild(originalText);
                }
                else
                {
                    // Each piece goes after the previous one, starting after the original text, so
                    // the reading order is kept.
                    XmlNode insertNode = originalText;

                    int currentPosition = 0;
                    foreach (HighlightDetails details in list)
                    {
                        int firstCharacter = details.FirstCharacter;
                        int lastCharacter = details.LastCharacter;
                        firstCharacter = Math.Min(Math.Max(0, firstCharacter), originalText.Length - 1);
                        lastCharacter = Math.Min(Math.Max(firstCharacter, lastCharacter), originalText.Length - 1);
                        if (currentPosition > lastCharacter)
                        {
                            continue;
                        }
                        if (currentPosition < firstCharacter)
                        {
                            insertNode = AddXmlText(insertNode, originalText, originalText.Value.Substring(currentPosition, (firstCharacter - currentPosition)));
                        }
                        currentPosition = details.LastCharacter + 1;
                        insertNode = AddSpan(insertNode, originalText, originalText.Value.Substring(firstCharacter, lastCharacter - firstCharacter + 1), details.ClassName);
                    }
                    if (currentPosition < originalText.Value.Length)
                    {
                        insertNode = AddXmlText(insertNode, originalText, originalText.Value.Substring(currentPosition, originalText.Value.Length - currentPosition));
                    }

                    originalText.ParentNode.RemoveChild(originalText);
                }
            }
        }

        /// <summary>
        /// Collect the text nodes and the details of the replacements to make.
        /// </summary>
        /// <param name="xmlNode">The node to search.</param>
        /// <param name="getHighlightDetails">Client callback to determine whether text should be replaced.</param>
        /// <param name="textNodes">The dictionary to record the required changes.</param>
        private static void RecurseCollectTextChanges(XmlNode xmlNode, GetHighlightDetails getHighlightDetails, Dictionary<XmlText, List<HighlightDetails>> textNodes)
        {
            // Whitespace-only text nodes are never passed to the callback. The callback must
            // return an array, empty when nothing matches.
            XmlText textNode = xmlNode as XmlText;
            if (textNode != null && textNode.Value.Trim().Length > 0)
            {
                HighlightDetails[] details = getHighlightDetails(textNode.Value);
                if (details.Length > 0)
                {
                    List<HighlightDetails> element;
                    // Keys are node references, so equal text in different nodes is tracked
                    // separately.
                    if (!textNodes.TryGetValue(textNode, out element))
                    {
                        element = new List<HighlightDetails>();
                        textNodes.Add(textNode, element);
                    }
                    element.AddRange(details);
                }
            }

            foreach (XmlNode subNode in xmlNode.ChildNodes)
            {
                RecurseCollectTextChanges(subNode, getHighlightDetails, textNodes);
            }
        }

        /// <summary>
        /// Create a span and assign the given attributes and text. 
        /// </summary>
        /// <param name="insert">The node after which to add this node.</param>
        /// <param name="original">The original from which to take the document and the attributes.</param>
        /// <param name="text">The text to apply to the span.</param>
        /// <param name="className">The class to apply to the span.</param>
        /// <returns>The created node.</returns>
        private static XmlNode AddSpan(XmlNode insert, XmlNode original, string text, string className)
        {
            // All of the original's attributes are copied. A class attribute, matched in any case,
            // gets className appended after a space, so "note" plus "hit" gives "note hit". Text
            // nodes have no attributes, so their spans get only the class. The span is inserted
            // into the original's parent after insert, so insert must be a child of that parent.
            XmlNode span = original.OwnerDocument.CreateElement("span");
            bool found = false;
            if (original.Attributes != null)
            {
                foreach (XmlAttribute att in original.Attributes)
                {
                    XmlAttribute copy = (XmlAttribute)att.CloneNode(true);
                    if (copy.Name.ToLower() == "class")
                    {
                        copy.Value = String.Format("{0} {1}", copy.Value, className);
                        found = true;
                    }
                    span.Attributes.Append(copy);
                }
            }
            if (!found)
            {
                XmlAttribute classAtt = original.OwnerDocument.CreateAttribute("class");
                classAtt.Value = className;
                span.Attributes.Append(classAtt);
            }

            XmlText newText = original.OwnerDocument.CreateTextNode(text);
            span.AppendChild(newText);
            original.ParentNode.InsertAfter(span, insert);

            return span;
        }

        /// <summary>
        /// Add an xml text entry. 
        /// </summary>
        /// <param name="insert">The node after which to add this node.</param>
        /// <param name="original">The original from which to take the document and the attributes.</param>
        /// <param name="text">The text to apply to the text.</param>
        /// <returns>The create node.</returns>
        private static XmlNode AddXmlText(XmlNode insert, XmlText original, string text)
        {
            // The clone belongs to the same document and differs only in its value.
            XmlText newText = (XmlText)original.CloneNode(true);
            newText.Value = text;
            original.ParentNode.InsertAfter(newText, insert);

            return newText;
        }

        /// <summary>
        /// Walk the parent tree of this node to check if it has a span parent.
        /// </summary>
        /// <param name="node">The node from which to start walking.</param>
        /// <returns>True if a span parent was found, else false.</returns>
        private static bool HasSpanParent(XmlNode node)
        {
            // The node itself is tested, then every ancestor up to the root, ignoring case. Text
            // nodes are named "#text", so for them only ancestors count.
            while (node != null)
            {
                if (node.Name.ToLower() == "span")
                {
                    return true;
                }
                node = node.ParentNode;
            }
            return false;
        }

        /// <summary>
        /// Make links in this XmlNode tree absolute.
        /// </summary>
        /// <param name="xmlNode">The node to alter.</param>
        /// <param name="baseUri">The base URI to construct the absolute links from.</param>
        public static void MakeLinksAbsolute(XmlNode xmlNode, Uri baseUri)
        {
            // Only the href of "a" and the src of "img" are rewritten, at every depth. Element
            // names match in any case, but the attribute lookup by name is case-sensitive.
            foreach (XmlNode subNode in xmlNode.ChildNodes)
            {
                string attName = null;
                switch (subNode.Name.ToLowerInvariant())
                {
                    case "a":
                        {
                            attName = "href";
                            break;
                        }
                    case "img":
                        {
                            attName = "src";
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                if (attName != null)
                {
                    if (subNode.Attributes[attName] != null)
                    {
                        string href = subNode.Attributes[attName].Value.Trim();
                        bool valid = false;
                        // A value wrapped in single quotes with at least one character inside is
                        // unwrapped. It is then written back even when it is already absolute.
                        if (href.StartsWith("'") && href.EndsWith("'") && href.Length > 2)
                        {
                            href = href.Substring(1, href.Length - 2);
                            valid = true;
                        }
                        Uri offering;
                        // Relative values resolve against baseUri by standard URI resolution, so
                        // "../x" climbs one level from the base path. An unquoted value that is
                        // already absolute is left as written. A value is tried as relative first,
                        // so that "/x" is not taken for a file path.
                        if (Uri.TryCreate(href, UriKind.Relative, out offering))
                        {
                            offering = new Uri(baseUri, offering);
                            valid = true;
                        }
                        else
                        {
                            Uri.TryCreate(href, UriKind.Absolute, out offering);
                        }

                        if (valid && offering != null && offering.IsAbsoluteUri)
                        {
                            // AbsoluteUri is the escaped form, so the written value may differ in
                            // escaping from the input.
                            subNode.Attributes[attName].Value = offering.AbsoluteUri;
                        }
                    }
                }

                MakeLinksAbsolute(subNode, baseUri);
            }
        }

        /// <summary>
        /// Remove active elements such as javascript. 
        /// </summary>
        /// <param name="xmlNode">The node to alter.</param>
        public static void RemoveActiveElements(XmlNode xmlNode)
        {
            // This node's attributes are cleaned first. Matching elements are removed whole, so
            // their subtrees are never visited.
            RemoveActiveAttributes(xmlNode);

            List<XmlNode> toRemove = new List<XmlNode>();

            foreach (XmlNode test in xmlNode.ChildNodes)
            {
                switch (test.Name.ToLowerInvariant())
                {
                    case "iframe":
                    case "embed":
                    case "object":
                    case "frame":
                    case "frameset":
                    case "meta":
                    case "bgsound":
                    case "marquee":
                    case "script":
                        {
                            toRemove.Add(test);
                            break;
                        }
                    default:
                        {
                            RemoveActiveElements(test);
                            break;
                        }
                }
            }

            // Removal waits until after the loop, because detaching a node while enumerating
            // ChildNodes would change the list being walked.
            foreach (XmlNode remove in toRemove)
            {
                remove.ParentNode.RemoveChild(remove);
            }
        }

        /// <summary>
        /// Remove event handler attributes and script URLs from a node.
        /// </summary>
        /// <param name="xmlNode">The node to alter.</param>
        private static void RemoveActiveAttributes(XmlNode xmlNode)
        {
            if (xmlNode.Attributes == null)
            {
                return;
            }

            List<XmlAttribute> toRemove = new List<XmlAttribute>();
            foreach (XmlAttribute att in xmlNode.Attributes)
            {
                // Whitespace and control characters are dropped, leading quotes trimmed and case
                // lowered before the test. So "Java\tScript:" and "'javascript:" both reduce to
                // "javascript:".
                string value = new string((att.Value ?? string.Empty).Where(c => !char.IsWhiteSpace(c) && !char.IsControl(c)).ToArray()).TrimStart('\'', '"').ToLowerInvariant();
                // Any attribute whose local name starts with "on", in any case, is removed
                // whatever its value.
                if (att.LocalName.StartsWith("on", StringComparison.OrdinalIgnoreCase) || value.StartsWith("javascript:") || value.StartsWith("vbscript:"))
                {
                    toRemove.Add(att);
                }
            }

            // Attributes are removed after the loop, since the collection cannot change while it
            // is being enumerated.
            foreach (XmlAttribute att in toRemove)
            {
                xmlNode.Attributes.Remove(att);
            }
        }
        #endregion
        #region Class HighlightDetails
        /// <summary>
        /// Holds highlight details.
        /// </summary>
        public sealed class HighlightDetails
        {
            /// <summary>
            /// Both positions are zero-based and inclusive indexes into the text node's value, so
            /// 4–6 covers three characters.
            /// </summary>
            private string _className;
            private int _firstCharacter;
            private int _lastCharacter;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="className">The css class name to apply.</param>
            /// <param name="firstCharacter">The first character of the text to apply the class to.</param>
            /// <param name="lastCharacter">The last character of the text to apply the class to.</param>
            public HighlightDetails(string className, int firstCharacter, int lastCharacter)
            {
                _className = className;
                _firstCharacter = firstCharacter;
                _lastCharacter = lastCharacter;
            }

            /// <summary>
            /// The first character of the text to apply the class to.
            /// </summary>
            public int FirstCharacter
            {
                [DebuggerStepThrough]
                get { return _firstCharacter; }
            }

            /// <summary>
            /// The last character of the text to apply the class to.
            /// </summary>
            public int LastCharacter
            {
                [DebuggerStepThrough]
                get { return _lastCharacter; }
            }

            /// <summary>
            /// The css class name to apply.
            /// </summary>
            public string ClassName
            {
                [DebuggerStepThrough]
                get { return _className; }
            }
        }
        #endregion
        #region Delegates
        /// <summary>
        /// An HighlightDetails method.
        /// </summary>
        /// <param name="text">The text to return details for.</param>
        /// <returns>An array of highlight details.</returns>
        public delegate HighlightDetails[] GetHighlightDetails(string text);
        #endregion
    }
}
