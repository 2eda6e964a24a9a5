namespace Paratext.Data
{
	/// <summary>
	/// How a source book file compares with the project's book file.
	/// </summary>
	public enum PtwFileComparisonStates
	{
		/// <summary>Not compared yet.</summary>
		Undetermined
	}
}
