using System;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// A plug-in's data file is to be merged, but no installed plug-in tells how to merge it.
	/// </summary>
	public class MergeUnknownPluginException : Exception
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		public MergeUnknownPluginException()
			: base("No installed plug-in knows how to merge this file.")
		{
		}
	}
}
