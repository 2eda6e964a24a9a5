namespace Paratext.Data.Terms
{
	/// <summary>
	/// Gives the found, denied and missing renderings of a biblical term in a project.
	/// </summary>
	public interface IRenderingCountsProvider
	{
		/// <summary>
		/// Gets the rendering counts of the term.
		/// </summary>
		RenderingCounts GetCountsFor(Term term);
	}
}
