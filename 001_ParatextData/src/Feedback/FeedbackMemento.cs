using PtxUtils;
using System.Xml.Serialization;

namespace Paratext.Data.Feedback
{
	[XmlRoot("ProblemReportMemento")]
	public class FeedbackMemento
	{
		/// <remarks>Required for <see cref="Memento.SetXml"/></remarks>
		public FeedbackMemento() { }

		public FeedbackMemento(FeedbackData data)
		{
			SerializedFeedback =
				data.GetType().AssemblyQualifiedName + "|" + Memento.ToXmlString(data.GetType(), data, true, true);
		}

		public string SerializedFeedback { get; set; }

		// The following fields are for backwards compatibility with older problem reports

		/// <remarks>public for Xml Serialization</remarks>
		public string Subject { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public string Description { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public string Details { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public string UserEmail { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public string ProductVersion { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public string ReportProject { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public bool ManualReport { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public bool KeepUserInformed { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public bool IsTraceFail { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public string ProductName { get; set; }
	}
}
