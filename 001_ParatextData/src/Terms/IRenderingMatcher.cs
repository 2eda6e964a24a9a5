namespace Paratext.Data.Terms
{
	/// <summary>
	/// This is used for the PluginRunner to clear cached RenderingMatch stuff. Since RenderingMatcher
	/// is internal, we can't get to it in ClearAllCachedData at the moment. This just gives it
	/// a public interface with one simple method.
	/// </summary>
	public interface IRenderingMatcher
	{
		/// <summary>
		/// Clears cached rendering matches.
		/// </summary>
		void ClearCaches();
	}
}
