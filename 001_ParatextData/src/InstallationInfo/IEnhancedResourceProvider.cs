using System.Collections.Generic;

namespace Paratext.Data.InstallationInfo
{
	/// <summary>
	/// Supplies the enhanced resources installed for the host application.
	/// </summary>
	public interface IEnhancedResourceProvider
	{
		/// <summary>The Bibles of the installed enhanced resources.</summary>
		IEnumerable<ScrText> AvailableBibles { get; }
	}
}
