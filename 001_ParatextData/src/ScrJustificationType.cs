namespace Paratext.Data
{
	/// <summary>
	/// The justification of a paragraph style (\Justification in a stylesheet).
	/// </summary>
	public enum ScrJustificationType
	{
		/// <summary>Left (start) aligned.</summary>
		scLeft,
		/// <summary>Centered.</summary>
		scCenter,
		/// <summary>Right (end) aligned.</summary>
		scRight,
		/// <summary>Justified on both sides.</summary>
		scBoth
	}
}
