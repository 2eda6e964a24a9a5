using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PtxUtils
{
	/// <summary>
	/// The lines of an INI file: sections ("[name]") of "key=value" lines. Lines before the
	/// first section belong to the section named "". Blank lines and comments (starting with ';'
	/// or '#') are skipped when reading.
	/// </summary>
	public sealed class IniLines
	{
		private readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections =
			new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

		/// <summary>
		/// An empty file.
		/// </summary>
		public IniLines()
		{
		}

		/// <summary>
		/// The file holding these lines.
		/// </summary>
		public IniLines(IEnumerable<string> lines)
		{
			List<KeyValuePair<string, string>> current = null;
			foreach (string raw in lines)
			{
				string line = raw.Trim();
				if (line.Length == 0 || line[0] == ';' || line[0] == '#')
					continue;
				if (line[0] == '[' && line[line.Length - 1] == ']')
				{
					current = Section(line.Substring(1, line.Length - 2).Trim());
					continue;
				}
				if (current == null)
					current = Section("");
				int eq = line.IndexOf('=');
				current.Add(eq < 0 ? new KeyValuePair<string, string>(line, "") :
					new KeyValuePair<string, string>(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim()));
			}
		}

		/// <summary>
		/// The names of the sections, in file order.
		/// </summary>
		public IEnumerable<string> GetSections()
		{
			return sections.Select(s => s.Key).ToList();
		}

		/// <summary>
		/// The key-value pairs of a section, in file order (none for a missing section).
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> ReadSection(string section)
		{
			var found = sections.FirstOrDefault(s => s.Key == section);
			return found.Value != null ? found.Value.ToList() : new List<KeyValuePair<string, string>>();
		}

		/// <summary>
		/// Sets the pairs of a section (added at the end when new).
		/// </summary>
		public void WriteSection(string section, IEnumerable<KeyValuePair<string, string>> values)
		{
			List<KeyValuePair<string, string>> list = Section(section);
			list.Clear();
			list.AddRange(values);
		}

		/// <summary>
		/// The text of the file, each line ending with CR LF.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			foreach (var section in sections)
			{
				if (section.Key != "" || sb.Length > 0)
					sb.Append('[').Append(section.Key).Append(']').Append("\r\n");
				foreach (var pair in section.Value)
					sb.Append(pair.Key).Append('=').Append(pair.Value).Append("\r\n");
			}
			return sb.ToString();
		}

		private List<KeyValuePair<string, string>> Section(string name)
		{
			var found = sections.FirstOrDefault(s => s.Key == name);
			if (found.Value != null)
				return found.Value;
			var list = new List<KeyValuePair<string, string>>();
			sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, list));
			return list;
		}
	}
}
