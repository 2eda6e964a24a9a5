using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PtxUtils;
using SIL.Scripture;
using Paratext.PluginInterfaces;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// An implementation of the <see cref="IVersification"/> interface that wraps a Paratext
	/// <see cref="ScrVers"/>.
	/// </summary>
	/// <remarks>
	/// We want to force users of the plugin interface to use only the plugin object model, so though
	/// it would be convenient for this class to expose the wrapped reference as a public property,
	/// we want to keep it internal so that only other classes in the plugin namespace will be able
	/// to access it.
	/// </remarks>
	internal sealed class VersificationWrapper : IVersification, IEquatable<IVersification>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="VersificationWrapper" /> class.
		/// </summary>
		public VersificationWrapper(ScrVers versification)
		{
			// Versification may be null; Type and IsCustomized guard for that, the other members
			// do not.
			Versification = versification;
		}

		/// <summary>Gets the standard versification object being wrapped.</summary>
		public ScrVers Versification { get; }

		/// <summary>
		/// Gets the type of this versification.
		/// </summary>
		public StandardScrVersType Type
		{
			get
			{
				// Without a versification the enum's default value is returned.
				if (Versification == null)
					return default(StandardScrVersType);

				// A customized versification reports the type of the standard one it is based on.
				ScrVersType vrsType = (Versification.IsCustomized)
					? Versification.BaseVersification.Type
					: Versification.Type;
				try
				{
					return vrsType.Convert();
				}
				catch
				{
					// A type that has no StandardScrVersType counterpart falls back to the default
					// value instead of throwing.
					return default(StandardScrVersType);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this versification is a customized version of a
		/// standard versification.
		/// </summary>
		public bool IsCustomized => Versification?.IsCustomized == true;

		/// <summary>
		/// Gets the last chapter in a single book as an integer.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public int GetLastChapter(int bookNum)
		{
			return Versification.GetLastChapter(bookNum);
		}

		/// <summary>
		/// Gets the last verse in a single chapter as an integer.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public int GetLastVerse(int book, int chapter)
		{
			return Versification.GetLastVerse(book, chapter);
		}

		/// <summary>
		/// Creates a new <see cref="IVerseRef" /> from the specified book, chapter, and verse
		/// numbers.
		/// </summary>
		/// <returns>A new <see cref="IVerseRef" />; <see langword="null" /> if the reference is
		/// not valid in this versification.</returns>
		public IVerseRef CreateReference(int bookNum, int chapterNum, int verseNum)
		{
			try
			{
				// An out-of-range number throws VerseRefException and a reference that is built
				// but not valid gives Valid false; both end as null.
				VerseRef vref = new VerseRef(bookNum, chapterNum, verseNum, Versification);
				return vref.Valid ? vref.Convert() : null;
			}
			catch (VerseRefException)
			{
				return null;
			}
		}

		/// <summary>
		/// Creates a new <see cref="IVerseRef" /> from a string, parsing the book ID and chapter
		/// and verse numbers.
		/// </summary>
		/// <returns>A new <see cref="IVerseRef" />; <see langword="null" /> if the reference is
		/// not valid in this versification.</returns>
		public IVerseRef CreateReference(string refStr)
		{
			// A null string is a caller error and throws, unlike an unparsable one, which returns
			// null.
			if (refStr == null)
				throw new ParatextPluginException(new ArgumentNullException(nameof(refStr)));

			try
			{
				VerseRef vref = new VerseRef(refStr, Versification);
				return vref.Valid ? vref.Convert() : null;
			}
			catch (VerseRefException)
			{
				return null;
			}
		}

		/// <summary>
		/// Changes the versification of the given reference to this versification.
		/// </summary>
		/// <returns>The updated reference.</returns>
		/// <exception cref="ParatextPluginException">Thrown when the reference is null or when
		/// a new reference could not be created in this versification.</exception>
		public IVerseRef ChangeVersification(IVerseRef verseRef)
		{
			if (verseRef == null)
				throw new ParatextPluginException(new ArgumentNullException(nameof(verseRef)));

			// If reference type is one of our reference wrappers, we'll have direct access to
			// that underlying Paratext reference and can just use this versification wrapper's
			// API to convert the reference.
			if (verseRef is VerseRefWrapper convertible)
			{
				VerseRef vref = convertible.Reference;
				// ChangeVersificationWithRanges keeps bridges and segments from the wrapped
				// reference, which the BBBCCCVVV paths below lose.
				Versification.ChangeVersificationWithRanges(vref, out vref);
				return vref.Convert();
			}

			// With other reference implementations, we need to jump through some hoops to get
			// the underlying versification, the book code, the chapter, and the list of verses.
			if (verseRef.Versification == null)
			{
				// With no versification to convert from, the numbers are taken as they stand in
				// this versification.
				return new VerseRef(verseRef.BBBCCCVVV, Versification).Convert();
			}

			if (verseRef.Versification.IsCustomized)
			{
				throw new ParatextPluginException(
					new ArgumentException("Cannot change the versification from a customized type."));
			}

			ScrVersType versificationType = verseRef.Versification.Type.Convert();
			// An unknown type converts from a null versification.
			ScrVers oldVersification = versificationType == ScrVersType.Unknown
				? null : new ScrVers(versificationType);
			if (verseRef.RepresentsMultipleVerses)
			{
				// Each verse of a bridge is mapped on its own, since the ends can map to different
				// numbers.
				var verseNumbers = verseRef.AllVerses.Select(v =>
				{
					VerseRef vr = new VerseRef(v.BBBCCCVVV, oldVersification);
					vr.ChangeVersification(Versification);
					return vr;
				}).ToList();
				// The mapped verse numbers are joined into a range string and spaces are removed
				// so it parses as one reference, for example verses 1, 2 and 3 become "1-3".
				string newVerses = verseNumbers.Select(v => v.VerseNum).CreateRangeString(
					n => n.ToString()).Replace(" ", "");
				// The chapter of the first mapped verse is used for all of them, so a range whose
				// verses map across a chapter boundary keeps only that first chapter.
				return new VerseRef(verseRef.BookCode + " " + verseNumbers[0].Chapter + ":" +
					newVerses, Versification).Convert();
			}

			return new VerseRef(Versification.ChangeVersification(verseRef.BBBCCCVVV,
				oldVersification), Versification).Convert();
		}

		/// <summary>
		/// Gets a value indicating whether any verses in a verse reference are excluded. Note that
		/// no versifications exist in which chapters are excluded.
		/// </summary>
		/// <exception cref="ParatextPluginException">
		/// Thrown if the bbbcccvvv value passed in is not a valid verse reference.
		/// </exception>
		/// <returns><see langword="true" /> if any verses are excluded.</returns>
		/// <remarks>
		/// Note that this method is checking a verse range and returns true if any verse in the
		/// range is excluded. You can use this method even for specific verses.
		/// </remarks>
		public bool IsExcluded(int bbbcccvvv)
		{
			// The lower bound 1001000 is book 1, chapter 1, verse 0; the upper bound is chapter
			// 999, verse 999 of the last canon book.
			if (bbbcccvvv < 1001000 || bbbcccvvv > new VerseRef(Canon.LastBook, 999, 999).BBBCCCVVV)
			{
				throw new ParatextPluginException(
					new ArgumentOutOfRangeException(nameof(bbbcccvvv), bbbcccvvv,
						"Must be a valid BBBCCCVVV reference."));
			}
			// Only the single value is passed on, even though the summary speaks of a range.
			return Versification.IsExcluded(bbbcccvvv);
		}

		/// <summary>
		/// Determines whether the specified <see cref="IVersification" />, is equal to this
		/// instance.
		/// </summary>
		public bool Equals(IVersification other) => other != null && Equals(Versification, other.Convert());

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		public override int GetHashCode() => Versification.GetHashCode();

		/// <summary>
		/// Determines whether the specified <see cref="System.Object" />, is equal to this
		/// instance.
		/// </summary>
		public override bool Equals(object obj) =>
			obj is VersificationWrapper other ? other.Versification == Versification :
			obj is ScrVers wrapped ? wrapped == Versification :
			false;

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public override string ToString() => Versification.ToString();
	}
}
