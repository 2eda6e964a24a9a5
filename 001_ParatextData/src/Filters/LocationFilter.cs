/*
 * Decides whether items of type T fall inside a scripture location, with references compared as
 * BBBCCCVVV integers (book * 1000000 + chapter * 1000 + verse). Each filter gets an item's
 * references through a GetReferencesHandler delegate. Most filters accept an item when any of
 * those references passes AcceptReference; the section and assigned-to-me filters instead look up
 * state for the item's own project. The verse, section, chapter and book filters track a current
 * position through Update, and RefChangesFilteredItems tells a caller whether moving to a new
 * reference would change the accepted items. The assigned-to-me filter builds edit maps from
 * project permissions, and the book-set and verse-range filters hold fixed values; FilterState
 * turns any of them into a CustomLocationFilterBase description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data.Users;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Filters
{
	/// <summary>
	/// This will hold the settings for a filter.
	/// This allows for the possibility of other controls (tabs) that aren't using the FilterManager.
	/// </summary>
	public sealed class FilterSettings<T>
	{
		/// <summary>
		/// Contains compund filter settings.
		/// </summary>
		public readonly CompoundFilter<T> CompoundFilter;

		/// <summary>
		/// Contains location filter settings.
		/// </summary>
		public readonly LocationFilter<T> LocationFilter;

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterSettings&lt;T&gt;"/> class.
		/// </summary>
		public FilterSettings(CompoundFilter<T> compoundFilter, LocationFilter<T> locationFilter)
		{
			// Both arguments are cloned, so later Update calls on the caller's filters do not
			// reach these settings; the current-position filters clone with empty state.
			CompoundFilter = compoundFilter.Clone();
			LocationFilter = locationFilter.Clone();
		}

		/// <summary>
		/// Equalses the specified object.
		/// </summary>
		public override bool Equals(object obj)
		{
			FilterSettings<T> otherSettings = obj as FilterSettings<T>;
			// Equality defers to each filter's Equals; for the current-position filters that
			// compares only the filter type, not the tracked position.
			return otherSettings != null &&
				Equals(CompoundFilter, otherSettings.CompoundFilter) &&
				Equals(LocationFilter, otherSettings.LocationFilter);
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		public override int GetHashCode()
		{
			// Always throws, so FilterSettings cannot serve as a dictionary or hash-set key even
			// though Equals is overridden.
			throw new NotImplementedException("GetHashCode is not implemented for FilterManager");
		}
	}

	/// <summary>contains strings describing what makes a customizable filter </summary>
	public class LocationFilterHelpText
	{
		/// <summary>Initializes a new instance of the <see cref="LocationFilterHelpText"/> class.</summary>
		public LocationFilterHelpText(string bookHelpText, string priorityHelpText, string rangeHelpText)
		{
			BookHelpText = bookHelpText;
			PriorityHelpText = priorityHelpText;
			RangeHelpText = rangeHelpText;
		}

		/// <summary>Initializes a new instance of the <see cref="LocationFilterHelpText"/> class.</summary>
		public LocationFilterHelpText()
		{
			// Empty strings stand in for missing help text, so readers never see null.
			BookHelpText = "";
			PriorityHelpText = "";
			RangeHelpText = "";
		}

		/// <summary>Gets the book help text.</summary>
		public string BookHelpText
		{ get; }

		/// <summary>Gets the priority help text.</summary>
		public string PriorityHelpText
		{ get; }

		/// <summary>Gets the range help text.</summary>
		public string RangeHelpText
		{ get; }
	}

	/// <summary>
	/// Base for every location filter: it holds the reference delegate, and subclasses supply the
	/// acceptance test, position tracking, cloning and equality.
	/// </summary>
	public abstract class LocationFilter<T> : IFilter<T>
	{
		/// <summary>
		/// One item can yield several references, including ranged ones, and most Accept overrides
		/// pass when any one of them is accepted.
		/// </summary>
		public delegate IEnumerable<VerseRef> GetReferencesHandler(T item);

		protected readonly GetReferencesHandler refForItem;

		public LocationFilter(GetReferencesHandler refForItem)
		{
			this.refForItem = refForItem;
		}

		public abstract string Tooltip { get; }
		public virtual FactoryLocationFilterType FactoryFilterType
		{
			get { return FactoryLocationFilterType.Unknown; }
		}
		public virtual bool IsFactoryFilter => true;

		public abstract CustomLocationFilterBase FilterState { get; }

		public abstract LocationFilter<T> Clone();
		/// <summary>
		/// Gives the filter the new current reference; filters with fixed contents ignore it, and
		/// projectTextChanged matters only to the section filter.
		/// </summary>
		public abstract void Update(VerseRef verseRef, bool projectTextChanged);
		/// <summary>
		/// Returns true when moving to verseRef could change which items pass, so a caller can skip
		/// refiltering when it returns false.
		/// </summary>
		public abstract bool RefChangesFilteredItems(VerseRef verseRef, bool projectTextChanged);
		public abstract bool AcceptReference(VerseRef reference);
		protected abstract bool Equals(LocationFilter<T> other);
		public override bool Equals(object obj)
		{
			// Only another LocationFilter<T> reaches the typed overload; any other object, or
			// null, compares unequal.
			return obj is LocationFilter<T> && this.Equals((LocationFilter<T>)obj);
		}

		/// <summary>
		/// Throws, so location filters cannot be hash keys.
		/// </summary>
		public override int GetHashCode()
		{
			throw new NotImplementedException("LocationFilter can not be used as a key in a hashtable");
		}

		/// <summary>
		/// No-op by default; nothing in these filters overrides it.
		/// </summary>
		public virtual void Initialize(IEnumerable<ScrText> scrTexts)
		{
		}

		public abstract bool Accept(T item);
		public abstract string Description { get; }
	}

	public abstract class RangeOfVersesLocationFilter<T> : LocationFilter<T>
	{
		protected RangeOfVersesLocationFilter(GetReferencesHandler refForItem)
			: base(refForItem)
		{
		}

		public abstract VerseRange VerseRange { get; }
	}

	public abstract class BookSetLocationFilter<T> : LocationFilter<T>
	{
		protected BookSetLocationFilter(GetReferencesHandler refForItem)
			: base(refForItem)
		{
		}

		public abstract BookSet Books { get; }
	}

	public sealed class CurrentVerseFilter<T> : RangeOfVersesLocationFilter<T>
	{
		/// <summary>
		/// Both are 0 until Update gets a non-default reference; while they are 0, only a reference
		/// whose BBBCCCVVV is 0 matches the first test in AcceptReference.
		/// </summary>
		int currentFirstVerseBBBCCCVVV;
		int currentLastVerseBBBCCCVVV;

		public CurrentVerseFilter(GetReferencesHandler refForItem)
			: base(refForItem)
		{
		}

		public override FactoryLocationFilterType FactoryFilterType => FactoryLocationFilterType.Verse;
		public override VerseRange VerseRange
		{
			get
			{
				// A zero start means there is no current verse, so no range is reported.
				if (currentFirstVerseBBBCCCVVV == 0)
					return null;
				VerseRef firstVerse = new VerseRef(currentFirstVerseBBBCCCVVV);
				// Verse 0 stands for text before verse 1; it is raised to 1 so the range starts at
				// a real verse, e.g. 40005000 becomes 5:1.
				if (firstVerse.VerseNum == 0)
					firstVerse.VerseNum = 1;
				VerseRef lastVerse = new VerseRef(currentLastVerseBBBCCCVVV);
				if (lastVerse.VerseNum == 0)
					lastVerse.VerseNum = 1;
				return new VerseRange(firstVerse, lastVerse);
			}
		}
		public override string Description
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return NetLoc.Localizer.Str("LocationFilter_1", "Current verse"); }
		}

		public override string Tooltip
		{
			get { return this.Description; }
		}

		public override CustomLocationFilterBase FilterState
		{
			// The leading true marks a factory-style filter, matching IsFactoryFilter; the fixed
			// book-set and verse-range filters pass false.
			get { return new CustomVerseRangeFilter(true, currentFirstVerseBBBCCCVVV, currentLastVerseBBBCCCVVV, ""); }
		}

		public override bool Accept(T item)
		{
			return refForItem(item).Any(AcceptReference);
		}

		public override bool AcceptReference(VerseRef reference)
		{
			// A reference is first accepted when its start lies inside the current range, which
			// covers single verses.
			int refStart = reference.BBBCCCVVV;
			if (refStart >= currentFirstVerseBBBCCCVVV && refStart <= currentLastVerseBBBCCCVVV)
				return true;

			// For a ranged reference, the end comes from its last verse, and the reference passes
			// when that end is inside the current range or when the reference spans the whole
			// current range. Example: current range 40005004..40005004 and reference 5:3-7
			// (40005003..40005007): neither end is inside, but the start is at or before 40005004
			// and the end is not before it, so it is accepted.
			if (reference.HasMultiple)
			{
				var refEnd = reference.AllVerses(true).Last().BBBCCCVVV;

				// Range contains displayedRef or crosses displayedRef
				return (refEnd >= currentFirstVerseBBBCCCVVV && refEnd <= currentLastVerseBBBCCCVVV)
					|| (refStart <= currentFirstVerseBBBCCCVVV && !(refEnd < currentLastVerseBBBCCCVVV));
			}

			return false;
		}

		public override LocationFilter<T> Clone()
		{
			// The clone starts with no current verse and matches nothing useful until its own
			// Update.
			return new CurrentVerseFilter<T>(this.refForItem);
		}

		public override void Update(VerseRef verseRef, bool projectTextChanged)
		{
			// Taking the first and last of AllVerses lets a bridged verse such as 5:3-4 become the
			// range 40005003..40005004.
			this.currentFirstVerseBBBCCCVVV = verseRef.IsDefault ? 0 : verseRef.AllVerses(true).First().BBBCCCVVV;
			this.currentLastVerseBBBCCCVVV = verseRef.IsDefault ? 0 : verseRef.AllVerses(true).Last().BBBCCCVVV;
		}

		public override bool RefChangesFilteredItems(VerseRef verseRef, bool projectTextChanged)
		{
			int refStart = verseRef.BBBCCCVVV;
			// Only the start of the new reference is tested, so moving between verses inside the
			// current bridge reports no change.
			return (refStart < currentFirstVerseBBBCCCVVV || refStart > currentLastVerseBBBCCCVVV);
		}

		protected override bool Equals(LocationFilter<T> other)
		{
			return other is CurrentVerseFilter<T>;
		}
	}

	public sealed class CurrentSectionFilter<T> : RangeOfVersesLocationFilter<T>
	{
		/// <summary>
		/// Per-project start and end of the section holding the current reference, keyed by project
		/// id, because each project can place its section headings differently.
		/// </summary>
		readonly Dictionary<HexId, int> sectionStartRef = new Dictionary<HexId, int>();
		readonly Dictionary<HexId, int> sectionEndRef = new Dictionary<HexId, int>();
		readonly List<ScrText> scrTexts;
		readonly Func<T, HexId> scrTextIdForItem;
		readonly HexId firstScrTextId;

		public CurrentSectionFilter(List<ScrText> scrTexts, GetReferencesHandler refForItem,
			Func<T, HexId> scrTextIdForItem)
			: base(refForItem)
		{
			this.scrTexts = scrTexts;
			this.scrTextIdForItem = scrTextIdForItem;
			// scrTexts[0] is treated as the primary project; the list must not be empty or this
			// indexer throws.
			this.firstScrTextId = scrTexts[0].Guid;
			foreach (ScrText scrText in scrTexts)
			{
				// Zero entries let Accept find every project before the first Update;
				// RefChangesFilteredItems then sees a change for any real reference.
				sectionStartRef[scrText.Guid] = 0;
				sectionEndRef[scrText.Guid] = 0;
			}
		}

		public override FactoryLocationFilterType FactoryFilterType => FactoryLocationFilterType.Section;
		public override VerseRange VerseRange
		{
			get
			{
				// The primary project's values drive VerseRange and FilterState; a start of zero
				// or less means no section has been computed.
				if (sectionStartRef[scrTexts[0].Guid] <= 0)
					return null;

				return new VerseRange(
					new VerseRef(sectionStartRef[scrTexts[0].Guid]),
					new VerseRef(sectionEndRef[scrTexts[0].Guid]));
			}
		}
		public override string Description
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return NetLoc.Localizer.Str("LocationFilter_2", "Current section"); }
		}

		public override string Tooltip
		{
			get { return this.Description; }
		}

		public override CustomLocationFilterBase FilterState
		{
			get
			{
				return new CustomVerseRangeFilter(true,
					sectionStartRef[scrTexts[0].Guid], sectionEndRef[scrTexts[0].Guid], "");
			}
		}

		public override bool Accept(T item)
		{
			HexId projectGuid = scrTextIdForItem(item);
			// Each item is judged against the section computed for its own project; an id with no
			// entry is rejected instead of throwing.
			if (!sectionStartRef.TryGetValue(projectGuid, out var sectionStart) ||
				!sectionEndRef.TryGetValue(projectGuid, out var sectionEnd))
			{
				// particularly in unit tests, reference changes can be handled when TextCollections are disposed
				return false;
			}

			foreach (VerseRef details in refForItem(item))
			{
				int refStart = details.BBBCCCVVV;

				// Only the start of each reference is compared with the section bounds.
				if (refStart >= sectionStart && refStart <= sectionEnd)
					return true;
			}

			return false;
		}

		public override bool AcceptReference(VerseRef reference)
		{
			int refStart = reference.BBBCCCVVV;
			// Unlike Accept, this always uses the primary project's section.
			return refStart >= sectionStartRef[firstScrTextId] && refStart <= sectionEndRef[firstScrTextId];
		}

		public override LocationFilter<T> Clone()
		{
			return new CurrentSectionFilter<T>(this.scrTexts, this.refForItem, this.scrTextIdForItem);
		}

		public override void Update(VerseRef verseRef, bool projectTextChanged)
		{
			// The USFM is reparsed only when the text changed or the reference has left a
			// project's section.
			if (!RefChangesFilteredItems(verseRef, projectTextChanged))
				return;

			sectionStartRef.Clear();
			foreach (ScrText scrText in scrTexts)
			{
				// Starts at chapter 1 verse 0 of the book, e.g. 40001000 for book 40; a start
				// still equal to this after parsing means no section heading came before the
				// current reference.
				int curSectionStartRef = verseRef.BookNum * 1000000 + 1000;
				int curSectionEndRef = 0;
				var tokens = scrText.Parser.GetUsfmTokens(verseRef.BookNum);
				UsfmParser parser =
					new UsfmParser(scrText, scrText.ScrStylesheet(verseRef.BookNum), tokens, verseRef, null);
				while (parser.ProcessToken())
				{
					// Each section heading before the current reference moves the start to the
					// heading's verse; the first heading at or after the reference closes the
					// section at the last verse of the parser's reference there.
					if (parser.State.ParaTag != null && parser.State.ParaTag.TextType == ScrTextType.scSection)
					{
						if (parser.State.VerseRef >= verseRef)
						{
							curSectionEndRef = parser.State.VerseRef.AllVerses(true).Last().BBBCCCVVV;
							break;
						}

						curSectionStartRef = parser.State.VerseRef.BBBCCCVVV;
					}
				}

				// An end of zero means no later heading was found in the book.
				if (curSectionEndRef == 0)
				{
					// When an earlier heading exists, the section runs to the last verse the
					// parser reached, which is the end of the book's tokens.
					if (curSectionStartRef > (verseRef.BookNum * 1000000 + 1000))
						curSectionEndRef = parser.State.VerseRef.AllVerses(true).Last().BBBCCCVVV;
					else
					{
						// With no headings around the reference, the section falls back to the
						// whole current chapter.
						curSectionStartRef = verseRef.BBBCCC * 1000;
						// BBBCCC * 1000 is the chapter with verse 000, so adding 999 covers every
						// verse in the chapter; e.g. 40005000 to 40005999.
						curSectionEndRef = verseRef.BBBCCC * 1000 + 999;
					}
				}

				HexId projectId = scrText.Guid;
				sectionStartRef[projectId] = curSectionStartRef;
				sectionEndRef[projectId] = curSectionEndRef;
			}
		}

		protected override bool Equals(LocationFilter<T> other)
		{
			return other is CurrentSectionFilter<T>;
		}

		public override bool RefChangesFilteredItems(VerseRef verseRef, bool projectTextChanged)
		{
			// Changed text can move headings, so the stored sections can no longer be trusted.
			if (projectTextChanged)
				return true;

			int refStart = verseRef.BBBCCCVVV;
			foreach (ScrText scrText in scrTexts)
			{
				HexId projectId = scrText.Guid;
				sectionStartRef.TryGetValue(projectId, out var sectionStart);
				sectionEndRef.TryGetValue(projectId, out var sectionEnd);
				// Boundary references count as changes because of <= and >=, and the initial zero
				// bounds make any real reference report a change. Example: start 40005001 and end
				// 40005012 with refStart 40005012 returns true.
				if (refStart <= sectionStart || refStart >= sectionEnd)
					return true;
			}

			return false;
		}
	}

	public sealed class CurrentChapterFilter<T> : RangeOfVersesLocationFilter<T>
	{
		/// <summary>
		/// Zero book means Update has not received a non-default reference.
		/// </summary>
		int currentBookNum = 0;
		int currentChapterNum = 0;

		public CurrentChapterFilter(GetReferencesHandler refForItem)
			: base(refForItem)
		{
		}

		public override FactoryLocationFilterType FactoryFilterType => FactoryLocationFilterType.Chapter;
		public override VerseRange VerseRange
		{
			get
			{
				if (currentBookNum <= 0)
					return null;
				return new VerseRange(new VerseRef(currentBookNum, currentChapterNum, 0));
			}
		}

		public override string Description
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return NetLoc.Localizer.Str("LocationFilter_3", "Current chapter"); }
		}

		public override string Tooltip
		{
			get { return this.Description; }
		}

		public override CustomLocationFilterBase FilterState
		{
			get
			{
				// Encodes the whole chapter as a range, e.g. book 40 chapter 5 gives 40005000 to
				// 40005999.
				var refStart = currentBookNum * 1000000 + currentChapterNum * 1000;
				return new CustomVerseRangeFilter(true, refStart, refStart + 999, "");
			}
		}

		public override bool Accept(T item)
		{
			return refForItem(item).Any(AcceptReference);
		}

		public override bool AcceptReference(VerseRef reference)
		{
			// The verse number is ignored, so any verse of the current chapter passes.
			return reference.ChapterNum == currentChapterNum && reference.BookNum == currentBookNum;
		}

		public override LocationFilter<T> Clone()
		{
			// The clone starts with no current chapter until its own Update.
			return new CurrentChapterFilter<T>(this.refForItem);
		}

		public override void Update(VerseRef verseRef, bool projectTextChanged)
		{
			this.currentBookNum = verseRef.IsDefault ? 0 : verseRef.BookNum;
			this.currentChapterNum = verseRef.IsDefault ? 0 : verseRef.ChapterNum;
		}

		public override bool RefChangesFilteredItems(VerseRef verseRef, bool projectTextChanged)
		{
			// Any change of book or chapter counts; a move to another verse of the same chapter
			// does not.
			return verseRef.BookNum != currentBookNum || !(verseRef.ChapterNum == currentChapterNum);
		}

		protected override bool Equals(LocationFilter<T> other)
		{
			return other is CurrentChapterFilter<T>;
		}
	}

	public sealed class CurrentBookFilter<T> : RangeOfVersesLocationFilter<T>
	{
		int currentBookNum = 0;

		public CurrentBookFilter(GetReferencesHandler refForItem)
			: base(refForItem)
		{
		}
		public override FactoryLocationFilterType FactoryFilterType => FactoryLocationFilterType.Book;
		public override VerseRange VerseRange
		{
			get
			{
				if (currentBookNum <= 0)
					return null;
				return new VerseRange(new VerseRef(currentBookNum, 0, 0));
			}
		}

		public override string Description
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return NetLoc.Localizer.Str("LocationFilter_4", "Current book"); }
		}

		public override string Tooltip
		{
			get { return this.Description; }
		}

		public override CustomLocationFilterBase FilterState
		{
			// With no current book, the state holds an empty book set.
			get { return new CustomBookFilter(true, currentBookNum > 0 ? new BookSet(currentBookNum) : new BookSet(), ""); }
		}

		public override bool Accept(T item)
		{
			return refForItem(item).Any(AcceptReference);
		}

		public override bool AcceptReference(VerseRef reference)
		{
			// Before the first Update, currentBookNum is 0, so only references with book 0 pass.
			return reference.BookNum == currentBookNum;
		}

		public override LocationFilter<T> Clone()
		{
			return new CurrentBookFilter<T>(this.refForItem);
		}

		public override void Update(VerseRef verseRef, bool projectTextChanged)
		{
			this.currentBookNum = verseRef.IsDefault ? 0 : verseRef.BookNum;
		}

		public override bool RefChangesFilteredItems(VerseRef verseRef, bool projectTextChanged)
		{
			// Only a change of book affects the accepted items.
			return !(verseRef.BookNum == currentBookNum);
		}
		protected override bool Equals(LocationFilter<T> other)
		{
			return other is CurrentBookFilter<T>;
		}
	}

	/// <summary>
	/// Filter which only accepts things that this user can edit.
	/// We assume that scrTexts[0] is the main ScrText, and we use this one (and its permissions) for deciding the include set.
	/// </summary>
	public sealed class AssignedToMeFilter<T> : BookSetLocationFilter<T>
	{
		readonly List<ScrText> scrTexts;
		readonly Func<T, HexId> scrTextIdForItem;
		readonly HexId firstScrTextId;
		/// <summary>
		/// Update rebuilds all three collections together under this lock, and CanEdit reads under
		/// it, so a check never sees a half-rebuilt state.
		/// </summary>
		readonly object syncObject = new object(); // Lock updating the maps (book, book/chapter, always read only) because these should change atomically
		/// <summary>
		/// Per project, keys are BBB000000 for a whole editable book and BBBCCC000 for one editable
		/// chapter.
		/// </summary>
		readonly Dictionary<HexId, HashSet<int>> editableBBBCCCMap = new Dictionary<HexId, HashSet<int>>();
		/// <summary>
		/// Projects without permission definitions, or whose merged permissions pass the edit check
		/// for book 0 chapter 0, are editable everywhere.
		/// </summary>
		readonly HashSet<HexId> canEditAllBooks = new HashSet<HexId>();
		/// <summary>
		/// Projects where the user is an observer, consultant or has no role edit nothing.
		/// </summary>
		readonly HashSet<HexId> booksAlwaysReadonly = new HashSet<HexId>();

		public AssignedToMeFilter(List<ScrText> scrTexts, GetReferencesHandler refForItem,
			Func<T, HexId> scrTextIdForItem)
			: base(refForItem)
		{
			this.scrTexts = scrTexts;
			this.scrTextIdForItem = scrTextIdForItem;
			this.firstScrTextId = scrTexts[0].Guid;
			// The maps are filled at construction; the reference is not used by Update.
			Update(new VerseRef(), false);
		}

		public override FactoryLocationFilterType FactoryFilterType => FactoryLocationFilterType.AssignedToMe;
		public override BookSet Books
		{
			get
			{
				// Only 'Observer' or 'Consultant' or 'None' role with any permission => read only
				// following 'if' will probably never be true
				if (booksAlwaysReadonly.Contains(firstScrTextId))
					return new BookSet();

				if (canEditAllBooks.Contains(firstScrTextId))
					return new BookSet(true);

				// We have limited permissions, create a BookSet of books in which we can contribute something
				var bbbCCCmap = editableBBBCCCMap[firstScrTextId];
				var ret = new BookSet();
				foreach (var bbbCCCNum in bbbCCCmap)
				{
					// Integer division yields the book from either key form, e.g. 40005000 /
					// 1000000 = 40.
					var bookNum = bbbCCCNum / 1000000;
					ret.Add(bookNum);
				}
				return ret;
			}
		}

		public override string Description
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get { return NetLoc.Localizer.Str("LocationFilter_5", "Chapters I can edit"); }
		}

		public override string Tooltip
		{
			get { return this.Description; }
		}

		public override CustomLocationFilterBase FilterState
		{
			get
			{
				// When the primary project has an edit map, its books are used; otherwise, as when
				// it has no permission definitions, every book present in its settings is used.
				var booksSource = scrTexts == null || scrTexts.Count == 0 ? new List<int>() :
					editableBBBCCCMap.ContainsKey(scrTexts[0].Guid) ?
						editableBBBCCCMap[scrTexts[0].Guid].Select(n => n / 1000000).ToList() :
						new List<int>(scrTexts[0].Settings.BooksPresentSet.SelectedBookNumbers);
				var books = new BookSet();
				foreach (var bookNum in booksSource)
					books.Add(bookNum);
				
				return new CustomBookFilter(true, books, "");
			}
		}

		public override bool Accept(T item)
		{
			// Each item is checked against its own project's permissions.
			return this.refForItem(item).Any(v => CanEdit(scrTextIdForItem(item), v));
		}

		public override bool AcceptReference(VerseRef reference)
		{
			return CanEdit(firstScrTextId, reference);
		}

		public override LocationFilter<T> Clone()
		{
			// The clone rebuilds its maps from the projects' permissions as they are at cloning
			// time.
			return new AssignedToMeFilter<T>(this.scrTexts, this.refForItem, this.scrTextIdForItem);
		}

		public override void Update(VerseRef verseRef, bool projectTextChanged)
		{
			lock (syncObject)
			{
				canEditAllBooks.Clear();
				booksAlwaysReadonly.Clear();
				editableBBBCCCMap.Clear();

				// Enumerate through all ScrTexts to update canEditAllBooks, booksAlwaysReadonly, and editableBBBCCCMap
				foreach (var text in scrTexts)
				{
					var textId = text.Guid;
					// With no permissions defined, the project is editable everywhere and gets no
					// map entry.
					if (!text.Permissions.HasPermissionsDefined)
					{
						// Nothing in the permissions file, everything editable
						canEditAllBooks.Add(textId);
						continue;
					}

					var bbbccc = new HashSet<int>();
					editableBBBCCCMap[textId] = bbbccc;
					var user = text.Permissions.GetUser(null);
					if (user != null)
					{
						// Only 'Observer' or 'Consultant' or 'None' roles are basically read only
						if (user.Role == UserRoles.Observer || user.Role == UserRoles.Consultant || user.Role == UserRoles.None)
							booksAlwaysReadonly.Add(textId);
						else
						{
							// Add entries for books someone should contribute to.
							if (text.Permissions.CanEdit(0, 0, null, PermissionSet.Merged))
								canEditAllBooks.Add(textId);
							else
							{
								foreach (var bookNum in text.Permissions.GetEditableBooks(PermissionSet.Merged, null))
								{
									if (text.Permissions.GetEditableChapterCount(bookNum, PermissionSet.Merged, null) == -1) // indicates full access to entire book, don't do anything for specified chapters
										bbbccc.Add(bookNum * 1000000); // bookNum - ccc- vvv   (9 - 000 - 000 indicates full access to this book, we won't write any book/chapter that is already in this book)
									foreach (var chapterNum in text.Permissions.GetEditableChapters(bookNum, text.Settings.Versification, null, PermissionSet.Merged))
										bbbccc.Add((bookNum * 1000 + chapterNum) * 1000); // bookNum - ccc- vvv   (3 - 001 - 000 chapter one in book 3)
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Permissions do not depend on the current reference, so moving never requires a reload.
		/// </summary>
		public override bool RefChangesFilteredItems(VerseRef verseRef, bool projectTextChanged)
		{
			// We don't change anything when the reference changes so the we don't have to do a reload
			return false;
		}

		protected override bool Equals(LocationFilter<T> other)
		{
			return other is AssignedToMeFilter<T>;
		}

		bool CanEdit(HexId scrTextId, VerseRef verseRef)
		{
			lock (syncObject)
			{
				if (booksAlwaysReadonly.Contains(scrTextId))
					return false;

				if (canEditAllBooks.Contains(scrTextId))
					return true;

				// The id must belong to a project in scrTexts; one outside both sets and without a
				// map entry makes this indexer throw. A reference passes when its whole book is
				// editable, e.g. key 40000000, or its chapter is, e.g. 40005000 for 40005017.
				var bbbccc = editableBBBCCCMap[scrTextId];
				// The keys are BBB000000 for a whole book and BBBCCC000 for a chapter.
				return (bbbccc.Contains(verseRef.BookNum * 1000000) || bbbccc.Contains(verseRef.BBBCCC * 1000));
			}
		}
	}

	public sealed class BookFilter<T> : BookSetLocationFilter<T>
	{
		readonly BookSet includedBooks;
		readonly string description;
		public BookFilter(BookSet includedBooks, string description, GetReferencesHandler refForItem)
			: base(refForItem)
		{
			this.description = description;
			this.includedBooks = new BookSet(includedBooks);
		}

		public bool IsDescriptionSet
		{
			// True only when a non-empty description was given; otherwise Description is built
			// from the books.
			get { return !string.IsNullOrEmpty(description); }
		}

		public override BookSet Books
		{
			get { return this.includedBooks; }
		}

		public override CustomLocationFilterBase FilterState
		{

			get { return new CustomBookFilter(false, includedBooks, description); }
		}

		public override string Description
		{
			get
			{
				// Without a given description, the text is a range string of the selected book ids
				// built by ListUtils, with the truncate setting of 5.
				if (string.IsNullOrEmpty(description))
					return this.ReferenceRange(true);
				return description;
			}
		}

		public override string Tooltip
		{
			get { return Description; }
		}
		/// <summary>
		/// Marks a user-defined filter, which also passes false as the first argument of
		/// FilterState.
		/// </summary>
		public override bool IsFactoryFilter => false;

		public override bool Accept(T item)
		{
			return refForItem(item).Any(AcceptReference);
		}

		public override bool AcceptReference(VerseRef reference)
		{
			// Chapter and verse are ignored; only the book must be selected.
			return this.includedBooks.IsSelected(reference.BookNum);
		}

		public override LocationFilter<T> Clone()
		{
			return new BookFilter<T>(this.includedBooks, description, this.refForItem);
		}

		public override void Update(VerseRef verseRef, bool projectTextChanged)
		{
			//nothing to do for this filter.
		}

		public override bool RefChangesFilteredItems(VerseRef verseRef, bool projectTextChanged)
		{
			return false;
		}

		protected override bool Equals(LocationFilter<T> other)
		{
			BookFilter<T> bookFilter = other as BookFilter<T>;
			// Description is compared through the property, so two unnamed filters compare their
			// generated range strings as well as their book sets.
			return bookFilter != null && Description == bookFilter.Description && this.includedBooks.Equals(bookFilter.includedBooks);
		}

		string ReferenceRange(bool truncateList)
		{
			return ListUtils.CreateRangeString(this.includedBooks.SelectedBookNumbers, truncateList ? 5 : 0, Canon.BookNumberToId);
		}
	}

	/// <summary>Defines a range of verses. Note that KeyTerms and some notes use
	/// the same range internally to mark terms in all of KT.</summary>
	/// <remarks>Has no specialized clone since it is immutable.</remarks>
	public sealed class VerseRangeFilter<T> : RangeOfVersesLocationFilter<T>
	{
		/// <summary>
		/// Fixed bounds, so Update and RefChangesFilteredItems have nothing to track.
		/// </summary>
		readonly int firstReferenceBBBCCCVVV;
		readonly int lastReferenceBBBCCCVVV;
		readonly string description;

		public VerseRangeFilter(int firstReferenceBBBCCCVVV, int lastReferenceBBBCCCVVV, string description,
			GetReferencesHandler refForItem)
			: base(refForItem)
		{
			this.description = description;
			this.firstReferenceBBBCCCVVV = firstReferenceBBBCCCVVV;
			this.lastReferenceBBBCCCVVV = lastReferenceBBBCCCVVV;
		}

		public bool IsDescriptionSet
		{
			get { return !(string.IsNullOrEmpty(description)); }
		}

		public override VerseRange VerseRange
		{
			get
			{
				// A start of zero or less yields no range.
				if (firstReferenceBBBCCCVVV <= 0)
					return null;
				return new VerseRange(new VerseRef(firstReferenceBBBCCCVVV), new VerseRef(lastReferenceBBBCCCVVV));
			}
		}

		public override CustomLocationFilterBase FilterState
		{
			get
			{
				return new CustomVerseRangeFilter(false,
					firstReferenceBBBCCCVVV, lastReferenceBBBCCCVVV, description);
			}
		}

		public int FirstReferenceBBBCCCVVV => firstReferenceBBBCCCVVV;

		public int LastReferenceBBBCCCVVV => lastReferenceBBBCCCVVV;

		public override bool IsFactoryFilter => false;

		public override bool Accept(T item)
		{
			return this.refForItem(item).Any(AcceptReference);
		}

		public override bool AcceptReference(VerseRef reference)
		{
			int refStart = reference.BBBCCCVVV;
			// Only the start of the reference is tested, so a ranged reference that begins before
			// the first bound is rejected even if it overlaps. Example: bounds 40005001..40005010
			// and reference 40004030-40005002 fail because 40004030 < 40005001.
			return refStart >= firstReferenceBBBCCCVVV && refStart <= lastReferenceBBBCCCVVV;
		}

		public override LocationFilter<T> Clone()
		{
			return new VerseRangeFilter<T>(firstReferenceBBBCCCVVV, lastReferenceBBBCCCVVV, description,
				this.refForItem);
		}

		public override void Update(VerseRef verseRef, bool projectTextChanged)
		{
			//nothing to do for this filter.
		}

		public override bool RefChangesFilteredItems(VerseRef verseRef, bool projectTextChanged)
		{
			return false;
		}

		public override string Description
		{
			get
			{
				// A given description always wins over the generated reference text.
				if (!string.IsNullOrEmpty(description))
					return description;
				// Text is produced only when both bounds are non-zero; otherwise the description
				// is empty.
				if (firstReferenceBBBCCCVVV != 0 && lastReferenceBBBCCCVVV != 0)
				{
					VerseRef firstRef = new VerseRef(firstReferenceBBBCCCVVV);
					VerseRef lastRef = new VerseRef(lastReferenceBBBCCCVVV);
					// Verse 0 is shown as verse 1 for the start only, and when both ends print the
					// same the single reference is shown, e.g. 40005000 to 40005001 shows as 5:1
					// alone.
					if (firstRef.VerseNum == 0)
						firstRef.VerseNum = 1;
					if (firstRef.ToString() == lastRef.ToString())
						return firstRef.ToLocalizedString();
					return firstRef.ToLocalizedString() + " - " + lastRef.ToLocalizedString();
				}
				return "";
			}
		}

		public override string Tooltip
		{
			get { return this.Description; }
		}

		protected override bool Equals(LocationFilter<T> other)
		{
			VerseRangeFilter<T> filter = other as VerseRangeFilter<T>;
			// Both bounds and the effective description must match for two range filters to be
			// equal.
			return filter != null && Description == filter.Description && firstReferenceBBBCCCVVV == filter.firstReferenceBBBCCCVVV &&
				lastReferenceBBBCCCVVV == filter.lastReferenceBBBCCCVVV;
		}
	}
}
