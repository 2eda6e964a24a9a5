// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A color as a 32-bit ARGB number (#AARRGGBB).
	/// </summary>
	public readonly struct ArgbColor
	{
		/// <summary>Creates a color.</summary>
		public ArgbColor(int argb)
		{
			Argb = argb;
		}

		/// <summary>The color as a 32-bit ARGB number.</summary>
		public int Argb { get; }
	}
}
