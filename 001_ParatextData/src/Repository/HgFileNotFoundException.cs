namespace Paratext.Data.Repository
{
	/// <summary>
	/// A file is not in the repository at the asked revision.
	/// </summary>
	public class HgFileNotFoundException : HgException
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		public HgFileNotFoundException(string fileName)
			: base("File not found in repository: " + fileName)
		{
		}
	}
}
