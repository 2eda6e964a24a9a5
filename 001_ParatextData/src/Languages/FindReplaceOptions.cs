using Paratext.Data.Repository;
using Paratext.Data.Repository.Settings;

// Turn off warning about obsolete repositories until these are converted.
#pragma warning disable 618

namespace Paratext.Data.Languages {
	/// <summary>
	/// Common options for search and replace
	/// </summary>
	public sealed class FindReplaceOptions {

		/// <summary>
		/// Constructor
		/// </summary>
		public FindReplaceOptions() {
			// This is the only option that defaults to on; every other bool starts false,
			// MatchOnlyIn starts at the enum's default value and Limit starts at 0.
			IgnoreWhitespaceDifferences = true;
		}

		/// <summary>
		/// Set this value to only match in a type of text.
		/// </summary>
		public MatchInOption MatchOnlyIn { get; set; }

		/// <summary>
		/// Only search in publishable text.  This will be false if it is to search in all
		/// text.
		/// </summary>
		public bool MatchOnlyInPublishableText { get; set; }
	
		/// <summary>
		/// Match the case of search text to the text in the project.  Will be
		/// false if it should not be case sensitive.
		/// </summary>
		public bool MatchCase { get; set; }

		/// <summary>
		/// Ignore diacritics in searches
		/// </summary>
		public bool IgnoreDiacritics { get; set; }

		/// <summary>
		/// Match only at the start of words, not just anywhere in words.  Will be
		/// false if it can match anywhere in words.
		/// </summary>
		public bool MatchAtBeginningOfWord { get; set; }

		/// <summary>
		/// Match only at the end of words, not just anywhere in words.  Will be
		/// false if it can match anywhere in words.
		/// </summary>
		public bool MatchAtEndOfWord { get; set; }
	
		/// <summary>
		/// Ignore any USFM marker when searching.  Will be false if it should also match
		/// marker text.
		/// </summary>
		public bool IgnoreUsfmMarkers { get; set; }

		/// <summary>
		/// Ignore whitespace differences when searching.  This means that often you only
		/// need to include part of a cross reference or word list and it will still match
		/// if whitespace doesn't match up.  In regex replacement this will be replacd with
		/// \s* between all whitespace (except inside character classes).
		/// </summary>
		public bool IgnoreWhitespaceDifferences { get; set; }

		/// <summary>
		/// Set to -1 to search whole project.
		/// If it finds more than the limit, it reports it as being at the limit.
		/// This is similar to how checks report warnings above a limit.
		/// </summary>
		public int Limit { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is study Bible content search.
		/// That is, whether the target to search on is not the regular book text (if the
		/// project even has any book text) but some kind of Study Bible extra content
		/// (or no book text at all).
		/// </summary>
		/// <value><c>true</c> if this instance is study Bible content search; otherwise, <c>false</c>.</value>
		public bool IsStudyBibleContentSearch {
			get {
				// Only these five MatchOnlyIn values count as study Bible content; a new
				// extra-content option must be added here or it is searched as ordinary book text.
				return MatchOnlyIn == MatchInOption.AddedOrReplaced ||
					MatchOnlyIn == MatchInOption.ExtendedNotes ||
					MatchOnlyIn == MatchInOption.Sidebars ||
					MatchOnlyIn == MatchInOption.AllAdditions ||
					MatchOnlyIn == MatchInOption.BaseProject;
			}
		}

		/// <summary>
		/// This is a special option to be used only to permit searching when the user is an admin that 
		/// normally doesn't have edit permission because the search only shows results for texts
		/// that the user has permission to edit.
		/// </summary>
		public bool AdminRunWithEditPermissions { get; set; }

		/// <summary>
		/// Normally it shows a message box describing if nothing was found.
		/// This allows the caller to modify that behavior.
		/// </summary>
		public bool SuppressNotFoundMessage { get; set; }

		/// <summary>
		/// Whether to show or suppress display of invisible characters.
		/// </summary>
		public bool ShowInvisibleCharacters { get; set; }
	}
}
