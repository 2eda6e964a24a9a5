// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// An error reported to a plug-in.
	/// </summary>
	public class ParatextPluginException : Exception
	{
		/// <summary>Wraps the error that occurred.</summary>
		public ParatextPluginException(Exception innerException)
			: base(innerException?.Message, innerException)
		{
		}
	}
}
