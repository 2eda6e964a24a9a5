using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NetLoc;
using PtxUtils;

namespace Paratext.Data.ProjectProgress
{
    public static class ProjectProgressUtils
    {
        private static readonly Version emptyVersion = new Version();
        /// <summary>
        /// The character before the version must not be a digit, dot, comma or hyphen, so in "Plan
        /// 2.1.xml" the whole "2.1" is captured, not a trailing part of a longer number.
        /// </summary>
        private static readonly Regex versionRegex 
            = new Regex(@"[^\d\.,\-]" + versionRegexStr + @"\.xml$", RegexOptions.Compiled);
        /// <summary>
        /// Matches a version in parentheses plus one optional leading space, e.g. " (2.1)" in "Plan
        /// (2.1).xml".
        /// </summary>
        private static readonly Regex removeVersionRegex
            = new Regex(@"( ?\(" + versionRegexStr + @"\))", RegexOptions.Compiled);
        private static Regex dateRegex
            = new Regex(@"ProjectProgress\.(\d{4}-\d{2}-\d{2}-\d{4})\.xml", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private const string versionRegexStr = @"((?:\d{1,5})(?:\.\d{1,5}){0,3})";


        /// <summary>
        /// Get the proper localized string for the current language given a Dictionary of strings with different language keys.
        /// If the current language can't be found, return the string for English.  If that isn't there either, return any old string.
        /// </summary>
        public static string GetBestString(SerializableDictionary<string, string> languageToStringMap)
        {
            string result;

            if (languageToStringMap.TryGetValue(Localizer.Default.LanguageId, out result)
                && !string.IsNullOrEmpty(result))
            {
                return result;
            }

            if (languageToStringMap.TryGetValue("en", out result) && !string.IsNullOrEmpty(result))
            {
                return result;
            }

            // Returns "" when every value is null or empty, or the map is empty.
            return languageToStringMap.FirstOrDefault(kvp => !string.IsNullOrEmpty(kvp.Value)).Value ?? "";
        }

        public static string GetBestLanguage(SerializableDictionary<string, string> names)
        {
            if (names == null || names.Count == 0 || names.ContainsKey(Localizer.Default.LanguageId))
            {
                return Localizer.Default.LanguageId;
            }
            
            if (names.ContainsKey("en"))
            {
                        return "en";
                    }

            // Falls back to the first key in the dictionary's enumeration order.
            return names.Keys.First();
            
                }

        public static DateTime OnlyToDay(this DateTime date)
        {
            // Truncates to whole days and returns a Kind of Unspecified.
            return new DateTime(((date.Ticks / TimeSpan.TicksPerDay) * TimeSpan.TicksPerDay));
        }

        /// <summary>
        /// Given a date, return the start of the quarter for that date.
        /// </summary>
        public static DateTime GetStartOfQuarterForDate(DateTime date)
        {
            // Months 1-3 map to 1, 4-6 to 4, 7-9 to 7, 10-12 to 10; e.g. May gives (4/3)*3+1 = 4.
            return new DateTime(date.Year, ((date.Month - 1) / 3) * 3 + 1, 1, 0, 0, 0);
        }

        /// <summary>
        /// Given a date, return the end of the quarter for that date.
        /// This is the start of the next quarter, minus one day.
        /// </summary>
        public static DateTime GetEndOfQuarterForDate(DateTime date)
        {
            DateTime start = GetStartOfQuarterForDate(date);
            start = start.AddMonths(3);
            // For a date in May: start is April 1, plus three months is July 1, minus one day is
            // June 30.
            return start.AddDays(-1);
        }

        /// <summary>
        /// Fills in PlanVersion only when it is still the default empty Version, so a version
        /// already read from the plan data is never overwritten by the file name.
        /// </summary>
        internal static void FixPlanVersion(string planPath, ProjectProgressData planData)
        {
            if (planData.PlanVersion != emptyVersion)
            {
                return;
            }

            Match versionMatch = versionRegex.Match(planPath);
            if (!versionMatch.Success)
            {
                // A file name without a version gets 1.0.
                planData.PlanVersion = new Version(1, 0);
                return;
            }

            string versionXML = versionMatch.Groups[1].Value;
            // Version's string constructor needs at least two parts, so "3" becomes "3.0".
            if (!versionXML.Contains('.'))
            {
                versionXML += ".0";
            }
            planData.PlanVersion = new Version(versionXML);
        }

        public static string RemoveVersionFromFileName(string fileName)
        {
            return removeVersionRegex.Replace(fileName, "");
        }

        public static string RemoveVersionWordAndNumbersFromFileName(string fileName)
        {
            string result = RemoveVersionFromFileName(fileName);
            // Drops everything from the last hyphen on; a hyphen at index 0 is kept so the name
            // never becomes empty from this step.
            int lastHyphen = result.LastIndexOf('-');
            if (lastHyphen > 0)
            {
                result = result.Substring(0, lastHyphen);
            }
            return result.Trim();
        }

        public static string GetVersionFromFileName(string fileName)
        {
            Match m = removeVersionRegex.Match(fileName);
            if (m.Success)
            {
                return m.Value.Replace("(", "").Replace(")","").Trim();
            }
            return "";
        }

        public static Match GetDateFromFileName(string fileName)
        {
            return dateRegex.Match(fileName);
        }

        /// <summary>
        /// Replaces hyphens with emdashes so the server can handle GUIDs
        /// </summary>
        public static string ToSafeId(this string id)
        {
            return id.Replace('-', '—');
        }

        /// <summary>
        /// Replaces emdashes with hypens for de-serialized and display uses
        /// </summary>
        public static string ToUnSafeId(this string id)
        {
            return id.Replace('—', '-');
        }
    }
}
