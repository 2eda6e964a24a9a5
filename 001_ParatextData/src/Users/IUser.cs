namespace Paratext.Data.Users
{
	/// <summary>
	/// A user known by name.
	/// </summary>
	public interface IUser
	{
		/// <summary>
		/// The user's name.
		/// </summary>
		string Name { get; }
	}
}
