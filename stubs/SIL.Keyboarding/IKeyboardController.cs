// Stand-in for the SIL.Keyboarding library (not available here): only the members this project calls, written from its callers.

namespace SIL.Keyboarding
{
	/// <summary>
	/// Switches between keyboards.
	/// </summary>
	public interface IKeyboardController
	{
		/// <summary>
		/// The system's default keyboard.
		/// </summary>
		IKeyboardDefinition DefaultKeyboard { get; }

		/// <summary>
		/// Makes the default keyboard the active one.
		/// </summary>
		void ActivateDefaultKeyboard();
	}
}
