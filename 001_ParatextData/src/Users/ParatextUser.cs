namespace Paratext.Data.Users
{
	/// <summary>
	/// A person using the library, known by name.
	/// </summary>
	public class ParatextUser : IUser
	{
		/// <summary>
		/// Creates a user; <paramref name="isDummy"/> marks one made up by the program rather
		/// than registered.
		/// </summary>
		public ParatextUser(string userName, bool isDummy)
		{
			Name = userName;
			IsDummy = isDummy;
		}

		/// <summary>
		/// The user's name.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// The user's e-mail address, empty when unknown.
		/// </summary>
		public string EmailAddress { get; set; } = "";

		/// <summary>
		/// True for a user made up by the program.
		/// </summary>
		public bool IsDummy { get; }

		/// <summary>
		/// Users are equal when their names are.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is ParatextUser other && other.Name == Name;
		}

		/// <summary>
		/// Hashes the name, as Equals compares it.
		/// </summary>
		public override int GetHashCode()
		{
			return Name?.GetHashCode() ?? 0;
		}

		/// <summary>
		/// The user's name.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
