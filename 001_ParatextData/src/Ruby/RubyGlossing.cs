using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using NetLoc;
using PtxUtils.Progress;

namespace Paratext.Data.Ruby
{
	/// <summary>
	/// This class represents Ruby glosses (Japanese style) for texts or passages in a project.
	/// Ruby glosses are small glosses that appear above individual words or phrases when displaying
	/// the Scripture text.  These are sometimes called "Interlinear" glosses, which can be confused
	/// with the concept of glosses that appear at an interline position below the text (usually,
	/// "ruby" glosses appear in the Far East, while "interlinear" glosses appear in the West) - so in
	/// Paratext we will call these "Ruby Glosses" to be as clear as possible.
	/// </summary>
	[XmlRoot("RubyGlosses")]
	public sealed class RubyGlossing : PersistedProjectFile
	{
		public const char kanjiStart = '\u4E00';
		public const char kanjiEnd = '\u9FAF';
		public const string fileName = "RubyGlosses.xml";

		/// <summary>
		/// Contents of the RubyGlosses.xml file.
		/// </summary>
		[XmlRoot("RubyGlosses")]
		public class RubyGlossData
		{
			/// <summary>
			/// Glosses are bucketed by base-text length so a lookup only compares strings of one
			/// length; the scan in FindRubyLocationsInText uses the keys as its candidate phrase
			/// lengths.
			/// </summary>
			private readonly Dictionary<int, Dictionary<string, RubyInfo>> lengthToRubyCharsMap = new Dictionary<int, Dictionary<string, RubyInfo>>();

			/// <summary>
			/// Gets the ruby glosses.
			/// </summary>
			[XmlIgnore]
			public IEnumerable<RubyInfo> Glosses
			{
				get { return lengthToRubyCharsMap.Values.SelectMany(c => c.Values); }
			}

			[XmlElement("BaseText")]
			public RubyInfo[] RubyGlosses
			{
				// Serialization goes through this array because the nested dictionary itself is
				// not written; order in the file follows dictionary enumeration, not insertion
				// order.
				get { return Glosses.ToArray(); }
				set
				{
					// Clearing first makes a set replace the whole content rather than merge with
					// what was loaded before.
					lengthToRubyCharsMap.Clear();
					if (value != null)
					{
						foreach (var rubyInfo in value)
						{
							Dictionary<string, RubyInfo> charRubyMap;
							if (!lengthToRubyCharsMap.TryGetValue(rubyInfo.BaseText.Length, out charRubyMap))
								lengthToRubyCharsMap[rubyInfo.BaseText.Length] = charRubyMap = new Dictionary<string, RubyInfo>();
							// Add throws on a duplicate base text, so a file listing the same id
							// twice fails to load instead of silently keeping one.
							charRubyMap.Add(rubyInfo.BaseText, rubyInfo);
						}
					}
				}
			}

			/// <summary>
			/// The length of the longest base text that has ruby glosses.
			/// </summary>
			[XmlIgnore]
			public int MaxBaseTextLength
			{
				// Max throws on an empty sequence, so this property fails while no glosses exist;
				// FindRubyLocationsInText guards that case itself.
				get { return lengthToRubyCharsMap.Keys.Max(); }
			}

			/// <summary>
			/// Get the ruby associated with the specified non-empty base text.
			/// Returns null if there is no info for baseText.
			/// </summary>
		    public RubyInfo GetRuby(string baseText)
		    {
				Dictionary<string, RubyInfo> baseTextToGlossMap;
				// A null baseText throws here; an empty string only matches if a zero-length entry
				// was stored.
				if (!lengthToRubyCharsMap.TryGetValue(baseText.Length, out baseTextToGlossMap))
					return null;
				RubyInfo ruby;
				baseTextToGlossMap.TryGetValue(baseText, out ruby);
		        return ruby;
		    }

			/// <summary>
			/// Get the ruby associated with baseText. If needed, create a new ruby and return it.
			/// </summary>
			/// <param name="baseText"></param>
			/// <returns></returns>
			public RubyInfo GetOrCreateRuby(string baseText)
			{
				var ruby = GetRuby(baseText);
				if (ruby == null)
				{
					Dictionary<string, RubyInfo> baseTextToGlossMap;
					if (!lengthToRubyCharsMap.TryGetValue(baseText.Length, out baseTextToGlossMap))
						lengthToRubyCharsMap[baseText.Length] = baseTextToGlossMap = new Dictionary<string, RubyInfo>();
					// Both the bucket and the entry are created only when GetRuby found nothing,
					// so an existing RubyInfo and its meanings are never replaced.
					baseTextToGlossMap[baseText] = ruby = new RubyInfo(baseText);
				}
				return ruby;
			}

			/// <summary>
			/// Delete the specified ruby.
			/// </summary>
			public void DeleteRuby(string baseText)
			{
				// Throws KeyNotFoundException when no gloss of this length was ever stored; an
				// emptied bucket is left in place, so MaxBaseTextLength can still report its
				// length.
				lengthToRubyCharsMap[baseText.Length].Remove(baseText);
			}

			/// <summary>
			/// Add the specified meaning for baseText. If it already exists for the specified text,
			/// returns the existing instance.
			/// </summary>
			/// <param name="baseText">The base text.</param>
			/// <param name="meaning">The meaning.</param>
			/// <returns>The added RubyMeaning instance.</returns>
			public RubyMeaning AddMeaning(string baseText, string meaning)
			{
				var ruby = GetOrCreateRuby(baseText);
				// Normalizing before comparing makes two spellings that normalize alike count as
				// the same meaning, so no duplicate is added.
				meaning = UsfmToken.NormalizeRubyGlosses(meaning);
				var rubyMeaning = ruby.Meanings.FirstOrDefault(m => m.Text == meaning);
				if (rubyMeaning == null)
				{
					rubyMeaning = new RubyMeaning(meaning, false);
					ruby.Meanings.Add(rubyMeaning);
				}
				return rubyMeaning;
			}

			/// <summary>
			/// Get a ruby meaning by index.
			/// </summary>
			public RubyMeaning GetMeaning(string baseText, int meaningIndex)
			{
				var ruby = GetRuby(baseText);
				if (ruby == null)
					throw new ArgumentException("Ruby gloss with a base text of " + baseText + " does not exist.");
				if (meaningIndex < 0 || meaningIndex >= ruby.Meanings.Count)
					throw new ArgumentException("Meaning[" + meaningIndex + "] for ruby gloss " +
						"for base text [" + baseText + "] does not exist. (" + ruby.Meanings.Count + " meanings)");
				return ruby.Meanings[meaningIndex];
			}

			/// <summary>
			/// Get a ruby meaning by name.
			/// </summary>
			public RubyMeaning GetMeaning(string baseText, string gloss)
			{
				var ruby = GetRuby(baseText);
				if (ruby == null)
					throw new ArgumentException("Ruby gloss with a base text of " + baseText + " does not exist.");
				// Unlike the index overload, an unknown gloss yields null rather than an
				// exception; the comparison is against the stored text as given, without
				// normalizing gloss.
				return ruby.Meanings.FirstOrDefault(meaning => meaning.Text == gloss);
			}

			/// <summary>
			/// Delete the specified ruby meaning.
			/// </summary>
			public void DeleteMeaning(string baseText, int meaningIndex)
			{
				var ruby = GetRuby(baseText);
				if (ruby == null)
					throw new ArgumentException("Ruby gloss with a base text of " + baseText + " does not exist.");
				if (meaningIndex < 0 || meaningIndex >= ruby.Meanings.Count)
					throw new ArgumentException("Cannot delete meaning " + meaningIndex + " for ruby gloss " +
						"for base text [" + baseText + "]: " + ruby.Meanings.Count + " meanings ");
				ruby.Meanings.RemoveAt(meaningIndex);
				// Removing the last meaning also removes the base text, so a RubyInfo is not kept
				// with an empty meaning list.
				if (ruby.Meanings.Count == 0)
					DeleteRuby(baseText);
			}

			/// <summary>
			/// Find all the base text locations with Ruby glosses in AddedText
			/// </summary>
			/// <param name="text"></param>
			/// <param name="kanjiOnly"></param>
			/// <returns></returns>
			public IEnumerable<RubyLocation> FindRubyLocationsInText(string text, bool kanjiOnly = true)
			{
				// get the length of the longest known phrase. Assuming that we will
				// not have an unknown phrase that is longer than our known ones.
				int maxPhraseLength = lengthToRubyCharsMap.Count > 0 ? lengthToRubyCharsMap.Keys.Max() : 1;

				// go through the text from left to right, and use the longest matching phrase we can find.
				for (int charIndex = 0; charIndex < text.Length; charIndex++)
				{
					// search for ruby only on kanji characters (U+4E00 - U+9FAF).
					char c = text[charIndex];
					// With kanjiOnly, characters outside the range produce no location at all, not
					// even an unknown one, so callers see gaps in the offsets.
					if (kanjiOnly && (c < kanjiStart || c > kanjiEnd))
						continue;

					// Longest match wins: for known phrases "AB" and "A", text "AB" yields one
					// location at 0 and the next scan starts after B.
					bool unknown = true;
					// try from longest to shortest phrase length
					for (int phraseLength = Math.Min(maxPhraseLength, text.Length - charIndex); phraseLength > 0; phraseLength--)
					{
						var ruby = GetRuby(text.Substring(charIndex, phraseLength));
						if (ruby == null)
							continue;

						// if this is a known phrase, add an entry for it
						if (ruby.Status != MeaningStatusType.NeverGloss)
							yield return new RubyLocation(ruby, charIndex);

						// Minus one because the outer loop's increment supplies the last step; a
						// match of length 3 at index 2 resumes at index 5.
						charIndex += phraseLength - 1;
						unknown = false;
						break;
					}
					// If not in our ruby gloss list, return it anyway. This will help with
					// combining text with known glosses into a list the user can cycle through, starting with
					// known, and getting to unknown from there.
					if (unknown)
						yield return new RubyLocation(null, charIndex);
				}
			}
		}

		/// <summary>
		/// Set false by every edit so the next non-forced RecalculateCounts rescans the books.
		/// </summary>
		private bool countsUpToDate;
		private readonly Dictionary<string, int> glossCounts = new Dictionary<string,int>();

		private RubyGlossData rubyGlosses = new RubyGlossData();

		public RubyGlossing(ScrText scrText, string relFilePath) : base(scrText, relFilePath)
		{
			Reload();
			RecalculateCounts(forceRecalculation: true);
		}

		/// <summary>Gets the glosses.</summary>
		public RubyGlossData Data
		{
			get { return rubyGlosses; }
		}

		/// <summary>
		/// The length of the longest base text that has ruby glosses.
		/// </summary>
		public int MaxBaseTextLength
		{
			get { return rubyGlosses.MaxBaseTextLength; }
		}

		/// <summary>
		/// Get a RubyGlossing object for the specified project. Keeps a cache contained within Paratext
		/// so that it only loads the underlying file once.
		/// </summary>
		/// <param name="scrText">The ScrText.</param>
		/// <returns>A RubyGlossing object</returns>
		public static RubyGlossing Get(ScrText scrText)
		{
			// The factory runs only when the cache has no instance, so the file is read once per
			// project while cached.
			return FromCache<RubyGlossing>(scrText, fileName, f => new RubyGlossing(scrText, fileName));
		}

		/// <summary>
		/// Does the specified project have RubyGlosses?
		/// </summary>
		public static bool HasGlosses(ScrText scrText)
		{
			return scrText.FileManager.Exists(fileName) && scrText.Settings.TranslationInfo.Type.RubyGlossingSupported();
		}

		/// <summary>
		/// If the RubyGlosses file doesn't yet exist and the project is writable, create it now.
		/// </summary>
		/// <param name="scrText"></param>
		public static void EnsureFileExists(ScrText scrText)
		{
			if (!scrText.FileManager.Exists(fileName) && scrText.FileManager.IsWritable)
			{
				// Call UpdateLock so that it won't be clobbered if someone else writes the file in between.
				scrText.RubyGlossing.UpdateLock(true).Dispose();

				// The lock taken just before is released by the Dispose, so Save relies on that
				// lock state and must stay after it.
				scrText.RubyGlossing.Save();
			}
		}

		/// <summary>
		/// Recalculate the number of times each ruby gloss appears in the text.
		/// </summary>
		/// <param name="forceRecalculation">If <c>true</c>, recalculate even if the counts are up to date.</param>
		public void RecalculateCounts(bool forceRecalculation)
		{
			if (countsUpToDate && !forceRecalculation)
				return;
			// The loop is under the lock, but reads in GetOccursCount and the Remove in
			// DeleteMeaning do not take it.
			lock (glossCounts)
			{
				glossCounts.Clear();
				Progress.Mgr.ForEach(scrText.Settings.BooksPresentSet.SelectedBookNumbers,
					CalculateGlossCountsForBook, Localizer.Str("RubyGlossing_1", "Calculating gloss counts..."));
			}
			// Set after the scan even if progress was cancelled, so a cancelled run leaves partial
			// counts treated as current until a forced recalculation.
			countsUpToDate = true;
		}

		/// <summary>
		/// The number of meanings we currently know for the specified phrase.
		/// </summary>
		public int MeaningCount(string baseText)
		{
			var ruby = rubyGlosses.GetRuby(baseText);
			return ruby != null ? ruby.Meanings.Count : 0;
		}

		/// <summary>
		/// Get a ruby associated with the specified base text.
		/// </summary>
		public RubyInfo GetRuby(string baseText)
		{
			return rubyGlosses.GetRuby(baseText);
		}

		/// <summary>
		/// Find all the base text locations with Ruby glosses in AddedText
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public IEnumerable<RubyLocation> FindRubyLocationsInText(string text)
		{
			return rubyGlosses.FindRubyLocationsInText(text);
		}

		#region Updating gloss lists
		/// <summary>
		/// Adds the meaning.
		/// </summary>
		/// <param name="baseText">The base text.</param>
		/// <param name="meaning">The meaning.</param>
		/// <returns>The added meaning</returns>
		public RubyMeaning AddMeaning(string baseText, string meaning)
		{
			var rubyMeaning = rubyGlosses.AddMeaning(baseText, meaning);
			countsUpToDate = false;
			return rubyMeaning;
		}

		/// <summary>
		/// Select the specified meaning. Marks the counts as out of date.
		/// </summary>
		public RubyMeaning SelectMeaning(string baseText, int meaningIndex)
		{
			// Unlike GetMeaning, this does no checks: an unknown base text gives a
			// NullReferenceException and a bad index an ArgumentOutOfRangeException.
			RubyMeaning ret = rubyGlosses.GetRuby(baseText).Meanings[meaningIndex];
			countsUpToDate = false;
			return ret;
		}

		public RubyMeaning GetMeaning(string baseText, int meaningIndex)
		{
			return rubyGlosses.GetMeaning(baseText, meaningIndex);
		}

		/// <summary>
		/// Sets the ruby phrase's status.
		/// </summary>
		/// <param name="baseText">The phrase or characters to gloss with this ruby phrase.</param>
		/// <param name="status">Glossing status for this phrase, such as Never or Always</param>
		public void SetMeaningStatus(string baseText, PtxUtils.Enum<MeaningStatusType> status)
		{
			var ruby = rubyGlosses.GetOrCreateRuby(baseText);
			ruby.Status = status;
			countsUpToDate = false;
		}

		/// <summary>
		/// Delete the specified meaning
		/// </summary>
		/// <param name="baseText">The base text.</param>
		/// <param name="meaningIndex">Index of the meaning in this ruby gloss.</param>
		public void DeleteMeaning(string baseText, int meaningIndex)
		{
			RubyMeaning meaning = rubyGlosses.GetMeaning(baseText, meaningIndex);
			// The key is taken before deletion because the meaning text is unavailable once it is
			// removed.
			glossCounts.Remove(GlossKey(baseText, meaning.Text));
			rubyGlosses.DeleteMeaning(baseText, meaningIndex);
			countsUpToDate = false;
		}
		#endregion

		/// <summary>
		/// Get the number of times a gloss occurs.
		/// This is ordinal based on the base text and meaning as they were entered into a character-ruby element.
		/// </summary>
		public int GetOccursCount(string baseText, string meaning)
		{
			int count;
			return glossCounts.TryGetValue(GlossKey(baseText, meaning), out count) ? count : 0;
		}

		public IEnumerable<OrderedMeaning> GetMeaningsByCount(string baseText)
		{
			var ruby = rubyGlosses.GetRuby(baseText);
			if (ruby == null)
				return Enumerable.Empty<OrderedMeaning>();
			var binding = new OrderedMeaning[ruby.Meanings.Count];
			for (int i = 0; i < ruby.Meanings.Count; i++)
				binding[i] = new OrderedMeaning(ruby.Meanings[i], i, GetOccursCount(baseText, ruby.Meanings[i].Text));
			// OrderByDescending is stable, so meanings with equal counts keep their stored order
			// and the first stored one wins a tie.
			return binding.OrderByDescending(m => m.OccursCount);
		}

		/// <summary>
		/// Use Ruby glosses to create a gloss interlinear line.
		/// Uses the most frequently used gloss for each glossed word.
		/// </summary>
		public string GuessGloss(string baseText)
		{
			// One slot per character: each unmatched character gets one empty slot and a matched
			// phrase one slot per character, so the slots exactly fill baseText.Length. For "ABC"
			// with a two-character gloss "x:y" on "AB" and nothing on "C", the result is "x:y:".
			string[] glosses = new string[baseText.Length];
			// kanjiOnly is false so every character is covered, except a base text never glossed:
			// it has no location and its slots stay null, which Join writes as empty.
			foreach (var location in rubyGlosses.FindRubyLocationsInText(baseText, false))
			{
				if (location.Ruby != null)
				{
					var ordered = GetMeaningsByCount(location.Ruby.BaseText).FirstOrDefault();
					for (int i = 0; i < location.Ruby.BaseText.Length; i++)
						glosses[location.Offset + i] = ordered != null && ordered.Meaning.Glosses.Length > i ?
							ordered.Meaning.Glosses[i] : "";
				}
				else
				{
					glosses[location.Offset] = "";
				}
			}
			return String.Join(":", glosses);
		}

		protected override void ReadFromDisk()
		{
			RubyGlossData data = ReadFile<RubyGlossData>();
			// A missing or unreadable file leaves an empty gloss set rather than null.
			rubyGlosses = data ?? new RubyGlossData();
		}

		protected override void WriteToDisk()
		{
			SaveFile(rubyGlosses);
		}

		private bool CalculateGlossCountsForBook(int bookNum)
		{
			if (Progress.Mgr.Cancelled)
				return false;
			var usfmTokens = scrText.Parser.GetUsfmTokens(bookNum);
			int i = 0;
			while (i < usfmTokens.Count)
			{
				var token = usfmTokens[i++];
				if (token.Type != UsfmTokenType.Character || token.Marker != "rb")
					continue;
				// Only rb character markers carrying a non-empty gloss attribute are counted, and
				// only when the very next token is non-empty text.
				string gloss = token.GetAttribute(AttributeName.Gloss.InternalValue);
				if (string.IsNullOrEmpty(gloss))
					continue;
				// This reads the next token without checking the index, so an rb marker as the
				// last token of a book throws.
				var textToken = usfmTokens[i++];
				if (textToken.Type != UsfmTokenType.Text || string.IsNullOrEmpty(textToken.Text))
					continue;

				string glossKey = GlossKey(textToken.Text, gloss);
				int count;
				// An existing key proves the meaning was already validated; only the first
				// sighting checks that the gloss is a known meaning, so unknown glosses are never
				// counted.
				if (!(glossCounts.TryGetValue(glossKey, out count)))
				{
					gloss = UsfmToken.NormalizeRubyGlosses(gloss);
					var ruby = GetRuby(textToken.Text);
					var rubyMeaning = ruby == null ? null : ruby.Meanings.FirstOrDefault(m => (m.Text == gloss));
					if (rubyMeaning == null)
						continue;
					count = 0;
				}
				glossCounts[glossKey] = count + 1;
			}
			return true;
		}

		private string GlossKey(string baseText, string meaning)
		{
			// Keys are normalized so counts match regardless of how the gloss was written; the "|"
			// separator assumes base texts do not contain it.
			meaning = UsfmToken.NormalizeRubyGlosses(meaning);
			return baseText + "|" + meaning;
		}
	}

	/// <summary>
	/// A ruby base-text phrase in the RubyGlosses.xml file
	/// </summary>
	public class RubyInfo
	{
		public RubyInfo()
		{
		}

		/// <summary>
		/// Only this constructor creates the Meanings list; the parameterless one leaves it null
		/// until deserialization fills it.
		/// </summary>
		public RubyInfo(string id)
		{
			BaseText = id;
			Meanings = new List<RubyMeaning>();
		}

		[XmlAttribute("id")]
		public string BaseText { get; set; }

		[XmlAttribute("status")]
		public string StatusInternal
		{
			get { return Status.InternalValue; }
			// Status is set only through this attribute or the property; a RubyInfo built by the
			// parameterless constructor keeps the default of the Enum type until then.
			set { Status = new PtxUtils.Enum<MeaningStatusType>(value); }
		}

		[XmlElement("Meaning")]
		public List<RubyMeaning> Meanings { get; set; }

		[XmlIgnore]
		public PtxUtils.Enum<MeaningStatusType> Status { get; set; }

		public override string ToString()
		{
			return BaseText + ": " + String.Join("; ", Meanings);
		}
	}

	/// <summary>
	/// A possible meaning for a word or phrase in a Base Text region.
	/// </summary>
	public class RubyMeaning
	{
		string[] glosses;

		public RubyMeaning()
		{
		}

		public RubyMeaning(string text, bool isReadOnly)
		{
			Text = text;
			IsReadOnly = isReadOnly;
		}

		[XmlAttribute("text")]
		public string Text
		{
			// Text is rebuilt from the parsed parts, so reading it back yields the parsed form of
			// what was set, joined with ":".
			get { return String.Join(":", glosses); }
			set
			{
				// Empty text is rejected here, so deserializing an element with an empty text
				// attribute throws.
				if (String.IsNullOrEmpty(value))
					throw new ArgumentException("Cannot set ruby gloss text to an empty value");
				glosses = UsfmToken.ParseRubyGlosses(value, true);
			}
		}

		[XmlAttribute("readonly")]
		public bool IsReadOnly { get; set; }

		[XmlAttribute("notes")]
		public string Note { get; set; }

		[XmlIgnore]
		public string[] Glosses { get { return glosses; } }

		public override string ToString()
		{
			return Text;
		}
	}

	/// <summary>
	/// A three element "struct" to hold the index of the meaning in the phrase, the current count, and a reference to the meaning.
	/// </summary>
	public sealed class OrderedMeaning
	{
		public RubyMeaning Meaning;
		public int OriginalIndex;
		public int OccursCount;
		public OrderedMeaning(RubyMeaning meaning, int index, int count)
		{
			Meaning = meaning;
			OriginalIndex = index;
			OccursCount = count;
		}
	}

	/// <summary>
	/// A phrase (single or multiple characters) and an offset from the start of a chapter.
	/// </summary>
	public sealed class RubyLocation
	{
		public readonly RubyInfo Ruby;
		public readonly int Offset;

		public RubyLocation(RubyInfo ruby, int offset)
		{
			Ruby = ruby;
			Offset = offset;
		}
	}
}
