// Stand-in for the SIL.Keyboarding library (not available here): only the members this project calls, written from its callers.

namespace SIL.Keyboarding
{
	/// <summary>
	/// A keyboard (input method) known to the keyboard system.
	/// </summary>
	public interface IKeyboardDefinition
	{
		/// <summary>
		/// The keyboard's identifier.
		/// </summary>
		string Id { get; }
	}
}
