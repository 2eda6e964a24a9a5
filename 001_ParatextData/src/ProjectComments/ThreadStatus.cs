using System;
using System.Collections.Generic;
using System.IO;

namespace Paratext.Data.ProjectComments
{
	/// <summary>
	/// Which comments of a project's threads have been read, kept in the project's
	/// ProjectComments.stamps file: one line "threadId value" per read comment id (or, in the
	/// old form, per thread with a count of comments read).
	/// </summary>
	public static class ThreadStatus
	{
		private const string stampsFileName = "ProjectComments.stamps";

		/// <summary>Per stamps file path: the time it was read and its entries by thread id.</summary>
		private static readonly Dictionary<string, Tuple<DateTime, Dictionary<string, ThreadStatusDetails>>> cache =
			new Dictionary<string, Tuple<DateTime, Dictionary<string, ThreadStatusDetails>>>();

		/// <summary>
		/// True when every comment of the thread has been read.
		/// </summary>
		public static bool IsThreadRead(CommentThread thread)
		{
			lock (cache)
			{
				ThreadStatusDetails details;
				return Read(thread.ScrText).TryGetValue(thread.Id, out details) && details.IsThreadRead(thread);
			}
		}

		/// <summary>
		/// Records every comment of the thread as read.
		/// </summary>
		public static void MarkThreadRead(CommentThread thread)
		{
			lock (cache)
			{
				var entries = Read(thread.ScrText);
				ThreadStatusDetails details;
				if (!entries.TryGetValue(thread.Id, out details))
					entries[thread.Id] = details = new ThreadStatusDetails();

				bool changed = false;
				foreach (var comment in thread.Comments)
					changed |= details.Add(comment);
				if (!changed)
					return;

				string path = StampsPath(thread.ScrText);
				using (var sw = new StreamWriter(path))
				{
					foreach (var entry in entries)
						entry.Value.WriteToFile(sw, entry.Key);
				}
				cache[path] = Tuple.Create(File.GetLastWriteTimeUtc(path), entries);
			}
		}

		private static string StampsPath(ScrText scrText)
		{
			return Path.Combine(scrText.Directory, stampsFileName);
		}

		/// <summary>
		/// The entries of the project's stamps file, read again when the file changed since the
		/// last read.
		/// </summary>
		private static Dictionary<string, ThreadStatusDetails> Read(ScrText scrText)
		{
			string path = StampsPath(scrText);
			DateTime writeTime = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
			Tuple<DateTime, Dictionary<string, ThreadStatusDetails>> cached;
			if (cache.TryGetValue(path, out cached) && cached.Item1 == writeTime)
				return cached.Item2;

			var entries = new Dictionary<string, ThreadStatusDetails>();
			if (writeTime != DateTime.MinValue)
			{
				foreach (string line in File.ReadAllLines(path))
				{
					// The value follows the last space; the thread id is all before it.
					int space = line.LastIndexOf(' ');
					long value;
					if (space <= 0 || !long.TryParse(line.Substring(space + 1), out value))
						continue;
					string threadId = line.Substring(0, space);
					ThreadStatusDetails details;
					if (!entries.TryGetValue(threadId, out details))
						entries[threadId] = details = new ThreadStatusDetails();
					details.AddEntry(value);
				}
			}
			cache[path] = Tuple.Create(writeTime, entries);
			return entries;
		}
	}
}
