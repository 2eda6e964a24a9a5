using PtxUtils;

namespace Paratext.Data.Checking
{
	/// <summary>
	/// Identifies the kind of message a check reports, so that a denial survives changes to the
	/// message text.
	/// </summary>
	public sealed class MessageId : EnumType
	{
		/// <summary>
		/// No message id.
		/// </summary>
		public static readonly Enum<MessageId> None = new Enum<MessageId>(null);

		/// <summary>
		/// The message has no known id; its text identifies it instead.
		/// </summary>
		public static readonly Enum<MessageId> UnknownUseMsgText = new Enum<MessageId>("UnknownUseMsgText");
	}
}
