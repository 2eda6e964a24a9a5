using System;
using System.Linq;
using Paratext.Data;
using SIL.Scripture;

namespace Example
{
	/// <summary>
	/// Opens a projects folder, and for the project named prints its books and the text of a
	/// reference: Example &lt;projects folder&gt; &lt;project&gt; "GEN 1:1".
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Runs the example; returns 1 on wrong arguments or an unknown project.
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("usage: Example <projects folder> <project> \"GEN 1:1\"");
				return 1;
			}

			ScrTextCollection.Initialize(args[0]);
			ScrText scrText = ScrTextCollection.Find(args[1]);
			if (scrText == null)
			{
				Console.WriteLine($"No project named {args[1]} in {args[0]}.");
				return 1;
			}

			Console.WriteLine($"{scrText.Name}: {scrText.FullName}");
			Console.WriteLine("Books: " + string.Join(" ", scrText.Settings.BooksPresentSet.SelectedBookNumbers.Select(Canon.BookNumberToId)));
			var vref = new VerseRef(args[2], scrText.Settings.Versification);
			Console.WriteLine($"{vref}: {scrText.GetVerseText(vref)}");
			return 0;
		}
	}
}
