namespace Paratext.Data.Terms
{
	/// <summary>
	/// What a biblical terms list must do after a change to the project.
	/// </summary>
	public enum ReloadState
	{
		/// <summary>Nothing</summary>
		None,
		/// <summary>Redraw the terms shown (their counts may have changed)</summary>
		InvalidateOnly,
		/// <summary>Filter the list again</summary>
		FullReload
	}
}
