/*
 * Two interfaces exposing an EventHandler, one plain and one generic over EventArgs.
 */
using System;

namespace PtxUtils
{
	public interface IWeakEventHandler
	{
		EventHandler Handler { get; }
	}

	public interface IWeakEventHandler<E> where E : EventArgs
	{
		EventHandler<E> Handler { get; }
	}
}
