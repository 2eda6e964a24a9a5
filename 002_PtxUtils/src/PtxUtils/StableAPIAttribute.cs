using System;

namespace PtxUtils
{
	/// <summary>
	/// Marks a type or member as part of the stable API: its name and meaning are kept from one
	/// version to the next, since callers outside this library rely on them.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public sealed class StableAPIAttribute : Attribute
	{
	}
}
