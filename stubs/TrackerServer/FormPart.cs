// Stand-in for the HTTP servers the library talks to (not to be had here): one part of a multipart/form-data body.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace TrackerServer
{
	/// <summary>
	/// A part of a multipart/form-data body: its field name, file name (or null) and content.
	/// </summary>
	public sealed class FormPart
	{
		/// <summary>
		/// The field name of the part.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// The file name of the part, or null for a plain field.
		/// </summary>
		public string FileName { get; private set; }

		/// <summary>
		/// The content of the part.
		/// </summary>
		public byte[] Data { get; private set; }

		/// <summary>
		/// Splits a multipart/form-data body at the boundary named in its content type.
		/// </summary>
		public static List<FormPart> Parse(string contentType, byte[] body)
		{
			var parts = new List<FormPart>();
			var boundaryMatch = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?");
			if (!boundaryMatch.Success)
				return parts;

			var delimiter = Encoding.ASCII.GetBytes("--" + boundaryMatch.Groups[1].Value);
			var start = IndexOf(body, delimiter, 0);
			while (start >= 0)
			{
				var partStart = start + delimiter.Length;
				// "--" after the delimiter closes the body.
				if (partStart + 1 < body.Length && body[partStart] == '-' && body[partStart + 1] == '-')
					break;
				var next = IndexOf(body, delimiter, partStart);
				if (next < 0)
					break;

				// The part runs from after the delimiter's line break to before the CRLF ahead of the next one.
				if (partStart + 1 < body.Length && body[partStart] == '\r' && body[partStart + 1] == '\n')
					partStart += 2;
				var partEnd = next >= 2 && body[next - 2] == '\r' && body[next - 1] == '\n' ? next - 2 : next;
				var headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
				if (headerEnd >= 0 && headerEnd <= partEnd)
				{
					var headers = Encoding.UTF8.GetString(body, partStart, headerEnd - partStart);
					var dataStart = headerEnd + 4;
					var data = new byte[Math.Max(0, partEnd - dataStart)];
					Array.Copy(body, dataStart, data, 0, data.Length);
					var name = Regex.Match(headers, "[; ]name=\"([^\"]*)\"");
					var fileName = Regex.Match(headers, "filename=\"([^\"]*)\"");
					parts.Add(new FormPart
					{
						Name = name.Success ? name.Groups[1].Value : null,
						FileName = fileName.Success ? fileName.Groups[1].Value : null,
						Data = data
					});
				}
				start = next;
			}
			return parts;
		}

		private static int IndexOf(byte[] data, byte[] pattern, int from)
		{
			for (var i = from; i <= data.Length - pattern.Length; i++)
			{
				var j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
					j++;
				if (j == pattern.Length)
					return i;
			}
			return -1;
		}
	}
}
