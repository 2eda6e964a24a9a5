using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using Paratext.Data.DBLServices;
using SIL.Scripture;
using System.Xml.Xsl;

namespace Paratext.Data.DBLServices 
{
    public static class XPathToXML
    {
        /// <summary> Creates an xpath node in the XmlDocument indicated when necessary.
        /// </summary>
        /// <returns> Node at end of xpath.
        /// </returns>
        public static XmlNode CreateXPath(XmlDocument doc, string xpath)
        {
            // The xpath must start with '/', because the first character is dropped without being
            // checked. Each step is then resolved relative to the node found or created before it.
            XmlNode node = doc;
            foreach (var step in xpath.Substring(1).Split('/')) // Remove initial '/'
            {
                // Each step is evaluated as an XPath expression, so a step such as
                // name[@subtype='x'] matches only the element carrying that attribute.
                var matching = node.SelectNodes(step);
                // A step has to identify at most one node, because the walk cannot choose between
                // several matches.
                if (matching.Count > 1)
                    throw new ApplicationException("Xpath '"+ xpath +"' was not found multiple times!");
                if (matching.Count == 1)
                {
                    node = matching[0];
                }
                else
                {
                    // A missing "@name" step adds an empty attribute and continues from it, so it
                    // should be the last step.
                    if (step.StartsWith("@"))
                    {
                        var attrib = doc.CreateAttribute(step.Substring(1));
                        node.Attributes.Append(attrib);
                        node = attrib;
                    }
                    else
                    {
                        string name;
                        string attr = null;
                        if (step.Contains("["))
                        {
                            string predicate = null;
                            step.SplitOnce("[", out name, out predicate);
                            if (!predicate.EndsWith("]"))
                                throw new ApplicationException("Unsupported XPath (missing ]): "+step);
                            predicate = predicate.Substring(0, predicate.Length - 1);
                            int idx;
                            // A numeric index is only checked, never used. When no match is found,
                            // one new element is appended, so name[3] on an empty parent creates a
                            // single name element.
                            if (!int.TryParse(predicate, out idx))
                            {
                                attr = predicate;
                            }
                        }
                        else
                            name = step;
                        var newNode = doc.CreateElement(name);
                        node.AppendChild(newNode);
                        node = newNode;
                        if (attr != null)
                        {
                            if (!attr.StartsWith("@"))
                                throw new ApplicationException("Unsupported XPath attrib (missing @): "+step);
                            string attrName, attrValue;
                            // Only the form @name='value', with single quotes, is supported. For
                            // example, name[@subtype='abbreviation'] creates <name
                            // subtype="abbreviation"/>.
                            attr.Substring(1).SplitOnce("='", out attrName, out attrValue);
                            if (string.IsNullOrEmpty(attrValue) || !attrValue.EndsWith("'"))
                                throw new ApplicationException("Unsupported XPath attrib: "+step);
                            attrValue = attrValue.Substring(0, attrValue.Length - 1);
                            var newAttr = doc.CreateAttribute(attrName);
                            newAttr.Value = attrValue;
                            node.Attributes.Append(newAttr);
                        }
                    }
                }
            }
            return node;
        }

        /// <summary>
        /// Splits a string into two parts around the first separator encountered (which is not captured).
        /// </summary>
        /// <param name="value"></param>
        /// <param name="separator">A string that must be ordinary searchable text (no regex syntax)</param>
        /// <param name="part1">Portion preceding the separator. If there is no separator, contains the whole string</param>
        /// <param name="part2">Portion after the separator, or null if there is no separator</param>
        public static void SplitOnce (this string value, string separator, out string part1, out string part2)
        {
            // A null input gives "" and null, the same as a string with no separator but empty.
            if (value != null)
            {
                // This is a culture-sensitive ordinal search, which is fine for the ASCII
                // separators used here.
                int index = value.IndexOf(separator);

                if (index < 0)
                {
                    part1 = value;
                    part2 = null;
                }
                else
                {
                    part1 = value.Substring(0, index);
                    part2 = value.Substring(index + separator.Length);
                }
            }
            else
            {
                part1 = "";
                part2 = null;
            }
        }

        /// <summary>
        /// Copy all nodes specified by one Xpath expression to all nodes specified by another expression
        /// </summary>
        /// <param name="sourceMetadata">metadata xml document from which to copy from</param>
        /// <param name="nodesPathToCopy">xpath expression indicating nodes to copy from sourceMetadata</param>
        /// <param name="targetMetadata">metadata xml document which will be permanently modified by the replacement</param>
        /// <param name="nodesPathToReplace">xpath expression indicating nodes which will be replaced by cloned nodes from sourceMetadata</param>
        public static void ReplaceNodes(
            XmlDocument sourceMetadata,
            string nodesPathToCopy,
            XmlDocument targetMetadata,
            string nodesPathToReplace,
            bool preExistingOnly = false)
        {
            var targetNav = targetMetadata.CreateNavigator();
            var sourceNodes = sourceMetadata.CreateNavigator().Select(nodesPathToCopy);
            var targetNodes = targetNav.Select(nodesPathToReplace);

            // When the source has nodes and the target has none, one target node is created so
            // there is a range to replace. With preExistingOnly set, the target is left unchanged.
            if (sourceNodes.Count > 0 && targetNodes.Count == 0)
            {
                if (preExistingOnly)
                    return;

                // add first new target node
                if (XPathToXML.CreateXPath (targetMetadata, nodesPathToReplace + "[" + 1.ToString() + "]") == null)
                {
                    throw new ArgumentException($"Could not add new node at xpath: {nodesPathToReplace}");
                }
            }

            // The target set was selected before any node was created, so after creation the loop
            // finds nothing and the range is only the new node.
            var firstTargetNode = targetNav.SelectSingleNode (nodesPathToReplace);
            var lastTargetNode = firstTargetNode;
            while (targetNodes.MoveNext())
                lastTargetNode = targetNodes.Current;

            // An empty source deletes every target node from the first to the last. When both sets
            // are empty, nothing happens.
            if (sourceNodes.Count == 0)
            {
                // special case where the replace nodes are simply to be deleted
                if (lastTargetNode != null)
                    firstTargetNode.DeleteRange (lastTargetNode);
                return;
            }

            // Replaces the whole sibling range from the first to the last target node, including
            // any nodes between them, with deep copies of all the source nodes in document order.
            using (var writer = firstTargetNode.ReplaceRange (lastTargetNode))
            {
                while (sourceNodes.MoveNext())
                {
                    var sourceNode = sourceNodes.Current;
                    writer.WriteNode(sourceNode, true);
                }
            }
        }
    }
}
