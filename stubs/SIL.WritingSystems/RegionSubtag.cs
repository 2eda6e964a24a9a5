// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.

namespace SIL.WritingSystems
{
	/// <summary>
	/// A registered region code (ISO 3166-1 or UN M.49).
	/// </summary>
	public class RegionSubtag : Subtag
	{
		internal RegionSubtag(string code, string name)
			: base(code, name)
		{
		}
	}
}
