namespace Paratext.Data.Terms
{
    /// <summary>
    /// Extension methods for term ids.
    /// </summary>
    public static class TermExtensions
    {
        /// <summary>
        /// Normalizes the term id, except for ids that must keep their original form.
        /// </summary>
        public static string NormalizeIdIfNeeded(this string id)
        {
            // These two ids are returned exactly as given; every other id is Unicode-normalized
            // (form C by default).
            if (id == "מַשָּׂא" || id == "מַשָּׂא")
                return id;
            return id.Normalize();
        }
    }
}
