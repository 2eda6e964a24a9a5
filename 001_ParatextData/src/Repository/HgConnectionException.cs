namespace Paratext.Data.Repository
{
	/// <summary>
	/// A remote repository could not be reached.
	/// </summary>
	public class HgConnectionException : HgException
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		public HgConnectionException(string message, string stdErr)
			: base(message + "\n" + stdErr)
		{
		}
	}
}
