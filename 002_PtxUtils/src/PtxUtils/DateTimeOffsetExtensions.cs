using System;
using System.Diagnostics;
using System.Globalization;

namespace PtxUtils
{
	/// <summary>
	/// Helpers for DateTimeOffset.
	/// </summary>
	public static class DateTimeOffsetExtensions
	{
		private static readonly string[] fallBackFormats =
		{
			"yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", "yyyy-MM-ddTHH:mm:ssK", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd",
			"M/d/yyyy h:mm:ss tt", "d/M/yyyy HH:mm:ss", "dd.MM.yyyy HH:mm:ss"
		};

		/// <summary>
		/// Parses a date written in an unusual form: with the invariant culture, then the current
		/// culture, then a set of common formats. Text that none of these reads gives
		/// DateTimeOffset.MinValue (and a trace warning).
		/// </summary>
		public static DateTimeOffset FallBackParse(string date)
		{
			DateTimeOffset result;
			if (!string.IsNullOrWhiteSpace(date))
			{
				string trimmed = date.Trim();
				if (DateTimeOffset.TryParse(trimmed, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result) ||
					DateTimeOffset.TryParse(trimmed, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out result) ||
					DateTimeOffset.TryParseExact(trimmed, fallBackFormats, CultureInfo.InvariantCulture,
						DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal, out result))
					return result;
			}
			Trace.TraceWarning("Could not read the date '{0}'", date);
			return DateTimeOffset.MinValue;
		}
	}
}
