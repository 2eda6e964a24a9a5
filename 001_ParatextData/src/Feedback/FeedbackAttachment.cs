using System.IO;
using System.Text;
using PtxUtils;

namespace Paratext.Data.Feedback
{
	/// <summary>
	/// An attachment to be sent with feedback.
	/// </summary>
	public class FeedbackAttachment
	{
		/// <summary>
		/// Gets the attachment name.
		/// </summary>
		public string Name;

		/// <summary>
		/// Underlying member of <see cref="Data"/> property
		/// </summary>
		private readonly byte[] data;

		/// <summary>
		/// Gets the attachment data. This is a virtual property so that derived classes can
		/// populate this data lazily, only if needed.
		/// </summary>
		public virtual byte[] Data
		{
			// Null when built with only a name, unless a derived class overrides this property.
			get { return data; }
		}

		/// <summary>
		/// Default constructor for FeedbackAttachment
		/// </summary>
		internal FeedbackAttachment() { }

		/// <summary>
		/// Constructor for FeedbackAttachment with only a name
		/// </summary>
		internal FeedbackAttachment(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Constructs an attachment from a filename and byte array.
		/// </summary>
		public FeedbackAttachment(string name, byte[] data)
		{
			Name = name;
			this.data = data;
		}

		/// <summary>
		/// Constructs an attachment from a filename and the file's location.
		/// </summary>
		public FeedbackAttachment(string name, string path)
		{
			Name = name;
			// The file is read at once, so a missing file throws in the constructor.
			data = File.ReadAllBytes(Path.Combine(path, name));
		}
	}

	/// <summary>
	/// An attachment to be sent with feedback which requires the data to be flushed
	/// from its log before populating <see cref="FeedbackAttachment.Data"/>
	/// </summary>
	public class FeedbackLogAttachment : FeedbackAttachment
	{
		private readonly LogTraceListener logger;

		/// <summary>
		/// Constructs a log attachment.
		/// </summary>
		public FeedbackLogAttachment(string name, LogTraceListener logger) : base(name)
		{
			this.logger = logger;
		}

		/// <summary>
		/// Gets the attachment data. Since this data is from the log, it must first be flushed
		/// before populating the data.
		/// </summary>
		public override byte[] Data
		{
			get
			{
				// Flushing first makes sure buffered log entries are in the returned bytes.
				logger.Flush();
				// The bytes are rebuilt on every read, so each access reflects the log at that
				// moment.
				return Encoding.UTF8.GetBytes(logger.LogData);
			}
		}
	}
}
