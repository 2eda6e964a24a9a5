namespace Paratext.Data.Terms
{
	/// <summary>
	/// How far the occurrences of a biblical term have a rendering in the text.
	/// </summary>
	public enum BiblicalTermStatus
	{
		/// <summary>Some occurrences have neither a rendering found nor a denial</summary>
		SomeMissing,
		/// <summary>Every occurrence has a rendering found, some by denial</summary>
		AllFoundOrDenied,
		/// <summary>Every occurrence has a rendering found</summary>
		AllFound
	}
}
