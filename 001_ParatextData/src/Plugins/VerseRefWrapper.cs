using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PtxUtils;
using SIL.Scripture;
using Paratext.PluginInterfaces;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// An implementation of the <see cref="IVerseRef"/> interface that wraps a Paratext
	/// <see cref="VerseRef"/>.
	/// </summary>
	/// <remarks>
	/// We want to force users of the plugin interface to use only the plugin object model, so though
	/// it would be convenient for this class to expose the wrapped reference as a public property,
	/// we want to keep it internal so that only other classes in the plugin namespace will be able
	/// to access it.
	/// </remarks>
	internal sealed class VerseRefWrapper : IVerseRef
	{
		/// <summary>
		/// Creates a reference wrapper around the given Paratext Scripture reference.
		/// </summary>
		public VerseRefWrapper(VerseRef vref)
		{
			// VerseRef is a struct, so the wrapper keeps its own copy and the caller's later
			// changes do not reach it.
			Reference = vref;
		}

		/// <summary>Gets a <see cref="VerseRef"/> wrapped by this instance.</summary>
		public VerseRef Reference { get; }

		/// <summary>
		/// Gets the book as a 3-letter code.
		/// </summary>
		public string BookCode => Reference.Book;

		/// <summary>
		/// Gets this verse reference's book number.
		/// </summary>
		/// <value>The book number.</value>
		public int BookNum => Reference.BookNum;

		/// <summary>
		/// Gets the chapter number.
		/// </summary>
		public int ChapterNum => Reference.ChapterNum;

		/// <summary>
		/// Gets this verse reference's verse number.
		/// </summary>
		public int VerseNum => Reference.VerseNum;

		/// <summary>
		/// Gets the unique int value associated with this verse reference.
		/// </summary>
		public int BBBCCCVVV => Reference.BBBCCCVVV;

		/// <summary>
		/// Gets the versification.
		/// </summary>
		public IVersification Versification => new VersificationWrapper(Reference.Versification);

		/// <summary>
		/// Gets a value indicating whether this verse reference represents multiple verses.
		/// </summary>
		public bool RepresentsMultipleVerses => Reference.HasMultiple;

		/// <summary>
		/// Returns a list of all verses represented by this reference. This may include
		/// verse-bridges (e.g., the reference Mat 1:1-2 would include references to verses
		/// 1 and 2) and verse segments (references to verses 1a, 1b, 1c, etc.) depending
		/// upon the versification.
		/// </summary>
		public IReadOnlyList<IVerseRef> AllVerses => Reference.AllVerses(false).
			Select(v => v.Convert()).ToList();

		/// <summary>
		/// Changes the versification of this reference to the specified versification.
		/// </summary>
		/// <returns>The updated reference.</returns>
		/// <exception cref="ParatextPluginException">Thrown when versification can't be changed (e.g.,
		/// when attempting to change a standard versification to a custom versification).</exception>
		public IVerseRef ChangeVersification(IVersification newVersification)
		{
			if (newVersification == null)
				throw new ParatextPluginException(new ArgumentNullException(nameof(newVersification)));

			// Working on a local copy of the struct leaves this wrapper's Reference unchanged; the
			// result is a new wrapper.
			VerseRef vref = Reference;
			// Convert yields null for a customized versification, which cannot be the target, so
			// that case is reported as an argument error.
			ScrVers newVers = newVersification.Convert() ?? throw new ParatextPluginException(
				new ArgumentException("Cannot change the versification from a customized type.", nameof(newVersification)));
			vref.ChangeVersification(newVers);
			return vref.Convert();
		}

		/// <summary>
		/// Gets the verse immediately before this one that has text (i.e., not excluded) in the
		/// specified project. <see langword="null" /> if there is no such verse in the project.
		/// </summary>
		public IVerseRef GetPreviousVerse(IProject project)
		{
			// The navigation call moves the local copy in place and returns false when no such
			// verse exists in the project's books, giving null; Reference itself never moves. The
			// five methods below follow the same pattern.
			VerseRef vref = Reference;
			return vref.PreviousVerse(GetBooksFromProject(project)) ? vref.Convert() : null;
		}

		/// <summary>
		/// Gets the verse immediately following this one that has text (i.e., not excluded) in the
		/// specified project. <see langword="null" /> if there is no such verse in the project.
		/// </summary>
		public IVerseRef GetNextVerse(IProject project)
		{
			VerseRef vref = Reference;
			return vref.NextVerse(GetBooksFromProject(project)) ? vref.Convert() : null;
		}

		/// <summary>
		/// Gets the last verse in the previous chapter (excluding empty chapters) in the specified
		/// project. <see langword="null" /> if there is no such chapter in the project.
		/// </summary>
		public IVerseRef GetPreviousChapter(IProject project)
		{
			VerseRef vref = Reference;
			return vref.PreviousChapter(GetBooksFromProject(project)) ? vref.Convert() : null;
		}

		/// <summary>
		/// Gets the first verse in the next chapter (excluding empty chapters) in the specified
		/// project. <see langword="null" /> if there is no such chapter in the project.
		/// </summary>
		public IVerseRef GetNextChapter(IProject project)
		{
			VerseRef vref = Reference;
			return vref.NextChapter(GetBooksFromProject(project)) ? vref.Convert() : null;
		}

		/// <summary>
		/// Gets the last verse in the previous book in the specified project.
		/// <see langword="null" /> if there is no such book in the project.
		/// </summary>
		public IVerseRef GetPreviousBook(IProject project)
		{
			VerseRef vref = Reference;
			return vref.PreviousBook(GetBooksFromProject(project)) ? vref.Convert() : null;
		}

		/// <summary>
		/// Gets the first verse in the next book in the specified project.
		/// <see langword="null" /> if there is no such book in the project.
		/// </summary>
		public IVerseRef GetNextBook(IProject project)
		{
			VerseRef vref = Reference;
			return vref.NextBook(GetBooksFromProject(project)) ? vref.Convert() : null;
		}

		/// <summary>
		/// Determines whether the specified <see cref="IVerseRef"/> is equal to this instance.
		/// </summary>
		public bool Equals(IVerseRef other)
		{
			// Other is converted to a VerseRef and compared with the full equality of VerseRef,
			// unlike CompareTo, which the summary says ignores versification.
			return other != null && Reference.Equals(other.Convert());
		}

		/// <summary>
		/// Compares this VerseRef with another VerseRef by BBBCCCVVV ignoring versification and
		/// segments, bridges, etc.</summary>
		public int CompareTo(IVerseRef other)
		{
			// No null check here, unlike Equals.
			return Reference.CompareTo(other.Convert());
		}

		/// <summary>
		/// Serves as a hash function for a particular type. is suitable for use in hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="VerseRef" />.
		/// </returns>
		[SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode", Justification = "Hash code is not archived.")]
		public override int GetHashCode()
		{
			return Reference.GetHashCode();
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Equality also holds against a bare VerseRef, so comparing a wrapper with the
			// reference it wraps gives true.
			return obj is VerseRefWrapper other
				? other.Reference.Equals(Reference)
				: obj is VerseRef reference && reference.Equals(Reference);
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public override string ToString() => Reference.ToString();

		/// <summary>
		/// Navigation is limited to the books present in the given project.
		/// </summary>
		private static BookSet GetBooksFromProject(IProject project)
		{
			return project.Convert().BooksPresentSet;
		}
	}
}
