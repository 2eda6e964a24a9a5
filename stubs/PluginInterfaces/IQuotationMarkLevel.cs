// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The marks of one quotation level.
	/// </summary>
	public interface IQuotationMarkLevel
	{
		/// <summary>The opening mark.</summary>
		string Opener { get; }

		/// <summary>The closing mark.</summary>
		string Closer { get; }

		/// <summary>The continuer mark.</summary>
		string Continuer { get; }
	}
}
