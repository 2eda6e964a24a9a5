/*
 * Holds a verse list's header text, type and optional tooltip, appending the handler's creation
 * time to the long header and the tooltip; subclasses can override headers, type, parameter and
 * reload support.
 */
using System;

namespace Paratext.Data.Find
{
	public class DefaultVerseListHandler : VerseListHandler
	{
		protected readonly string headerText;
		readonly string tooltipText;
		readonly DateTime date;
		readonly VerseListType type;

		public DefaultVerseListHandler(string headerText, VerseListType type, string headerTooltip = null)
		{
			this.headerText = headerText;
			this.type = type;
			tooltipText = headerTooltip;
			// Read once, so the stamp shows creation time, not the time of each read.
			date = DateTime.Now;
		}

		public virtual string LongHeader
		{
			get { return headerText + string.Format("; {0:yyyy-MM-dd HH:mm}", date); }
		}

		public virtual string ShortHeader
		{
			get { return headerText; }
		}

		public string HeaderTooltip
		{
			get
			{
				if (tooltipText == null)
					return null;
				return tooltipText + string.Format("\n{0:yyyy-MM-dd HH:mm}", date);
			}
		}

		public virtual VerseListType Type
		{
			get { return type; }
		}

		public virtual string Parameter
		{
			get { return ""; }
		}

		public virtual bool SupportsReload
		{
			get { return false; }
		}
	}
}
