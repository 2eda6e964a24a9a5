/*
 * Cancellation modes for progress work, each marked StableAPI; Abortable is marked Obsolete.
 */
using System;

namespace PtxUtils.Progress
{
	[StableAPI]
	public enum CancelModes
	{
		[StableAPI]
		None,
		[StableAPI]
		Cancelable,
		[Obsolete()]
		[StableAPI]
		Abortable
	}
}
