using System;

namespace NetLoc
{
	/// <summary>
	/// Marks a member whose result lists localization keys, or an enum whose member names are
	/// localized, so that localization tools find them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Enum)]
	public sealed class LocalizeAttribute : Attribute
	{
	}
}
