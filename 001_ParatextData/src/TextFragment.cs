/*
 * Two fragment kinds that differ only in FragmentInTextNode: false for an attribute fragment, true
 * for a text fragment.
 */
using System.Xml.XPath;

namespace Paratext.Data
{
	public class AttributeFragment : BaseFragment
	{
		public AttributeFragment(string text, int offset, XPathNavigator nav) : base(text, offset, nav)
		{
		}
		public override bool FragmentInTextNode => false;
	}

	public sealed class TextFragment : BaseFragment
	{
		public TextFragment(string text, int offset, XPathNavigator nav) : base(text, offset, nav)
		{
		}
		public override bool FragmentInTextNode => true;
	}
}
