using System;

namespace Microsoft.CodeAnalysis
{
	/// <summary>
	/// The microsoft compiler sometimes uses this attribute that must be present in the current assembly
	/// in order for it to work.
	/// </summary>
	internal sealed class EmbeddedAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EmbeddedAttribute"/> class.
		/// </summary>
		public EmbeddedAttribute() { }
	}
}
