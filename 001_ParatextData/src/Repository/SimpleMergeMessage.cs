/*
 * Merge message holding one text string, which ToString returns as is.
 */
using PtxUtils.XamarinUtils;

namespace Paratext.Data.Repository
{
	public class SimpleMergeMessage : MergeMessage
	{
		[Preserve]
		public SimpleMergeMessage() { }

		public string Message { get; set; }

		public override string ToString()
		{
			// Gives null if Message was never set.
			return Message;
		}
	}
}
