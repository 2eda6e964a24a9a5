/*
 * Collects detail strings in the order they are added and renders them as one block of text. Each
 * detail becomes a line indented by six spaces and ended with CRLF, the same layout the problem
 * report details use.
 */
using System.Collections.Generic;
using System.Text;
using SIL.Scripture;

namespace Paratext.Data.ProblemReporter
{
	public class ExtraDetailsEventArgs
	{
		private readonly List<string> extraDetails = new List<string>();

		public void AddDetails(string details)
		{
			extraDetails.Add(details);
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			foreach (var detail in extraDetails)
			{
				sb.AppendFormat("      {0}\r\n", detail);
			}
			return sb.ToString();
		}
	}
}
