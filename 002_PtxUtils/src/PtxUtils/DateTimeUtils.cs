using System;

namespace PtxUtils
{
	/// <summary>
	/// Date and time helpers.
	/// </summary>
	public static class DateTimeUtils
	{
		/// <summary>
		/// The date alone (midnight at the start of the day), keeping the offset.
		/// </summary>
		public static DateTimeOffset Simplify(DateTimeOffset dateTime)
		{
			return new DateTimeOffset(dateTime.Date, dateTime.Offset);
		}
	}
}
