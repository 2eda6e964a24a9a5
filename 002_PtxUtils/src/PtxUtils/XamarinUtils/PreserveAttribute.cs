using System;

namespace PtxUtils.XamarinUtils
{
	/// <summary>
	/// Marks code that a linker trimming unused code must keep (it is reached by reflection).
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public sealed class PreserveAttribute : Attribute
	{
	}
}
