/*
 * Delegates taking an event handler, plain or generic over EventArgs.
 */
using System;

namespace PtxUtils
{
	public delegate void UnregisterCallback(EventHandler eventHandler);
	public delegate void UnregisterCallback<E>(EventHandler<E> eventHandler) where E : System.EventArgs;
}
