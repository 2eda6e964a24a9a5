using System;

namespace NetLoc
{
	/// <summary>
	/// Marks a member whose result lists localization keys, so that localization tools find them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class LocalizeAttribute : Attribute
	{
	}
}
