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
			/// Gets whether a versification of this name is known (a standard one).
			/// </summary>
			public bool Exists(string name)
			{
				return Get(name) != null;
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
