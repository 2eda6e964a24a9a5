namespace Paratext.Data.Feedback
{
	/// <summary>
	/// The part of a resource that resource feedback is about.
	/// </summary>
	public enum AffectedResourceType
	{
		/// <summary>The Scripture text of the resource.</summary>
		ScriptureText,

		/// <summary>The notes that come with the resource.</summary>
		Notes,

		/// <summary>Other data of the resource (dictionary, media, ...).</summary>
		Other
	}
}
