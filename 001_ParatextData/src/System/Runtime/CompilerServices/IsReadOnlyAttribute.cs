using System;

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// The microsoft compiler sometimes uses this attribute that must be present in the current assembly
	/// in order for it to work.
	/// </summary>
	internal sealed class IsReadOnlyAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IsReadOnlyAttribute"/> class.
		/// </summary>
		public IsReadOnlyAttribute() { }
	}
}
