namespace Paratext.Data.ProjectFileAccess
{
	/// <summary>
	/// Gives the password of password-protected (encrypted) resource zip files.
	/// </summary>
	public interface IZippedResourcePasswordProvider
	{
		/// <summary>
		/// The password of the zip file.
		/// </summary>
		string GetPassword();
	}
}
