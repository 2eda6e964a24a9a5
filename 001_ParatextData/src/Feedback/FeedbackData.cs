/*
 * Base for feedback reports. The argument constructor stores the project id and attachments as
 * given and cleans the subject, description and email through ReplaceControlCharacter. The
 * parameterless constructor and public setters exist for XML serialization, which skips
 * Attachments.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Paratext.Data.Feedback
{
	public abstract class FeedbackData
	{
		public FeedbackData()
		{
		}

		public FeedbackData(string projectId, string subject, string description, string customerEmail,
			params FeedbackAttachment[] attachments)
		{
			ProjectId = projectId;
			Subject = ReplaceControlCharacter(subject);
			Description = ReplaceControlCharacter(description);
			CustomerEmail = ReplaceControlCharacter(customerEmail);
			Attachments = attachments;
		}

		/// <remarks>public for Xml Serialization</remarks>
		public abstract FeedbackType Type { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public string Subject { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public string Description { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public string ProjectId { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public string CustomerEmail { get; set; }

		/// <remarks>ignored public for Xml Serialization</remarks>
		[XmlIgnore]
		public FeedbackAttachment[] Attachments { get; set; }

		/// <summary>
		/// Returns null, or a string with no char below space, as the same instance. Otherwise CR
		/// and LF are kept and every other control char becomes "x" plus two lowercase hex digits:
		/// tab (9) becomes "x09". The result grows by two chars per replacement.
		/// </summary>
		protected static string ReplaceControlCharacter(string text)
		{
			if (text == null || text.All(c => c >= ' '))
				return text;

			// The 100 extra chars of capacity leave room for that growth.
			var explodeText = new StringBuilder(text.Length + 100);
			foreach (var c in text)
			{
				if (c == '\r' || c == '\n' || c >= ' ')
					explodeText.Append(c);
				else
					explodeText.AppendFormat("x{0:x2}", (int)c);
			}

			return explodeText.ToString();
		}
	}
}
