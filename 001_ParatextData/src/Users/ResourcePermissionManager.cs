namespace Paratext.Data.Users
{
	/// <summary>
	/// The permissions of a resource: it has no users of its own (its file manager refuses
	/// every change).
	/// </summary>
	public class ResourcePermissionManager : PermissionManager
	{
		/// <summary>
		/// Creates the permissions of the resource <paramref name="scrText"/>.
		/// </summary>
		public ResourcePermissionManager(ScrText scrText) : base(scrText)
		{
		}
	}
}
