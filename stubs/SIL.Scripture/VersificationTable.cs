// Stand-in for the SIL.Scripture library (Versification.Table), written from what the callers in 001/002 use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SIL.Scripture
{
	public sealed partial class Versification
	{
		/// <summary>
		/// The known versifications by name: the standard ones (named after their
		/// <see cref="ScrVersType"/>, built when first asked for) and those loaded from .vrs text.
		/// </summary>
		public sealed class Table
		{
			private readonly Dictionary<string, Versification> versifications =
				new Dictionary<string, Versification>(StringComparer.OrdinalIgnoreCase);

			private Table()
			{
			}

			/// <summary>
			/// Gets the table in use.
			/// </summary>
			public static Table Implementation { get; } = new Table();

			/// <summary>
			/// Gets whether a versification of this name is known (a standard one, or one loaded).
			/// </summary>
			public bool Exists(string name)
			{
				return Get(name) != null;
			}

			/// <summary>
			/// Makes a versification from the text of a .vrs file (for example a project's custom.vrs)
			/// and keeps it under the given name, replacing one loaded earlier under that name.
			/// </summary>
			/// <param name="vrsText">The .vrs lines (see the remarks of the format below).</param>
			/// <param name="baseVersification">The versification the text customizes: the result starts
			/// as a copy of it and the lines replace books, add mappings and excluded verses. Null for
			/// a versification made from the text alone.</param>
			/// <param name="name">The name of the new versification.</param>
			/// <remarks>Book lines "GEN 1:31 2:25 ...", mapping lines "GEN 31:55 = GEN 32:1" (the right
			/// side is the Original versification), excluded verses "-GEN 1:5", and "#" comments.</remarks>
			/// <exception cref="FormatException">A line of the text can't be read.</exception>
			/// <exception cref="ArgumentException">The name is empty or is that of a standard
			/// versification.</exception>
			public ScrVers Load(string vrsText, ScrVers baseVersification, string name)
			{
				if (string.IsNullOrEmpty(name) || StandardType(name) != ScrVersType.Unknown)
					throw new ArgumentException("Invalid name for a custom versification: " + name, nameof(name));
				var versification = new Versification(name, ScrVersType.Unknown, baseVersification?.Data);
				versification.Parse(vrsText ?? "");
				lock (versifications)
					versifications[name] = versification;
				return new ScrVers(versification);
			}

			/// <summary>
			/// Gets the versification of this name, or null when there is none.
			/// </summary>
			internal Versification Get(string name)
			{
				if (string.IsNullOrEmpty(name))
					return null;
				ScrVersType type = StandardType(name);
				if (type != ScrVersType.Unknown)
					return Get(type);
				lock (versifications)
					return versifications.TryGetValue(name, out Versification versification) ? versification : null;
			}

			/// <summary>
			/// Gets a standard versification.
			/// </summary>
			internal Versification Get(ScrVersType type)
			{
				if (type == ScrVersType.Unknown || !Enum.IsDefined(typeof(ScrVersType), type))
					throw new ArgumentException("Not a standard versification: " + type, nameof(type));
				Versification original = type == ScrVersType.Original ? null : Get(ScrVersType.Original);
				lock (versifications)
				{
					if (!versifications.TryGetValue(type.ToString(), out Versification versification))
					{
						versification = BuildStandard(type, original);
						versifications[type.ToString()] = versification;
					}
					return versification;
				}
			}

			/// <summary>
			/// Builds a standard versification from <see cref="VersificationData"/>. English and
			/// Original are the full data; the others are approximations built from them: Septuagint
			/// as Original; Vulgate as Original with the English chapters of Joel and Malachi; Russian
			/// Protestant and Russian Orthodox as English with the psalm headings counted as verses
			/// (as in Original).
			/// </summary>
			private static Versification BuildStandard(ScrVersType type, Versification original)
			{
				var versification = new Versification(type.ToString(), type, null);
				versification.Parse(VersificationData.EnglishBooks);
				switch (type)
				{
					case ScrVersType.English:
						versification.Parse(VersificationData.EnglishMappings);
						versification.AddPsalmHeadingMappings(original);
						break;
					case ScrVersType.Original:
					case ScrVersType.Septuagint:
						versification.Parse(VersificationData.OriginalBooks);
						break;
					case ScrVersType.Vulgate:
						versification.Parse(VersificationData.OriginalBooks);
						versification.Parse(LinesOf(VersificationData.EnglishBooks, "JOL", "MAL"));
						versification.Parse(LinesOf(VersificationData.EnglishMappings, "JOL", "MAL"));
						break;
					default:
						versification.Parse(LinesOf(VersificationData.OriginalBooks, "PSA"));
						versification.Parse(VersificationData.EnglishMappings);
						break;
				}
				return versification;
			}

			private static string LinesOf(string text, params string[] bookIds)
			{
				return string.Join("\n", text.Split('\n').Where(line => bookIds.Any(id => line.StartsWith(id + " "))));
			}

			private static ScrVersType StandardType(string name)
			{
				foreach (ScrVersType type in Enum.GetValues(typeof(ScrVersType)))
				{
					if (type != ScrVersType.Unknown && string.Equals(type.ToString(), name, StringComparison.OrdinalIgnoreCase))
						return type;
				}
				return ScrVersType.Unknown;
			}
		}
	}
}
