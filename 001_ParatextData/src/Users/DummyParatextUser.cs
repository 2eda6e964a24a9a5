using PtxUtils;

namespace Paratext.Data.Users
{
	/// ------------------------------------------------------------------------------------
	/// <summary>
	/// This is a default dummy Paratext user. It doesn't actually exist in the database.
	/// </summary>
	/// ------------------------------------------------------------------------------------
	public sealed class DummyParatextUser : ParatextUser
	{
		/// ------------------------------------------------------------------------------------
		public DummyParatextUser(string userName) : base(userName, true)
		{
		}
	}
}
