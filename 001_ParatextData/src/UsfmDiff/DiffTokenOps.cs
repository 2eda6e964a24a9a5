namespace Paratext.Data.UsfmDiff
{
	/// <summary>
	/// What a <see cref="DiffToken"/> records: a token both texts share, one added or one removed.
	/// </summary>
	public enum DiffTokenOps
	{
		/// <summary>The token is in both texts.</summary>
		Equal,
		/// <summary>The token is only in the new text.</summary>
		Add,
		/// <summary>The token is only in the old text.</summary>
		Remove
	}
}
