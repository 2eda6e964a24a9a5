using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using NetLoc;
using Paratext.Data.Linguistics;
using Paratext.Data.Terms.Filters;
using PtxUtils;
using PtxUtils.UndoRedo;
using SIL.Scripture;

namespace Paratext.Data.Terms
{
	public sealed class TermRendering : IComparable<TermRendering>, IDeepEquatable<TermRendering>, ICloneable
	{
		private List<int> denials = new List<int>();
		private List<TermRenderingChange> changes = new List<TermRenderingChange>();

		/// <summary> Separator Token to represent meaning or details about the renderings rules </summary>
		public const string renderingSeparator = @"||";

		private static readonly Regex whitespaceReplacer = new Regex(@"\s+", RegexOptions.Compiled);

		private string id = "";
		private string notes = "";
		private string glossary = "";
		private bool guess;
		private List<string> renderingsEntries = new List<string>();
		private TermRenderingMatcher renderingMatcher;

		[XmlElement("Field")]
		public List<TermRenderingField> Fields;

		[XmlAttribute]
		public string Id
		{
			get
			{
				return id;
			}

			set
			{
				// By normalizing, we make it more likely we will get a match, otherwise we might
				// not find a rendering that is actually there (and might use a duplicate with the same
				// id, which would result in whichever one was last clobbering known changes).
				id = value.Normalize();
			}
		}
        
		[XmlAttribute]
		public bool Guess
		{
			get
			{
				return guess;
			}

			set
			{
				guess = value;
			}
		}

		[XmlElement("Renderings")]
		public string RenderingsInternal
		{
			get
			{
				return string.Join(renderingSeparator, renderingsEntries);
			}

			set
			{
				renderingsEntries = ParseRenderingEntries(value);
				// The matcher caches parsed search strings, so it must be told whenever the
				// entries change.
				renderingMatcher?.ClearCaches();
			}
		}

		[XmlElement("Glossary")]
		public string Glossary
		{
			get { return glossary; }
			set
			{
				glossary = value;
			}
		}

		[XmlArray("Changes")]
		[XmlArrayItem("Change")]
		public List<TermRenderingChange> Changes
		{
			get { return changes; }
			set
			{
				changes = value;
			}
		}

		/// <summary> Helper method for quick/efficient checks </summary>
		[XmlIgnore]
		public bool HasRenderingsDefined
		{
			// Don't make this IEnumerable, as it will be called many times.
			get { return renderingsEntries.Count > 0; }
		}

		/// <summary> Note: This will be split on newlines </summary>
		[XmlIgnore]
		public IEnumerable<string> RenderingsEntries
		{
			get { return renderingsEntries; }
			set
			{
				renderingsEntries.Clear();
				foreach (string rendering in value)
				{
					// Called only to validate parentheses; the entry is stored with its notes. It
					// throws on unbalanced input and leaves the list cleared.
					RemoveNotesFromRenderingEntry(rendering, out _);
					renderingsEntries.Add(rendering);
				}

				// Any assignment, even an empty one, resets the matcher caches.
				renderingMatcher?.ClearCaches();
			}
		}

		public static bool RenderingUsesPatterns(string rendering)
		{
			// '*' is a wildcard and '/' begins a word-form annotation; either makes the entry a
			// pattern.
			return rendering.Contains('*') || rendering.Contains('/');
		}
		
		public string Notes
		{
			get
			{
				// Always store notes with Windows CR/LF, but when loading from
				// settings files of Unix origin, change/normalize line endings.
				return notes.Replace("\r", "").Replace("\n", "\r\n");
			}
			set
			{
				notes = value;
			}
		}

		[XmlArrayItem("Denial")]
		public List<int> Denials
		{
			get { return denials; }
			set
			{
				denials = value;
			}
		}

		public static List<string> ParseRenderingEntries(string value, bool splitOnComma = false)
		{
			List<string> returnValue = new List<string>();
			StringBuilder sb = new StringBuilder();

			// Entries are split first on "||" and then on line breaks, and on top-level commas
			// when splitOnComma is set; commas and line breaks inside parentheses belong to a
			// note. Line breaks inside parentheses throw.
			string[] renderings = value.Split(new[]{renderingSeparator}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string rendering in renderings)
			{
				int parenNestingLevel = 0;
				foreach (char ch in rendering)
				{
					if (ch == '(')
					{
						parenNestingLevel++;
						sb.Append(ch);
					}
					else if (ch == ')')
					{
						parenNestingLevel--;
						// A ')' with no open '(' throws at once rather than at the end of the
						// entry.
						if (parenNestingLevel < 0)
						{
							throw new ArgumentException(
								Localizer.Str("TermRendering_1", "Too many right parentheses."));
						}
						sb.Append(ch);
					}
					else if (splitOnComma && ch == ',')
					{
						if (parenNestingLevel == 0)
						{
							// the comma is not part of a note, so break at it
							AddEntry(sb, returnValue);
						}
						else
						{
							sb.Append(ch);
						}
					}
					else if (ch == '\r' || ch == '\n')
					{
						if (parenNestingLevel != 0)
						{
							throw new ArgumentException(Localizer.Str("TermRendering_2", "Unbalanced parentheses."));
						}
						AddEntry(sb, returnValue);
					}
					else
					{
						sb.Append(ch);
					}
				}
				// Each "||" piece must balance its parentheses on its own; "a (b||c)" throws.
				if (parenNestingLevel != 0)
				{
					throw new ArgumentException(Localizer.Str("TermRendering_3", "Unbalanced parentheses."));
				}
				AddEntry(sb, returnValue);
			}
			return returnValue;
		}

		/// <summary>
		/// This is used by the Terms UI
		/// </summary>
		/// <param name="value">contains a single rendering with optional attached notes in parentheses</param>
		/// <param name="note">the attached notes (outermost parens removed) if any</param>
		/// <returns>the rendering without notes</returns>
		public static string RemoveNotesFromRenderingEntry(string value, out string note)
		{
			StringBuilder sbWord = new StringBuilder();
			StringBuilder sbNote = new StringBuilder();
			int parenNestingLevel = 0;

			value = value ?? "";
			foreach (char ch in value)
			{
				if (ch == '(')
				{
					parenNestingLevel++;
					if (parenNestingLevel > 1)
						sbNote.Append(ch);
				}
				else if (ch == ')')
				{
					parenNestingLevel--;
					if (parenNestingLevel > 0)
						sbNote.Append(ch);
					if (parenNestingLevel < 0)
					{
						throw new ArgumentException(Localizer.Str("TermRendering_4", "Too many right parentheses."));
					}
				}
				else if (parenNestingLevel == 0)
				{
					sbWord.Append(ch);
				}
				else
				{
					sbNote.Append(ch);
				}
			}
			if (parenNestingLevel != 0)
			{
				throw new ArgumentException(Localizer.Str("TermRendering_5", "Unbalanced parentheses."));
			}

			note = sbNote.ToString();
			// Runs of whitespace collapse to one space, so "a  (n) b" yields "a b" and note "n".
			return whitespaceReplacer.Replace(sbWord.ToString(), " ").Trim();
		}

		/// <summary>
		/// Empty or whitespace-only entries are never added; the builder is reset for the next
		/// entry either way.
		/// </summary>
		private static void AddEntry(StringBuilder entry, List<string> entries)
						{
			string value = entry.ToString().Trim();
			if (value != "")
				entries.Add(value);
			entry.Length = 0;
		}

		public static TermRendering Deserialize(byte[] data)
		{
			TermRendering rendering;
			using (TextReader reader = new StreamReader(new MemoryStream(data)))
			{
			    var serializer = Memento.CreateXmlSerializer(typeof (TermRendering));
				rendering = (TermRendering)serializer.Deserialize(reader);
			}
			return rendering;
		}

		public static byte[] Serialize(TermRendering rendering)
		{
			XmlSerializer serializer = Memento.CreateXmlSerializer(typeof (TermRendering));

			MemoryStream ms = new MemoryStream();
			using (TextWriter tw = new StreamWriter(ms))
			{
				serializer.Serialize(tw, rendering);
			}
			return ms.ToArray();
		}

		/// <summary> Gets cached Matcher which contains all renderings </summary>
		public TermRenderingMatcher GetMatcher()
		{
			if (renderingMatcher == null)
			{
				renderingMatcher = new TermRenderingMatcher(this);
			}

			return renderingMatcher;
		}

		/// <summary> Merge renderings from another object (almost directy from XML no serialization choices) </summary>
		public void MergeRenderings(TermRendering rend)
		{
			List<string> renderings = new List<string>(renderingsEntries);
			// Existing entries keep their order and exact duplicates are skipped; notes, denials
			// and changes of rend are not merged, and the matcher cache is not cleared.
			foreach (string otherRendering in rend.renderingsEntries)
			{
				if (!renderings.Contains(otherRendering))
				{
					renderings.Add(otherRendering);
				}
			}

			renderingsEntries = renderings;
		}
        
		/// <summary> Instances are sortable via the XmlElements </summary>
		/// <param name="other">to be compared</param>
		/// <returns>integer index</returns>
		public int CompareTo(TermRendering other)
		{
			return string.Compare(id, other.id, StringComparison.Ordinal);
		}

        /// <summary> Clones a TermRendering, skipping cached values </summary>
        public object Clone()
		{
			TermRendering newObj = new TermRendering();
			newObj.Id = Id;
			newObj.Guess = Guess;
			// Copying through RenderingsInternal re-parses the joined entries, so the clone has
			// its own list and no cached matcher.
			newObj.RenderingsInternal = RenderingsInternal;
			newObj.Notes = Notes;
			newObj.Glossary = Glossary;
			newObj.Denials = new List<int>(Denials);
			// Shallow copy: the change objects are shared until DeepClone replaces them.
			newObj.Changes = new List<TermRenderingChange>(Changes);
			if (Fields != null)
			{
				newObj.Fields = new List<TermRenderingField>(Fields);
			}
			return newObj;
		}

		/// <summary> Deep Clone a TermRendering, skipping cached values </summary>
		/// <returns>Deeply Cloned TermRendering</returns>
		public TermRendering DeepClone()
		{
			TermRendering newObj = (TermRendering)Clone();
			for (int i=0; i<newObj.Changes.Count; ++i)
			{
				newObj.Changes[i] = newObj.Changes[i].DeepClone();
			}

			if (Fields != null)
			{
				for (int i=0; i<newObj.Fields.Count; ++i)
				{
					newObj.Fields[i] = new TermRenderingField(newObj.Fields[i].Name, newObj.Fields[i].Value);
				}
			}
			return newObj;
		}

		/// <summary> Compare TermRendering instances </summary>
		/// <param name="other">to be compared</param>
		/// <returns>bool result</returns>
		public bool DeepEquals(TermRendering other)
		{
			// Fields are not compared, yet Clone and DeepClone copy them.
			return other.Guess == Guess &&
					other.Id == Id &&
					other.Notes == Notes &&
					other.Glossary == Glossary &&
					other.RenderingsEntries.SequenceEqual(RenderingsEntries) &&
					other.Denials.SequenceEqual(Denials) &&
					other.Changes.SequenceEqual(Changes);
		}

		public override bool Equals(object obj)
		{
			if (obj is TermRendering right)
				return DeepEquals(right);
			return false;
		}

		public override int GetHashCode()
		{
			// Hash uses Id only; Equals implies equal Ids, so the pair stays consistent.
			return Id.GetHashCode();
		}

		/// <summary>
		/// Identifies the object information
		/// </summary>
		public override string ToString()
		{
			return $"{id} ({RenderingsEntries.Count()} entries)";
		}
	}

	public sealed class TermRenderingField
	{
		[XmlAttribute]
		public string Name;
		[XmlText]
		public string Value;

		public TermRenderingField()
		{
			this.Value = "";
		}

		public TermRenderingField (string name, string value)
		{
			this.Name = name;
			this.Value = value;
		}
	}

	/// <summary> "Terms Renderings (Object) Change Log" Per TermRenderings Object </summary>
	public sealed class TermRenderingChange
	{
		DateTimeOffset dateTime;
		private string termId;

		public string Before { get; set; }
		public string After { get; set; }
		public string Description { get; set; }

		[XmlAttribute]
		public string UserName { get; set; }

		[XmlAttribute("TermId")]
		public string TermIdInternal
		{
			get { return termId; }
			set { termId = value; }
		}

		/// <summary> Serialization date for log </summary>
		[XmlAttribute]
		public string Date
		{
			get { return dateTime.ToString("o"); }
			// RoundtripKind keeps the offset written by the "o" format.
			set { dateTime = DateTimeOffset.Parse(value, null, System.Globalization.DateTimeStyles.RoundtripKind); }
		}

		/// <summary> Actual datetime for log usage </summary>
		[XmlIgnore]
		public DateTimeOffset DateTime
		{
			get { return dateTime; }
			set { dateTime = value; }
		}

		/// <summary> For consistency in terms langauge </summary>
		[XmlIgnore]
		public string DateStr
		{
			get {
				DateTimeOffset dt = DateTime;
				dt = dt.ToLocalTime();
				return dt.DateTime.ToString("yyyy-MM-dd HH:mm");
			}
		}

		private TermRenderingChange()
		{
		}

		public TermRenderingChange(IEnumerable<string> previousRenderings, IEnumerable<string> newRenderings,
            string description, ScrText scrText)
		{
			Before = string.Join(TermRendering.renderingSeparator, previousRenderings);
			After = string.Join(TermRendering.renderingSeparator, newRenderings);
			Description = description;
			UserName = scrText.User.Name;
            DateTime = DateTimeOffset.Now;
        }

		public TermRenderingChange DeepClone()
		{
			// TermId is not copied by this clone.
			return new TermRenderingChange { After = After, Before = Before, DateTime = DateTime, Description = Description, UserName = UserName };
		}

		public override string ToString()
		{
			return "Change on " + DateTimeUtils.Simplify(DateTime) +
					" by " + UserName +
					" to " + After;
		}
	}

	/// <summary>
	/// Collection of TermRendering objects
	/// </summary>
	public class TermRenderingsList
	{
		private object syncObject = new object();
		private SortedDictionary<string, TermRendering> renderingsDict =
			new SortedDictionary<string, TermRendering>(defaultComparer);

		private static readonly StringUtils.OrdinalStringComparer defaultComparer =
			new StringUtils.OrdinalStringComparer();

		[XmlIgnore]
		public IEnumerable<TermRendering> Renderings => GetAllRenderings();

		[XmlElement("TermRendering")]
		public TermRendering[] RenderingsInternal
		{
			get { return Renderings.ToArray(); }

			set
			{
				lock (syncObject)
				{
					// Clear existing objects
					renderingsDict.Clear();

					if (value != null)
					{
						// Populate objects from XML array
						foreach (TermRendering rendering in value)
						{
							// XML may hold the same Id more than once; later duplicates are merged
							// into the first rather than replacing it.
							if (!renderingsDict.TryGetValue(NormalizeAndTrim(rendering.Id),
									out TermRendering existingRendering))
							{
								SetRendering(rendering);
							}
							else
							{
								existingRendering.MergeRenderings(rendering);
							}
						}
					}
				}
			}
		}

		/// <summary>
		///  Determines if a rendering has non-static definition
		/// </summary>
		/// <param name="id">the (non-normalized) id of rendering in question</param>
		public bool HasEntry(string id)
		{
			// A term with an entry but no renderings, fields, changes, glossary, notes or denials
			// counts as absent.
			if (!renderingsDict.TryGetValue(NormalizeAndTrim(id), out TermRendering rendering))
				return false;

			return rendering.HasRenderingsDefined ||
			       (rendering.Fields != null && rendering.Fields.Count > 0) ||
			       rendering.Changes.Any() ||
			       !String.IsNullOrEmpty(rendering.Glossary) ||
			       !String.IsNullOrEmpty(rendering.Notes) ||
			       rendering.Denials.Any();
		}

		public bool HasRendering(string id)
		{
			return renderingsDict.TryGetValue(NormalizeAndTrim(id), out var rendering) && rendering.HasRenderingsDefined;
		}

		public TermRendering GetRendering(string id)
		{
			id = NormalizeAndTrim(id);
			if (renderingsDict.TryGetValue(id, out TermRendering retVal))
			{
				return retVal;
			}

			// The TermsEditor was designed to save the list after every rendering's modification.
			// In that mode of operation, you had to Save after creating a new rendering if you want the newly created one
			// to stick around when you call this method again.
			// The TermsEditor no longer works that way, however, and saves the list when switching selections in the UI.
			// In order to allow a consumer to have full control over saving the list, we shall not save here.
			retVal = new TermRendering();
			retVal.Id = id;
			// The new rendering is added to the list but not saved, so callers decide when to
			// persist.
			SetRendering(retVal);
			return retVal;
		}

		/// <summary>
		/// Replace or Create a TermRendering and specify if it is to be cloned
		/// (Avoid the issue of deep cloning identifiable terms more than once)
		/// </summary>
		/// <param name="rendering">TermRendering to be replaced or added</param>
		/// <param name="cloneRendering">When a TermRendering is added from an external source, Clone is advisable</param>
		/// <returns>TermRendering that has been added</returns>
		public TermRendering ReplaceOrCreateRendering(TermRendering rendering, bool cloneRendering)
		{
			TermRendering retVal = cloneRendering ? (TermRendering) rendering.Clone() : rendering;

			// We don't save here, because this can be called many times to update the renderings list.
			SetRendering(retVal);

			return retVal;
		}

		public static TermRenderingsList Deserialize(byte[] data)
		{
			TermRenderingsList renderings;
			using (TextReader reader = new StreamReader(new MemoryStream(data)))
			{
			    var serializer = Memento.CreateXmlSerializer(typeof (TermRenderingsList));
				renderings = (TermRenderingsList)serializer.Deserialize(reader);
			}
			return renderings;
		}

		public static byte[] Serialize(TermRenderingsList renderingsList)
		{
			XmlSerializer serializer = Memento.CreateXmlSerializer(typeof (TermRenderingsList));

			MemoryStream ms = new MemoryStream();
			using (TextWriter tw = new StreamWriter(ms))
			{
				serializer.Serialize(tw, renderingsList);
			}
			return ms.ToArray();
		}

		public bool Contains(TermRendering rendering)
		{
			return ContainsId(rendering.Id);
		}

		internal bool ContainsId(string idName)
		{
			return renderingsDict.ContainsKey(NormalizeAndTrim(idName));
		}

		public void AddRange(IEnumerable<TermRendering> renderingsToAdd, bool replaceExisting)
		{
			foreach (TermRendering rendering in renderingsToAdd)
			{
				// Non-short-circuit '|' still tests containment, but the result matches '||'.
				if (!renderingsDict.ContainsKey(NormalizeAndTrim(rendering.Id)) | replaceExisting)
					ReplaceOrCreateRendering(rendering, true);
			}
		}

		/// <summary>
		/// Used when synchronizing a ScrText to a base ScrText
		/// </summary>
		/// <param name="id">the (non-normalized) id of rendering to remove</param>
		internal void RemoveRendering(string id)
		{
			lock (syncObject)
			{
				id = NormalizeAndTrim(id);

				renderingsDict.Remove(id);
			}
		}

		private void SetRendering(TermRendering newRendering)
		{
			lock (syncObject)
			{
				renderingsDict[NormalizeAndTrim(newRendering.Id)] = newRendering;
			}
		}

		private static string NormalizeAndTrim(string id)
		{
			// strip out zero width spaces after normalizing
			return id.Normalize().TrimEnd('\u200B');
		}

		/// <summary>
		/// Iterates each key in renderings returning a value
		/// </summary>
		private IEnumerable<TermRendering> GetAllRenderings()
		{
			// The lock is held until enumeration finishes or the enumerator is disposed;
			// enumerating and modifying the same list on another thread waits.
			lock (syncObject)
			{
				foreach (var rendering in renderingsDict.Values)
				{
					yield return rendering;
				}
			}
		}
	}

	/// <summary> Singleton per TermRendering (for efficient/fast multiple usage) </summary>
	public sealed class TermRenderingMatcher : StringMatcherBase
	{
		private List<string> renderingsList;
		private readonly TermRendering rendering;

		// this is the part that is hidden from single-threaded users
		protected override List<string> SearchStringsInternal
		{
			get
			{
				// Lock on the matcher instance guards the lazy build against concurrent readers.
				lock (this)
				{
					// SearchStrings has been cleared or never created, so reinit strings cache
					if (renderingsList == null)
					{
						renderingsList = new List<string>();
						foreach (string rs in rendering.RenderingsEntries)
						{
							renderingsList.Add(TermRendering.RemoveNotesFromRenderingEntry(rs, out _));
						}

						CleanupRenderings(renderingsList);

						// If one rendering is a substring of another (shorter) rendering,
						// make sure we favor the longer rendering by trying it first.
						renderingsList.Sort((ren1, ren2) => ren2.Length.CompareTo(ren1.Length));
					}

					return renderingsList;
				}
			}
		}

		public override void ClearCaches()
		{
			base.ClearCaches();
			renderingsList = null;
		}

		public TermRenderingMatcher(TermRendering rendering)
		{
			this.rendering = rendering;
		}

		public bool HasRenderingsUsingPatterns => SearchStrings.Any(TermRendering.RenderingUsesPatterns);

		/// <summary>
		/// Finds the matches in the referText of the term for the given pattern renderings.
		/// </summary>
		/// <returns>
		/// Dictionary: key is the search string (may be regular expression), value is a dictionary where
		/// key is the matched text (may be regular expression), value is how many times the matched
		/// text appeared. If no matches, it will be an empty dictionary.
		/// </returns>
		public Dictionary<string, Dictionary<string, int>> FindAllPatternMatches(Term term,
			ScrText scrText,
			bool onlyIncludePatterns,
			LexicalAnalyser lexicalAnalyser,
			int maxReferences,
			out int occurrencesFound,
			TermFilterSelectionAdapter filter = null)
		{
			List<string> referencedText = GetReferencedText(term, scrText, maxReferences, filter);
			// occurrencesFound counts verses with text, not matches.
			occurrencesFound = referencedText.Count;

			Dictionary<string, Dictionary<string, int>> returnValue = new Dictionary<string, Dictionary<string, int>>();

			foreach (string text in referencedText)
			{
				foreach (KeyValuePair<string, List<string>> item in FindAllRenderings(text, scrText, onlyIncludePatterns, lexicalAnalyser))
				{
					// This adds the search string to returnValue if not there already
					returnValue.TryGetValue(item.Key, out var renderingDictionaryCount);
					// TryGetValue leaves the out value null when the key is missing, which
					// triggers creating the inner dictionary.
					if (renderingDictionaryCount == null)
					{
						returnValue[item.Key] = renderingDictionaryCount = new Dictionary<string, int>();
					}

					foreach (string match in item.Value)
					{
						renderingDictionaryCount.TryGetValue(match, out var previouslyFoundCount);
						renderingDictionaryCount[match] = previouslyFoundCount + 1;
					}
				}
			}

			return returnValue;
		}

		private static List<string> GetReferencedText(Term biblicalTerm, ScrText scrText, int maxReferences,
			TermFilterSelectionAdapter filter)
		{
			var parser = scrText.Parser;
			var refList = biblicalTerm.References;
			if (filter != null)
				refList = (from x in refList where filter.AcceptOccurrenceReference(x.VerseRef) == OccurrenceAcceptanceState.Accepted select x).ToList();
			// At most maxReferences references are read; references whose verse text is empty are
			// dropped, so the count returned may be lower.
			int refs = Math.Min(maxReferences, refList.Count);
			List<string> result = new List<string>(refs);
			for (int i = 0; i < refs; i++)
			{
				var vref = refList[i].VerseRef;
				// References are stored in their own versification and converted to the project's
				// before reading; a copy is made so the term's reference stays unchanged.
				if (vref.Versification != scrText.Settings.Versification)
				{
					vref = new VerseRef(vref);
					vref.ChangeVersification(scrText.Settings.Versification);
				}

				string text = parser.GetVerseTextAllSegments(vref);
				if (!string.IsNullOrEmpty(text))
					result.Add(text);
			}

			return result;
		}

		/// <summary>
		/// Recheck the verse given for a particular rendering.
		/// </summary>
		/// <returns>A dictionary of renderings to the number of times each occurs in the given text.</returns>
		public RenderingCounts RecheckItem(ScrText scrText, LexicalAnalyser analyser,
			IEnumerable<VerseRef> vrefs, TermFilterSelectionAdapter filterAdapter = null)
		{
			var counts = new RenderingCounts();

			var revelationsNum = Canon.BookIdToNumber("REV", true);
			var booksPresent = scrText.Settings.BooksPresentSet;
			var parser = scrText.Parser;

			// An occurrence reference can be listed more than once in a term (e.g. Wealth).
			// This might be due to a verse from the Psalms, which can appear in two verses in the English Bible.
			var alreadySearchedRefs = new HashSet<int>();  // of BBBCCCVVV
			foreach (var vref in vrefs)
			{
				var scrVref = new VerseRef(vref);
				scrVref.ChangeVersification(scrText.Settings.Versification);
				// References are de-duplicated after conversion to the project versification,
				// because two source verses can map to one project verse and must be counted once.
				if (alreadySearchedRefs.Contains(scrVref.BBBCCCVVV))
					continue;
				alreadySearchedRefs.Add(scrVref.BBBCCCVVV);

				// Books past Revelation are skipped unless present in the project; canonical books
				// are always searched, and a missing verse still counts as empty.
				if (!booksPresent.IsSelected(scrVref.BookNum) && scrVref.BookNum > revelationsNum)
					continue;
				if (filterAdapter != null && filterAdapter.AcceptOccurrenceReference(scrVref) != OccurrenceAcceptanceState.Accepted)
					continue;

				string verse;
				// Psalm verse 1 is read as verse 0 plus verse 1, since some versifications put the
				// superscription in verse 0 and the term may sit in either.
				if (scrVref.VerseNum == 1 && scrVref.Book == "PSA")
				{
					// PSA138.1 & PSA138.0, two possible beginnings to one chapter.
					// Build from most general to specific e.g. 138.0, 138.1, 138.1.1
					scrVref.VerseNum = 0;
					verse = parser.GetVerseTextAllSegments(scrVref);

					scrVref.VerseNum = 1;
					verse += parser.GetVerseTextAllSegments(scrVref);
				}
				else
				{
					verse = parser.GetVerseTextAllSegments(scrVref);
				}

				bool foundMatch = !string.IsNullOrEmpty(verse) && IsMatch(verse, analyser, scrText, true);

				bool isDenial;
				if (!foundMatch)
				{
					// A verse with no match counts as rejected only if its BBBCCCVVV is in
					// Denials.
					isDenial = rendering.Denials.Contains(scrVref.BBBCCCVVV);
				}
				else
				{
					isDenial = false;
					counts.AtLeastOneBook = true;
					// A match overrides any earlier denial of this verse, so the stale denial is
					// removed from the rendering's list.
					rendering.Denials.RemoveAll(v => v == scrVref.BBBCCCVVV);
				}

				// The filter can exclude an occurrence by its found and rejected state; Update
				// also learns whether the verse had any text.
				if (filterAdapter == null || filterAdapter.AcceptOccurrenceState(foundMatch, isDenial))
					counts.Update(!string.IsNullOrEmpty(verse), foundMatch, isDenial);
			}

			return counts;
		}

		/// <summary>
		/// Finds the matches in the given text for the given pattern renderings.
		/// The parameter source can be the rendering itself or an arbitrary, external rendering, e.g. the Swahili translation of the Internet term.
		/// This method is used to find pattern matches for Occurrences (external sources) and the verses list for renderings.
		/// </summary>
		/// <returns>
		/// An enumerable that contains all provided renderings (including the ones that have no match) as keys.
		/// The list of matches associated with each key may contain 0 to n matches.
		/// </returns>
		public IEnumerable<KeyValuePair<string, List<string>>> FindAllRenderings(
				string text,
				ScrText scrText,
				bool onlyIncludePatterns,
				LexicalAnalyser analyser)
		{
			// Annotate each word with the syntactic info parsed on the last import of the Bible.
			var annotatedPhrase = new MorphologicalMatcher.Phrase(text, analyser);
			var results = new List<KeyValuePair<string, List<string>>>();
			var patternMatcherPerRendering = new Dictionary<string, MorphologicalMatcher>();
			foreach (var ren in SearchStrings.Where(TermRendering.RenderingUsesPatterns))
			{
				// Pattern matchers are built first so the loop below can test each plain rendering
				// against them.
				patternMatcherPerRendering[ren] = GetMatcher(ren, scrText, analyser, true);
			}
			foreach (var ren in SearchStrings)
			{
				if (!patternMatcherPerRendering.TryGetValue(ren, out var renderingPatternMatcher))
				{
					// If we only display patterns (as as, e.g. in the verses list in the UI), only use the renderings with patterns as search criteria.
					// Ignore all renderings without pattern, if there is a pattern that matches the text.
					if (onlyIncludePatterns || patternMatcherPerRendering.Values.Any(pm => pm.IsMatch(new MorphologicalMatcher.Phrase(ren, analyser))))
						continue;
					renderingPatternMatcher = GetMatcher(ren, scrText, analyser, true);
				}
				var foundMatches = new List<string>();
				// The replacer returns the matched text unchanged, so it only collects matches;
				// the phrase text is not altered.
				renderingPatternMatcher.ReplaceMatch(annotatedPhrase, (fullText, matchedText, ind) =>
				{
					foundMatches.Add(matchedText);
					return matchedText;
				});
				results.Add(new KeyValuePair<string, List<string>>(ren, foundMatches));
			}
			return results;
		}

		public static IEnumerable<string> SplitRenderingLines(string text)
		{
			return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(ren => UsfmToken.RegularizeSpaces(ren.Trim()));
		}

		public static void ValidateRendering(IEnumerable<string> renderings)
		{
			foreach (string ren in renderings.Select(ren => TermRendering.RemoveNotesFromRenderingEntry(ren, out _)))
			{
				//single space separated words
				if (ren.All(rc => rc == ' ' || rc == '*'))
					throw new ArgumentException(Localizer.Str("TermRenderingMatcher_1", "A rendering cannot only contain wildcard character(s)"));

				var parts = ren.Split(' ');
				// We don't need to worry about /, * starts the regex, * is handled by the regex,
				// / is our delimiter and makes everything afterwards an annotation. So * and / afterwards is okay

				// Disallow a rendering to start with a ** (wildcard matches multiple words)
				for (int i = 0; i < parts.Length; i++)
				{
					// Leading parts that are a lone "*" or empty are skipped; the first part with
					// other text ends the scan, so "**" is rejected only before the first real
					// word.
					if (parts[i].StartsWith("**", StringComparison.Ordinal))
						throw new ArgumentException(Localizer.Str("TermRenderingMatcher_2", "A rendering cannot start with a wildcard that matches multiple words (**)"));
					if (parts[i].Any(rc => rc != '*'))
						break;
				}
				// Disallow an rendering to end with a ** (wildcard matches multiple words)
				for (int i = parts.Length - 1; i >= 0; i--)
				{
					// Same rule from the end: "**" may not close the rendering after the last real
					// word.
					if (parts[i].EndsWith("**", StringComparison.Ordinal))
						throw new ArgumentException(Localizer.Str("TermRenderingMatcher_3", "A rendering cannot end with a wildcard that matches multiple words (**)"));
					if (parts[i].Any(rc => rc != '*'))
						break;
				}
			}
		}

		public override string ToString()
		{
			return $"{rendering.Id} ({SearchStrings.Count()} search strings)";
		}

		/// <summary>
		/// There may be some search strings that consist entirely of wildcards and perform as markedly different from
		/// regular search strings.
		/// </summary>
		private static void CleanupRenderings(List<string> renderingsList)
		{
			for (int i = renderingsList.Count - 1; i >= 0; i--)
			{
				// Remove rendering if it's only consists of * and space
				if (renderingsList[i].All(rc => rc == ' ' || rc == '*'))
				{
					renderingsList.RemoveAt(i);
					continue;
				}

				// Clean up rendering with leading and trailing whitespaces
				var parts = renderingsList[i].Split(' ');
				var cleanupDone = false;

				for (int j = 0; j < parts.Length; j++)
				{
					var part = parts[j];
					// Clean up a "**"
					if (!cleanupDone && part.StartsWith("**", StringComparison.Ordinal))
						part = part.Substring(part.TakeWhile(c => c == '*').Count());
					// If anything left but * we consider the cleanup done
					if (part.Length > 0 && part != "*")
						cleanupDone = true;
					parts[j] = part;
				}

				// Clean up the other side
				cleanupDone = false;
				for (int j = parts.Length - 1; j >= 0; j--)
				{
					var part = parts[j];
					// Clean up a "**"
					if (!cleanupDone && part.EndsWith("**", StringComparison.Ordinal))
						part = part.Substring(0, part.Length - part.Reverse().TakeWhile(c => c == '*').Count());
					// If anything left but * we consider the cleanup done
					if (part.Length > 0 && part != "*")
						cleanupDone = true;
					parts[j] = part;
				}

				// Now we also remove all whitespaces that resulted out of the other cleanup steps
				renderingsList[i] = string.Join(" ", parts.Where(rw => rw.Length > 0));
			}
		}
	}
}
