namespace Paratext.Data
{
	/// <summary>
	/// A piece of USX text or attribute value and where its USFM form starts in the USFM made
	/// from the USX (<see cref="UsxFragmenter"/>).
	/// </summary>
	public interface IFragment
	{
		/// <summary>The text as written in the USFM.</summary>
		string Text { get; }

		/// <summary>The offset of the text in the USFM.</summary>
		int Offset { get; }

		/// <summary>True when the text is a text node (not an attribute value).</summary>
		bool FragmentInTextNode { get; }
	}
}
