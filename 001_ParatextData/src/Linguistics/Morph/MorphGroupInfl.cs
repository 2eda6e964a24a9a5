using System.Collections.Generic;

namespace Paratext.Data.Linguistics.Morph
{
	/// <summary>
	/// One inflection of a group of word forms with the word forms (as they occur in the text)
	/// that the stem takes with it.
	/// </summary>
	public class MorphGroupInfl
	{
		/// <summary>
		/// Creates the inflection of a group.
		/// </summary>
		public MorphGroupInfl(InflSet inflSet)
		{
			InflSet = inflSet;
		}

		/// <summary>
		/// The inflections.
		/// </summary>
		public InflSet InflSet { get; }

		/// <summary>
		/// The word forms.
		/// </summary>
		public List<string> SurfForms { get; } = new List<string>();
	}
}
