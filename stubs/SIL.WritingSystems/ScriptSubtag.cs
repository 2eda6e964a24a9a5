// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.

namespace SIL.WritingSystems
{
	/// <summary>
	/// A registered ISO 15924 script code.
	/// </summary>
	public class ScriptSubtag : Subtag
	{
		internal ScriptSubtag(string code, string name)
			: base(code, name)
		{
		}
	}
}
