// Stand-in for the SIL.Keyboarding library (not available here): only the members this project calls, written from its callers.

namespace SIL.Keyboarding
{
	/// <summary>
	/// Entry point to the keyboard system.
	/// </summary>
	public static class Keyboard
	{
		/// <summary>
		/// The keyboard controller. There is no keyboard system here, so it only knows the
		/// system's default keyboard and activating it changes nothing.
		/// </summary>
		public static IKeyboardController Controller { get; } = new NoKeyboardController();
	}
}
