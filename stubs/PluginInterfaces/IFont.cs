// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A font.
	/// </summary>
	public interface IFont : IEquatable<IFont>
	{
		/// <summary>The font family.</summary>
		string FontFamily { get; }

		/// <summary>The size in points.</summary>
		float Size { get; }

		/// <summary>The language tag used for font rendering.</summary>
		string Language { get; }

		/// <summary>The font features.</summary>
		string Features { get; }
	}
}
