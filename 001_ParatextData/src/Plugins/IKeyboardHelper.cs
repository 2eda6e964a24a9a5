using SIL.Keyboarding;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// The host application's keyboard handling: which keyboard a project uses and how to switch to it.
	/// </summary>
	public interface IKeyboardHelper
	{
		/// <summary>The keyboard set for the project; null when none is set.</summary>
		IKeyboardDefinition GetKeyboard(ScrText scrText);

		/// <summary>Switches to the keyboard.</summary>
		void Activate(IKeyboardDefinition keyboard);
	}
}
