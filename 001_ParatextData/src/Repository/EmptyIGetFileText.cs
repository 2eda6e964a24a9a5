namespace Paratext.Data.Repository
{
    /// <summary>
    /// An IGetFileText that returns an empty string for all queries.
    /// </summary>
	public class EmptyIGetFileText : IGetFileText
	{
		/// <summary>
		/// Every file name yields "".
		/// </summary>
		public string GetText(string filename)
		{
			return "";
		}
	}
}
