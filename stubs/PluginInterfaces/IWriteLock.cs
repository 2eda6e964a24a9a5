// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A plug-in's lock for writing; disposing it releases the lock.
	/// </summary>
	public interface IWriteLock : IDisposable
	{
		/// <summary>Sends the change notifications pending so far.</summary>
		void SendNotifications();
	}
}
