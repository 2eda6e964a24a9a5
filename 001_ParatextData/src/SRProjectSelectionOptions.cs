/*
 * Options for the project selection dialog, each an optional constructor argument that defaults to
 * false or empty.
 */
using System.Collections.Generic;
using System.Linq;
using PtxUtils;

namespace Paratext.Data
{
	/// <summary>
	/// Class containing options for controlling the project selection dialog
	/// </summary>
	public sealed class SRProjectSelectionOptions
	{
		public readonly List<HexId> ForcedSelectedProjectIds;
		public readonly bool OnlyDisplayForcedProjects;
		public readonly bool IgnorePreviousProjectSet;
		public readonly bool ThrowAllExceptions;

		public SRProjectSelectionOptions(
			IEnumerable<HexId> forcedSelectedProjectIds = null,
			bool onlyDisplayForcedProjects = false,
			bool ignorePreviousProjectSet = false,
			bool throwAllExceptions = false)
		{
			// The ids are copied into a new list, so later changes to the caller's collection
			// don't show here; null gives an empty list, never a null field.
			ForcedSelectedProjectIds = forcedSelectedProjectIds != null ?
				forcedSelectedProjectIds.ToList() : new List<HexId>();
			OnlyDisplayForcedProjects = onlyDisplayForcedProjects;
			IgnorePreviousProjectSet = ignorePreviousProjectSet;
			ThrowAllExceptions = throwAllExceptions;
		}
	}
}
