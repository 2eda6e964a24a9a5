using System;
using SIL.Scripture;

namespace Paratext.Data.Repository
{
    /// <summary>
    /// An IGetText that returns an empty string for all queries.
    /// </summary>
	public sealed class EmptyIGetText : IGetText
	{
		/// <summary>
		/// Every reference yields "", whatever the chapter or mapping options.
		/// </summary>
		public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			return "";
		}

		/// <summary>
		/// The text never changes, so subscriptions are ignored.
		/// </summary>
		public event EventHandler<TextChangedEventArgs> TextChanged
		{
			add { }
			remove { }
		}
	}
}
