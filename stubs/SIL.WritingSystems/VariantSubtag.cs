// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.

namespace SIL.WritingSystems
{
	/// <summary>
	/// A registered variant, or a private-use subtag that follows "x-" in a tag.
	/// </summary>
	public class VariantSubtag : Subtag
	{
		internal VariantSubtag(string code, string name)
			: base(code, name)
		{
		}
	}
}
