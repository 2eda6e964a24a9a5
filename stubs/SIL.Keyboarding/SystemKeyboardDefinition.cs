// Stand-in for the SIL.Keyboarding library (not available here): only the members this project calls, written from its callers.
using System.Globalization;

namespace SIL.Keyboarding
{
	/// <summary>
	/// The system's own keyboard layout, named after the current culture (e.g. "en-US"), or
	/// "system-default" under the invariant culture.
	/// </summary>
	internal sealed class SystemKeyboardDefinition : IKeyboardDefinition
	{
		public string Id { get; } = CultureInfo.CurrentCulture.Name.Length > 0 ? CultureInfo.CurrentCulture.Name : "system-default";
	}
}
