/*
 * Exercises location and compound filtering in FilterSelectionAdapter through a small Item type
 * that holds one verse reference and a word. The components ChapterIs and WordIs test an item's
 * chapter and word. Adapter maps saved CustomCompoundFilter settings to these components and back:
 * a setting named "chapter" becomes ChapterIs and any other becomes WordIs. Each test writes a
 * Genesis book into a fresh test project, builds an adapter on it, and reads the outcome through
 * Accepted, which lists, in array order, the fixed items that the adapter accepts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Users;
using Paratext.Data.Filters;
using Paratext.Data.ProjectProgress;
using SIL.Scripture;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Filters
{
	/// <summary>
	/// Location filters, compound filters and saved custom filters, through an adapter of the
	/// test's own on items that each sit at one reference.
	/// </summary>
	[Collection("ProjectModel")]
	public class FilterTests
	{
		/// <summary>
		/// Only two chapters are present. The single \s heading sits before verse 3 of chapter 1,
		/// so the Section filter treats the text from there on as the section of GEN 1:3.
		/// </summary>
		const string Genesis = "\\id GEN\r\n\\c 1\r\n\\p\r\n\\v 1 One.\r\n\\v 2 Two.\r\n\\s Heading\r\n\\p\r\n\\v 3 Three.\r\n" +
			"\\v 4 Four.\r\n\\c 2\r\n\\p\r\n\\v 1 Five.\r\n";

		/// <summary>An item at a reference, with a word.</summary>
		public sealed class Item
		{
			public Item(string reference, string word = "")
			{
				// References are always parsed in English versification, the same one the tests
				// use for Update and the range filter.
				Ref = new VerseRef(reference, ScrVers.English);
				Word = word;
			}

			public readonly VerseRef Ref;
			public readonly string Word;
			public override string ToString() => Ref.ToString();
		}

		/// <summary>Accepts items in a chapter.</summary>
		sealed class ChapterIs : FilterComponent<Item>
		{
			public readonly int Chapter;
			public ChapterIs(int chapter) { Chapter = chapter; }
			public override FilterComponent<Item> Clone() => new ChapterIs(Chapter);
			public override int Priority => 1;
			public override bool Accept(Item item) => item.Ref.ChapterNum == Chapter;
			public override string Description => "Chapter " + Chapter;
			/// <summary>
			/// Two ChapterIs components are equal when their chapter numbers match, even when they
			/// are different instances.
			/// </summary>
			protected override bool Equals(FilterComponent<Item> other) => other is ChapterIs c && c.Chapter == Chapter;
		}

		/// <summary>Accepts items with a word.</summary>
		sealed class WordIs : FilterComponent<Item>
		{
			public readonly string Word;
			public WordIs(string word) { Word = word; }
			public override FilterComponent<Item> Clone() => new WordIs(Word);
			public override int Priority => 2;
			public override bool Accept(Item item) => item.Word == Word;
			public override string Description => "Word " + Word;
			/// <summary>
			/// Equality is by word value, in the same way that ChapterIs compares chapter numbers.
			/// </summary>
			protected override bool Equals(FilterComponent<Item> other) => other is WordIs w && w.Word == Word;
		}

		sealed class Adapter : FilterSelectionAdapter<Item>
		{
			public Adapter(ScrText scrText) : base(scrText) { }

			/// <summary>
			/// The saving test passes this same key to CustomFilterManager.Get. The file it
			/// asserts, "TestItems Mine.fil", carries the key together with the filter's
			/// description.
			/// </summary>
			protected override string CompoundFilterAdapterKey => "TestItems";
			public override string CompoundFiltersTooltip => "";
			public override IDefineFilterForm GetDefineFilterForm(IEnumerable<CustomFilterManager<CustomCompoundFilter>> filterList,
				CustomCompoundFilter filterState) => null;
			public override string AllItemsDescription => "All items";
			protected override IEnumerable<CompoundFilter<Item>> GetFactoryFilters()
			{
				yield return new CompoundFilter<Item>(true, null, "");
			}

			public override CompoundFilter<Item> ConvertToFilter(CustomCompoundFilter filter)
			{
				// Any setting that is not named "chapter" becomes a WordIs holding the setting's
				// value. A chapter value that is not an integer makes int.Parse throw.
				var components = filter.Settings.Select(s => s.Name == "chapter" ?
					(FilterComponent<Item>)new ChapterIs(int.Parse(s.Value)) : new WordIs(s.Value));
				// The rebuilt filter keeps the saved description, which is how a loaded filter
				// ends up described as "Mine" rather than by its components.
				return new CompoundFilter<Item>(false, null, filter.Description, components);
			}

			public override CustomCompoundFilter ConvertFromFilter(CompoundFilter<Item> filter)
			{
				var state = new CustomCompoundFilter { Description = filter.CustomDescription };
				foreach (var component in filter.ActiveFilters)
				{
					// Each active component is written as one setting. Anything that is not a
					// ChapterIs is cast to WordIs, so this adapter handles only these two
					// component types.
					state.Settings.Add(component is ChapterIs c ? new FilterSetting("chapter", c.Chapter.ToString()) :
						new FilterSetting("word", ((WordIs)component).Word));
				}
				return state;
			}

			/// <summary>
			/// Every item is attributed to the first project in scrTexts, whatever its reference.
			/// </summary>
			protected override HexId GetScrTextIdForItem(Item item) => scrTexts[0].Guid;
			public override LocationFilterHelpText HelpText => new LocationFilterHelpText();
			/// <summary>
			/// Each item yields exactly one reference, its own, and the location filters test that
			/// reference.
			/// </summary>
			protected override IEnumerable<VerseRef> GetRefForItem(Item item) => new[] { item.Ref };
			protected override FactoryLocationFilterType DefaultLocationFilter => FactoryLocationFilterType.AllItems;

			/// <summary>Initializes the current location filter on the project.</summary>
			public void Initialize() => InitializeFilters();

			/// <summary>Sets the compound filter.</summary>
			public void Set(CompoundFilter<Item> filter) => CompoundFilter = filter;
		}

		/// <summary>
		/// Five items spread over GEN 1, 2 and 3 and EXO 1, with words a and b. Their order here is
		/// the order Accepted reports.
		/// </summary>
		static readonly Item[] items =
		{
			new Item("GEN 1:1", "a"), new Item("GEN 1:3", "b"), new Item("GEN 2:1", "a"), new Item("GEN 3:1", "b"), new Item("EXO 1:1", "a")
		};

		/// <summary>
		/// Joins the accepted items' references with ", ", so an empty result is an empty string.
		/// </summary>
		static string Accepted(Adapter adapter) => string.Join(", ", items.Where(adapter.Accept));

		static ScrText Open(TestProject project)
		{
			// Genesis is written before the project is opened so the opened project contains the
			// book, including its heading.
			File.WriteAllText(Path.Combine(project.Dir, "01GENTPJ.SFM"), Genesis);
			return project.Open();
		}

		[Fact]
		public void LocationFiltersAcceptExactlyTheItemsInside()
		{
			using (var project = new TestProject())
			using (var adapter = new Adapter(Open(project)))
			{
				ScrText scrText = adapter.scrTexts[0];
				// The adapter's default location filter is AllItems, so before any update all five
				// items pass.
				Assert.Equal("GEN 1:1, GEN 1:3, GEN 2:1, GEN 3:1, EXO 1:1", Accepted(adapter));

				// Update sets GEN 1:3 as the current reference, and the Verse, Chapter, Book and
				// Section filters below are all measured from it.
				adapter.Update(new VerseRef("GEN 1:3", ScrVers.English), false);
				adapter.FactoryLocationFilter = FactoryLocationFilterType.Verse;
				Assert.Equal("GEN 1:3", Accepted(adapter));
				adapter.FactoryLocationFilter = FactoryLocationFilterType.Chapter;
				Assert.Equal("GEN 1:1, GEN 1:3", Accepted(adapter));
				adapter.FactoryLocationFilter = FactoryLocationFilterType.Book;
				// GEN 3:1 passes the Book filter even though the book text has no chapter 3,
				// because only the book of the item's reference is compared.
				Assert.Equal("GEN 1:1, GEN 1:3, GEN 2:1, GEN 3:1", Accepted(adapter));

				// The section of GEN 1:3 runs from its heading to the end of the book; a book
				// without headings gives the chapter.
				adapter.FactoryLocationFilter = FactoryLocationFilterType.Section;
				Assert.Equal("GEN 1:3, GEN 2:1", Accepted(adapter));
				adapter.Update(new VerseRef("EXO 1:1", ScrVers.English), false);
				Assert.Equal("EXO 1:1", Accepted(adapter));

				// Both ends of the range count: GEN 2:1 at the end is accepted, and GEN 1:1 before
				// the start is not.
				adapter.UpdateVerseRangeFilter(new VerseRef("GEN 1:2", ScrVers.English), new VerseRef("GEN 2:1", ScrVers.English));
				Assert.Equal("GEN 1:3, GEN 2:1", Accepted(adapter));

				// Choosing chapters "1,3" of GEN leaves out GEN 2:1. Initialize is called after
				// the update, here and for the priority filter below, before the result is read.
				adapter.UpdateBookPortionFilter(new BookPriority("GEN") { SelectedChapters = "1,3" }, ScrVers.English);
				adapter.Initialize();
				Assert.Equal("GEN 1:1, GEN 1:3, GEN 3:1", Accepted(adapter));

				// The priority covers all of EXO and chapters 2 to 3 of GEN. It is added to the
				// project's priorities before UpdatePriorityFilter selects it by its Id "first".
				var priority = new TranslationPriority { Id = "first", DisplayName = "First" };
				priority.BookPriorities.Add(new BookPriority("EXO"));
				priority.BookPriorities.Add(new BookPriority("GEN") { SelectedChapters = "2-3" });
				TranslationPriorities.Get(scrText).AllPriorities.Add(priority);
				adapter.UpdatePriorityFilter(new List<string> { "first" });
				adapter.Initialize();
				// The location filter takes its description from the priority's DisplayName, not
				// from its Id.
				Assert.Equal("First", adapter.CurrentLocationFilter.Description);
				Assert.Equal("GEN 2:1, GEN 3:1, EXO 1:1", Accepted(adapter));

				// Chapters I can edit: Ann may edit GEN 2 only.
				var permissions = (ProjectPermissionManager)scrText.Permissions;
				permissions.CreateUser("Ann", UserRoles.TeamMember);
				// The arguments 1 and 2 select GEN chapter 2, which is why only GEN 2:1 passes the
				// AssignedToMe filter below.
				permissions.SetPermission("Ann", 1, 2, ScrVers.English, PermissionSet.Manual, true);
				adapter.FactoryLocationFilter = FactoryLocationFilterType.AssignedToMe;
				Assert.Equal("GEN 2:1", Accepted(adapter));
			}
		}

		[Fact]
		public void CompoundFilterSavedUnderANameLoadsBackToTheSameResult()
		{
			using (var project = new TestProject())
			using (var adapter = new Adapter(Open(project)))
			{
				// The item must satisfy both components: GEN 2:1 has word a but is in chapter 2,
				// and GEN 1:3 is in chapter 1 but has word b.
				adapter.Set(new CompoundFilter<Item>(false, null, "", new ChapterIs(1), new WordIs("a")));
				Assert.Equal("GEN 1:1, EXO 1:1", Accepted(adapter));
				// The compound description joins the components' descriptions with "; " in the
				// order the components were given.
				Assert.Equal("Chapter 1; Word a", adapter.CurrentCompoundFilter.Description);

				// ConvertFromFilter copies the current compound filter into saved form, and the
				// description is then replaced so that it names the file.
				CustomCompoundFilter state = adapter.ConvertFromFilter(adapter.CurrentCompoundFilter);
				state.Description = "Mine";
				var manager = CustomFilterManager<CustomCompoundFilter>.Get(adapter.scrTexts[0], "TestItems");
				manager.AddFilter(state);
				// AddFilter writes the filter to disk, in a CustomFilters folder of the project,
				// straight away.
				Assert.True(File.Exists(Path.Combine(project.Dir, "CustomFilters", "TestItems Mine.fil")));

				adapter.ClearAllFilters();
				// After ClearAllFilters every item passes again, so the later match must come from
				// the reloaded filter.
				Assert.Equal(items.Length, items.Count(adapter.Accept));
				manager.ReloadFilters();
				// The name is looked up in lower case yet finds the filter saved as "Mine", and
				// the loaded state is converted back through ConvertToFilter.
				adapter.CompoundFilterState = manager.GetFilterWithName("mine");
				Assert.Equal("GEN 1:1, EXO 1:1", Accepted(adapter));
				Assert.Equal("Mine", adapter.CurrentCompoundFilter.Description);
			}
		}
	}
}
