using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using JetBrains.Annotations;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.DerivedTranslation
{
	/// <summary>
	/// Stores information on the base Scripture text that was used to create a given verse in a
	/// derived text, as well as a hash of the derived text at verse.
	/// </summary>
	public sealed class DerivedTranslationVerse
	{
		private DerivedTranslationVerse()
		{
			// For deserialization
		}

		internal DerivedTranslationVerse(VerseRef reference, string derivedTextHashCode, string baseText)
		{
			Reference = reference;
			DerivedHash = derivedTextHashCode;
			BaseText = baseText;
		}

		[XmlAttribute("ref")]
		public string VerseRef
		{
			// A reference that failed to parse on load was stored as default and is written back
			// out as that default's string form.
			get => Reference.ToString();
			set
			{
				try
				{
					Reference = new VerseRef(value);
				}
				catch (VerseRefException)
				{
					// An unparseable ref attribute does not stop the whole file from loading; the
					// entry keeps a default reference instead.
					Reference = default;
				}
			}
		}

		[XmlAttribute("derived")]
		public string DerivedHash { get; set; }

		[XmlText]
		public string BaseText { get; set; }

		[XmlIgnore]
		public VerseRef Reference { get; private set; }
	}

	public class DerivedTranslationVerseFile : PersistedProjectFile
	{
		/// <summary>
		/// Length of the stored Base64 hash; MarkFinished and GetStatus must pass the same value,
		/// or every stored hash stops matching.
		/// </summary>
		public const int hashMaxCharCount = 8;
		public const string kFileName = "DerivedTranslationStatus.xml";

		#region protected members

		protected DerivedTranslationVerseList data;

		protected DerivedTranslationVerseFile(ScrText scrText)
			: base(scrText, kFileName)
		{
			Reload();
		}

		#endregion

		public static DerivedTranslationVerseFile Get(ScrText scrText)
		{
			return FromCache(scrText, kFileName,
				relPath => new DerivedTranslationVerseFile(scrText));
		}

		protected override void ReadFromDisk()
		{
			data = ReadFile<DerivedTranslationVerseList>() ??
				   new DerivedTranslationVerseList();
		}

		protected override void WriteToDisk()
		{
			SaveFile(data);
		}

		public TranslationStatus GetStatus(VerseRef reference, string derivedText, string baseText,
			bool exactReferenceInBaseText, bool foundAllReferencesInBase)
		{
			// An empty base gives NotPresent only when the derived text is also absent or equal to
			// it; otherwise an empty string means the verse exists without text, and null means
			// the verse is missing.
			if (string.IsNullOrEmpty(baseText))
			{
				if (derivedText == null || derivedText == baseText)
					return TranslationStatus.NotPresent;
				return baseText != null
					? TranslationStatus.MissingBaseText
					: TranslationStatus.MissingBaseVerse;
			}

			if (derivedText != null)
			{
				// Remove direction markers from texts because these are not saved in derived
				// text USFM files
				baseText = baseText.Normalize().RemoveDirectionMarkers();

				// The status is not connected to a particular versification, so throw out any
				// versification stored in the verseRef to be sure that matching is consistent
				// no matter what set of verses is being examined.
				reference = EnsureUnknownVersification(reference);

				// Retrieve the hash and stored base for this verse
				DerivedTranslationVerse storedVerse = data.Find(reference);
				// A hash match alone is not enough: if the base text changed since the verse was
				// marked finished, the verse is reported as Outdated.
				if (storedVerse != null)
				{
					var storedBase = storedVerse.BaseText.Normalize().RemoveDirectionMarkers();
					var currentHash = derivedText.TrimEnd().FindHashBase64(hashMaxCharCount);

					if (storedVerse.DerivedHash == currentHash)
					{
						return storedBase != baseText ? TranslationStatus.Outdated : TranslationStatus.Finished;
					}

					// Since version 9.1.98 the derived text TYPE files are saved without direction markers.
					// FindExactStoredBaseVerse() is called before loading a derived text project, so
					// the TYPE files are not yet converted with RemoveDirectionMarkers(). Therefore
					// we need to check the hash of a version without direction markers as well
					// before setting Status.Outdated.
					var hashWithoutDirectionMarkers = derivedText.Normalize().RemoveDirectionMarkers()
						.FindHashBase64(hashMaxCharCount);
					if (storedVerse.DerivedHash == hashWithoutDirectionMarkers)
					{
						return storedBase != baseText ? TranslationStatus.Outdated : TranslationStatus.Finished;
					}
				}
			}

			// With no matching stored hash, the verse is Unfinished only when the base reference
			// lines up exactly; otherwise it is MismatchedVerses or MissingBaseVerse.
			if (!foundAllReferencesInBase)
				return TranslationStatus.MissingBaseVerse;

			return exactReferenceInBaseText ? TranslationStatus.Unfinished : TranslationStatus.MismatchedVerses;
		}

		public void ClearStatus(VerseRef reference)
		{
			using (UpdateLock())
			{
				// Do not create a verse if it didn't exist before
				var ignored = (data.VerseList.Remove(EnsureUnknownVersification(reference)));
			}
		}

		public void MarkFinished(VerseRef reference, string derivedText, string baseText)
		{
			if (derivedText == null)
				return;

			// Trailing whitespace is trimmed before hashing, so only the trimmed form of the
			// derived text gets recorded as finished.
			derivedText = derivedText.TrimEnd();

			using (UpdateLock())
			{
				var hashCode = derivedText.FindHashBase64(hashMaxCharCount);

				// The status is not connected to a particular versification, so throw out any
				// versification stored in the verseRef to be sure that matching is consistent
				// no matter what set of verses is being examined.
				reference = EnsureUnknownVersification(reference);

				// Try to update existing verse
				DerivedTranslationVerse storedVerse = data.Find(reference);
				if (storedVerse != null)
				{
					storedVerse.BaseText = baseText;
					storedVerse.DerivedHash = hashCode;
				}
				else
				{
					// Otherwise, add a new stored verse
					VerseRef savedReference = reference.Clone();
					data.VerseList.Add(savedReference,
						new DerivedTranslationVerse(savedReference, hashCode, baseText));
				}
			}
		}

		public IEnumerable<VerseUsfm> GetStoredBaseUsfm(VerseRef reference, bool singleChapter,
			ScrVers targetVersification)
		{
			bool found = false;
			foreach (DerivedTranslationVerse storedVerse in data.VerseList.Values)
			{
				// This assumes VerseList is sorted with a book's (or chapter's) entries next to
				// each other, so the loop stops at the first entry after the matching run.
				if (storedVerse.Reference.Book == reference.Book &&
					(!singleChapter || storedVerse.Reference.Chapter == reference.Chapter))
				{
					// Local reference list doesn't consider versification because it is used to store
					// user assigned status; but here we have a versification and need it to be
					// consistent with the base text.
					VerseRef localRef = storedVerse.Reference.Clone();
					// Stored references have no versification, so the caller's versification is
					// attached to a copy and the stored key is left unchanged.
					localRef.Versification = targetVersification;
					yield return new VerseUsfm(localRef, storedVerse.BaseText);
					found = true;
					continue;
				}

				if (found)
					yield break;
			}
		}

		public IEnumerable<KeyValuePair<VerseRef, string>> GetStoredBaseUsfmByVerse()
		{
			return data.VerseList.Select(pair => new KeyValuePair<VerseRef, string>(pair.Key, pair.Value.BaseText));
		}

		/// <summary>
		/// Verify that the passed in VerseRef has no specified versification. This is necessary because
		/// hashing calculations may turn up different base text verse(refs) from the last time they were
		/// stored if the verses of different versifications do not line up particularly well.
		/// </summary>
		private static VerseRef EnsureUnknownVersification(VerseRef reference)
		{
			if (reference.Versification != null)
			{
				reference = reference.Clone();   // Don't change outside callers' references
				reference.Versification = null;
			}
			return reference;
		}

		#region Nested Types

		[XmlRoot("DerivedTranslationVerseList")]
		public sealed class DerivedTranslationVerseList
		{
			[UsedImplicitly, XmlElement("Verse")]
			public DerivedTranslationVerse[] Verses
			{
				get => VerseList.Values.ToArray();
				set
				{
					VerseList.Clear();
					if (value is not null)
					{
						foreach (DerivedTranslationVerse verse in value)
							VerseList[verse.Reference] = verse;
					}
				}
			}

			[CanBeNull]
			public DerivedTranslationVerse Find(VerseRef reference)
			{
				VerseList.TryGetValue(reference, out var verse);
				return verse;
			}

			/// <summary>
			/// Maps from book, chapter, and verse to the stored data on the derived verse. Normally
			/// this map to one versification of Scripture, but more than one could could be in the
			/// same table if there were may be ambiguity when converting between versifications.
			/// 
			/// The versification of a given entry is not stored in the mapping, but rather in the Reference
			/// field of each derived verse. This is because the versification may be unknown when we need
			/// to look up the key and for consistency we will want to search for table entries using the
			/// exact same versification for each section of scripture we index from the derived text.
			/// </summary>
			[XmlIgnore]
			internal readonly SortedList<VerseRef, DerivedTranslationVerse> VerseList =
				new SortedList<VerseRef, DerivedTranslationVerse>();
		}

		#endregion
	}

	public static class TranslationStatusExtensions
	{
		/// <summary>
		/// Every status except Finished and NotPresent counts as unfinished, including Outdated and
		/// the Missing and Mismatched cases.
		/// </summary>
		public static bool IsUnfinished(this TranslationStatus status) => status is not (TranslationStatus.Finished or TranslationStatus.NotPresent);
	}
}
