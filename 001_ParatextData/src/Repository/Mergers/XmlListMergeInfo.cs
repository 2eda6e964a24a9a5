using System.Xml.XPath;

namespace Paratext.Data.Repository.Mergers
{
    /// <summary>
    /// Encapsulates the info needed to merge a list of identifyable XML objects
    /// </summary>
    public sealed class XmlListMergeInfo
    {
        /// <summary>
        /// The root element of an ordered list of objects
        /// </summary>
        public readonly XPathExpression Root;

        /// <summary>
        /// XPath to the element that contains the unique key for an object in the list
        /// </summary>
        public readonly XPathExpression ChildKey;

        /// <summary>
        /// Makes an XML list merge info object, with expressions that need to be compiled
        /// </summary>
        /// <param name="rootExpr">An Xpath expression that compiles to a description of the root element of
        /// a dictionary's entries</param>
        /// <param name="childKeyExpr">An Xpath expression that compiles to a description of the elements
        /// used to identify unique entries</param>
        public XmlListMergeInfo(string rootExpr, string childKeyExpr)
        {
            // Compiling once here lets the expressions be reused for every merge without parsing
            // them again; an invalid expression makes XPathExpression.Compile throw, so no
            // instance is created.
            Root = XPathExpression.Compile(rootExpr);
            ChildKey = XPathExpression.Compile(childKeyExpr);
        }

        /// <summary>
        /// Makes an XML list merge info object from already-compiled paths
        /// </summary>
        /// <param name="root">An Xpath expression that compiles to a description of the root element of
        /// a dictionary's entries</param>
        /// <param name="childKey">An Xpath expression that compiles to a description of the elements
        /// used to identify unique entries</param>
        public XmlListMergeInfo(XPathExpression root, XPathExpression childKey)
        {
            // The expressions are stored as given, with no compiling or checking.
            Root = root;
            ChildKey = childKey;
        }
    }
}
