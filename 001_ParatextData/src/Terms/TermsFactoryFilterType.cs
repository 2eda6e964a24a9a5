namespace Paratext.Data.Terms
{
	/// <summary>
	/// The built-in filters of the biblical terms list.
	/// </summary>
	public enum TermsFactoryFilterType
	{
		/// <summary>All terms</summary>
		All,
		/// <summary>Terms with missing renderings</summary>
		Missing,
		/// <summary>Terms with denied renderings</summary>
		Denied,
		/// <summary>Terms with a rendering description</summary>
		OldNotes,
		/// <summary>Terms with a glossary entry</summary>
		Glossary,
		/// <summary>Terms with unresolved discussion notes</summary>
		UnresolvedNotes,
		/// <summary>Terms with unread discussion notes</summary>
		UnreadNotes
	}
}
