using System;
using System.Collections.Generic;
using System.Linq;

namespace Paratext.Data.Filters
{
	/// <summary>
	/// Saved state of a location filter on translation priorities, identified by their ids.
	/// </summary>
	public sealed class CustomPriorityFilter : CustomLocationFilterBase
	{
		/// <summary>
		/// Ids of the selected translation priorities.
		/// </summary>
		public List<string> TranslationPriorities;

		/// <summary>
		/// For serialization only.
		/// </summary>
		private CustomPriorityFilter() { }

		/// <summary>
		/// Creates the state of a filter on the given translation priority ids.
		/// </summary>
		public CustomPriorityFilter(bool isFactoryFilter, List<string> translationPriorities, string description) : base(isFactoryFilter)
		{
			Description = description;
			TranslationPriorities = translationPriorities;
		}

		public override bool Equals(object obj, bool checkDescription)
		{
			CustomPriorityFilter filter = obj as CustomPriorityFilter;
			return filter != null
				&& TranslationPriorities.SequenceEqual(filter.TranslationPriorities)
				&& (!checkDescription || string.Equals(Description, filter.Description, StringComparison.OrdinalIgnoreCase));
		}
	}
}
