using System.Xml.XPath;

namespace Paratext.Data
{
	/// <summary>
	/// The common part of text and attribute fragments.
	/// </summary>
	public abstract class BaseFragment : IFragment
	{
		/// <summary>
		/// A fragment of the given text at the given USFM offset, from the given node (not kept).
		/// </summary>
		protected BaseFragment(string text, int offset, XPathNavigator nav)
		{
			Text = text;
			Offset = offset;
		}

		/// <summary>The text as written in the USFM.</summary>
		public string Text { get; }

		/// <summary>The offset of the text in the USFM.</summary>
		public int Offset { get; }

		/// <summary>True when the text is a text node (not an attribute value).</summary>
		public abstract bool FragmentInTextNode { get; }

		/// <summary>The text and its offset.</summary>
		public override string ToString()
		{
			return Offset + ": " + Text;
		}
	}
}
