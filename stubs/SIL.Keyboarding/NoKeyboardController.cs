// Stand-in for the SIL.Keyboarding library (not available here): only the members this project calls, written from its callers.

namespace SIL.Keyboarding
{
	/// <summary>
	/// Controller for a machine without a keyboard system: the default keyboard is always active.
	/// </summary>
	internal sealed class NoKeyboardController : IKeyboardController
	{
		public IKeyboardDefinition DefaultKeyboard { get; } = new SystemKeyboardDefinition();

		public void ActivateDefaultKeyboard()
		{
		}
	}
}
