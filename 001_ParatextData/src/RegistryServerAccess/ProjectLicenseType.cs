namespace Paratext.Data.RegistryServerAccess
{
	/// <summary>
	/// The kind of licence a project holds.
	/// </summary>
	public enum ProjectLicenseType
	{
		/// <summary>No licence.</summary>
		None,
		/// <summary>A resource, licensed with its distribution.</summary>
		Resource,
		/// <summary>The licence could not be read.</summary>
		Inaccessible
	}
}
