/*
 * Decides whether a comment thread contains a search text, or, when the text starts with '=',
 * whether its newest tag matches a name. The raw text is kept for display, cloning and equality,
 * while a whitespace-collapsed copy feeds a TextSearcher built once in the constructor. Accept
 * tries the selected text, user and contents of each comment. SimplifyWhitespace is applied to
 * both the search text and these targets, so runs of spaces, tabs or line breaks compare alike.
 */
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PtxUtils;

namespace Paratext.Data.ProjectComments.Filters
{
    public class FindTextFilter : ThreadFilter
    {
        /// <summary>
        /// Text exactly as given. Equals, Clone and Description use it, so two filters whose texts
        /// differ only in whitespace are not equal.
        /// </summary>
        private readonly string origSearchText;
        private readonly string searchText;
        private readonly TextSearcher searcher;

        public FindTextFilter(string searchText)
        {
            origSearchText = searchText;
            this.searchText = SimplifyWhitespace(searchText);
            searcher = new TextSearcher(this.searchText, true, false, false);
        }

        public string SearchText
        {
            get
            {
                return origSearchText;
            }
        }

        public override Data.Filters.FilterComponent<Data.ProjectComments.CommentThread> Clone()
        {
            return new FindTextFilter(origSearchText);
        }

        public override int Priority
        {
            get { return 50; }
        }

        public override bool Accept(Data.ProjectComments.CommentThread item)
        {
            if (string.IsNullOrEmpty(searchText))
                return true; // everything's found if you don't look for anything
            // A leading '=' switches to tag search; the text after the '=' is compared, ignoring
            // case, with the found tag's name.
            if (searchText[0] == '=')
                return MeetsTagSearchCriteria(item, searchText.Substring(1).Trim().ToLowerInvariant());
            // Comments are tried in order and each field in turn; the first match in any comment
            // accepts the thread.
            foreach (var comment in item.Comments)
            {
                if (comment.SelectedText != null
                    && searcher.IsMatch(SimplifyWhitespace(comment.SelectedText)))
                {
                    return true;
                }
                if (searcher.IsMatch(SimplifyWhitespace(comment.User)))
                {
                    return true;
                }
                if (comment.Contents != null
                    && searcher.IsMatch(SimplifyWhitespace(comment.Contents.InnerText)))
                {
                    return true;
                }
            }
            return false;
        }

        public override string Description
        {
            get
            {
                return string.Format(NetLoc.Localizer.Str("Find '{0}'"), origSearchText);
            }
        }

        protected override bool Equals(Data.Filters.FilterComponent<Data.ProjectComments.CommentThread> other)
        {
            var otherFind = other as FindTextFilter;
            return otherFind != null && origSearchText == otherFind.origSearchText;
        }

        /// <summary>
        /// Turns every run of whitespace into one space without trimming, so "a \t\n b" becomes "a
        /// b" and leading whitespace stays as a single space.
        /// </summary>
        private static string SimplifyWhitespace(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s; // null is null, empty is empty
            var sbSimp = new StringBuilder(s.Length);
            bool sawSpace = false;
            // Convert all whitespace sequences to single spaces
            foreach (var ch in s)
            {
                if (char.IsWhiteSpace(ch))
                {
                    if (!sawSpace)
                    {
                        sbSimp.Append(' ');
                        sawSpace = true;
                    }
                }
                else
                {
                    sbSimp.Append(ch);
                    sawSpace = false;
                }
            }

            return sbSimp.ToString();
        }

        private static bool MeetsTagSearchCriteria(Data.ProjectComments.CommentThread item, string search)
        {
            // Goes from newest comment to oldest, skipping those without contents. Only the newest
            // comment whose lowered text holds a '>' followed by a word decides the result; older
            // tags are never checked.
            foreach(var comment in item.Comments.AsEnumerable().Reverse().Where(c => c.Contents != null))
            {
                string lowerInnerText = comment.Contents.InnerText.ToLowerInvariant();
                Match match = tagInCommentRegex.Match(lowerInnerText);
                if(match.Success)
                {
                    // Trimmed because the pattern takes the '>' and the whitespace around it too; for
                    // " > urgent" the name is "urgent".
                    string tagName = match.ToString().Trim().Substring(1).Trim();
                    // The search is already lowercased and the text was lowered before matching,
                    // so "=Urgent" matches a comment containing "> URGENT".
                    return (search == tagName);                    
                }
            }
            return false;
        }

        /// <summary>
        /// Shared by all instances; finds the first '&gt;' followed by one run of non-whitespace,
        /// taking the whitespace around the '&gt;' with it.
        /// </summary>
        private static readonly Regex tagInCommentRegex =
            new Regex(@"\s*>\s*\S+", RegexOptions.Compiled);
    }
}
