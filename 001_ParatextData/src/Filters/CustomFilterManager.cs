using PtxUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paratext.Data.Filters;
using PtxUtils.Files;
using SIL.Scripture;

namespace Paratext.Data.Filters
{
	/// <summary>
	/// There is one instance of this CustomFilterManager for each ScrText/Custom Filter type that is formed.
	/// It should never be generated externally, and instead be gotten by calling CustomFilterManager.Get()
	/// </summary>
	public class CustomFilterManager<T> where T:CustomFilterBase
	{
        /// <summary>
        /// Filter managers are cached since only one instance of each adapter should exist per project. 
        /// Filter manager instances are weak pointers since ScrText instances themsevles are weak.
        /// If a filter manager instance gets GCed then we will expect a new instance instead (Chorus backup/resolve does this, etc.)
        /// </summary>
        private static readonly WeakMRUCache<string, CustomFilterManager<T>> filterManagerCache = new WeakMRUCache<string, CustomFilterManager<T>>();

		private readonly ScrText scrText;
		private readonly string adapterKey;
		private readonly List<T> customFilters = new List<T>();

		private CustomFilterManager(ScrText scrText, string adapterKey)
		{
			this.scrText = scrText;
			this.adapterKey = adapterKey;

            this.LoadFilters();

            // Registered after the first load so the listener fires only for later changes to the
            // custom filter folder of this project.
            WriteLockManager.Default.AddChangeListener(this.ChangeListener, true, WriteScope.ProjectFile(scrText, CustomFilterBase.customFilterFolderName), WriteLockManager.ListenerScopeTypes.Overlaps);
		}

        public static CustomFilterManager<T> Get(ScrText scrText, string adapterKey)
        {
            // One cached manager per project Guid and adapter key; a second Get with the same pair
            // returns the cached instance while it is alive.
            var key = scrText.Guid + "|" + adapterKey;
            return filterManagerCache.Get(key, k => new CustomFilterManager<T>(scrText, adapterKey));
        }

		public event EventHandler AvailableFiltersChanged;

		public IEnumerable<T> Filters
		{
			// Exposes the live list, which LoadFilters clears and refills; callers enumerating it
			// during a reload or add can see it change.
			get { return this.customFilters; }
		}

		public ScrText ScrText
		{
			get { return this.scrText; }
		}

        public T GetFilterWithName(string name)
        {
            // Matches either ignoring case or on the '#'-escaped form, the same escaping used to
            // build file names.
            return customFilters.Find(f =>
                string.Equals(f.Description, name, StringComparison.OrdinalIgnoreCase) ||
                StringUtils.EscapeString(f.Description, '#') == StringUtils.EscapeString(name, '#')
                );
        }

        public void AddFilter(T newFilter)
		{
			// Descriptions are unique ignoring case: a filter with the same description, in any
			// casing, is replaced rather than duplicated, and its file name matches the new one's
			// only if the escaped descriptions are equal.
			this.customFilters.RemoveAll(cf => string.Equals(cf.Description, newFilter.Description, StringComparison.OrdinalIgnoreCase));
			this.customFilters.Add(newFilter);
			// The list is updated before the file is written, so listeners raised below already
			// see the new filter.
			this.SaveFilter(newFilter);

			if (this.AvailableFiltersChanged != null)
				this.AvailableFiltersChanged(this, EventArgs.Empty);
		}

		public void DeleteFilter(T filter)
		{
			if (filter == null)
				throw new ArgumentNullException("filter");

			this.customFilters.RemoveAll(cf => string.Equals(cf.Description, filter.Description, StringComparison.OrdinalIgnoreCase));
			this.DeleteFilterFile(filter);

			if (this.AvailableFiltersChanged != null)
				this.AvailableFiltersChanged(this, EventArgs.Empty);
		}

		public void DeleteFilter(T filter, List<ScrText> scrTexts)
		{
			if (filter == null)
				throw new ArgumentNullException("filter");

			this.customFilters.RemoveAll(cf => string.Equals(cf.Description, filter.Description, StringComparison.OrdinalIgnoreCase));
			// Removes the filter from this manager's list only; files are deleted in each listed
			// project, and the current project is touched only if it is in the list.
			this.DeleteFilterFile(filter, scrTexts);

			if (this.AvailableFiltersChanged != null)
				this.AvailableFiltersChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Unlike ChangeListener this raises no AvailableFiltersChanged event.
		/// </summary>
		public void ReloadFilters()
		{
            this.LoadFilters();
		}

		/// <summary>
		/// Reloads the custom filters when another process updates the filter file in this project
		/// </summary>
		private void ChangeListener(WriteLock writelock, WriteScope writescope)
		{
            // Skip reloading for a project that is no longer present in the collection, so a
            // removed project is not read.
            if (!ScrTextCollection.IsPresent(scrText))
                return;

            this.LoadFilters();
			if (this.AvailableFiltersChanged != null)
				this.AvailableFiltersChanged(this, EventArgs.Empty);			
		}

		private void LoadFilters()
		{
			// Clearing first makes a reload replace the list; when the folder does not exist the
			// manager ends up with no filters.
			this.customFilters.Clear();

			var directory = Path.Combine(scrText.Directory, CustomFilterBase.customFilterFolderName);
			if (!Directory.Exists(directory))
				return;

			var filterFiles = Directory.GetFiles(directory, "*.fil");

			foreach (var file in filterFiles)
			{
				// A file that cannot be read or deserialized yields null and is skipped, so one
				// damaged file does not stop the other filters loading.
				var filter = ErrorUtils.IgnoreErrors("Loading filter is not critical", () => Memento.GetXml<CustomFilterBase>(file));
				// Filters that are stale for this project (IsValid false) or of another subclass
				// are dropped from the list but their files stay on disk.
				if (filter != null && filter.IsValid(scrText) && filter is T)
				{
					var fileName = Path.GetFileNameWithoutExtension(file) ?? "";

					// The adapter key prefix separates managers of the same filter type sharing
					// one folder; a file whose name lacks the prefix followed by a space is
					// skipped even when its content is a valid T.
					if (fileName.StartsWith(this.adapterKey + " ", StringComparison.OrdinalIgnoreCase))
						this.customFilters.Add((T)filter);
				}
			}
		}

		private void SaveFilter(CustomFilterBase filter)
		{
			var fileName = this.GetFileName(filter);
			scrText.FileManager.SetXml(filter, Path.Combine(CustomFilterBase.customFilterFolderName, fileName));
		}

		private void DeleteFilterFile(CustomFilterBase filter)
		{
		    DeleteFilterFileInternal(filter, scrText);
		}

        private void DeleteFilterFile(CustomFilterBase filter, List<ScrText> scrTexts)
        {
            foreach (var otherScrText in scrTexts)
            {
                DeleteFilterFileInternal(filter, otherScrText);
            }
        }

        private void DeleteFilterFileInternal(CustomFilterBase filter, ScrText otherScrText)
        {
            var fileName = GetFileName(filter);
            // Matching is on the exact file name with ordinal case, so a file whose name differs
            // only in casing from GetFileName is not deleted.
            var filterFile = otherScrText.FileManager.ProjectFiles("*.fil", CustomFilterBase.customFilterFolderName).FirstOrDefault(file =>
                                    string.Equals(fileName, Path.GetFileName(file))
                                );
            if (filterFile != null)
                otherScrText.FileManager.Delete(filterFile);
        }

		private string GetFileName(CustomFilterBase filter)
		{
		    // File name is "<adapterKey> <escaped description>.fil"; LoadFilters only accepts
		    // files whose name starts with adapterKey plus a space, so changing this format hides
		    // existing filters from every manager.
		    return this.adapterKey + " " + StringUtils.EscapeString(filter.Description, '#') + ".fil";
		}
	}

	/// <summary>
	/// The XmlInclude attributes specify all of the subclasses of this filter base class.
	/// This allows them to be instantiated (and serialized) through their base class.
	/// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(CustomBookFilter))]
    [System.Xml.Serialization.XmlInclude(typeof(CustomVerseRangeFilter))]
	[System.Xml.Serialization.XmlInclude(typeof(FactoryLocationFilter))]
	[System.Xml.Serialization.XmlInclude(typeof(CustomCompoundFilter))]
	[System.Xml.Serialization.XmlInclude(typeof(CustomPriorityFilter))]
	public class CustomFilterBase
	{
		/// <summary>
		/// Folder name for custom filters.  Public for test cases.
		/// </summary>
		public const string customFilterFolderName = "CustomFilters";

		[System.Xml.Serialization.XmlAttribute("description")]
		public string Description { get; set; }

		public override string ToString()
		{
			return this.Description;
		}

		/// <summary>
		/// Returns true if all data within this custom filter is valid and does not contain any stale data
		/// (data that can no longer be resolved)
		/// </summary>
        /// <param name="scrText">Scripture text this filter is relevant to</param>
		public virtual bool IsValid(ScrText scrText)
		{
			return true;
		}
	}

	/// <summary>
	/// Filter defined by a list of name/value settings, serialized as FilterSettings elements.
	/// </summary>
	public sealed class CustomCompoundFilter : CustomFilterBase
	{
		[System.Xml.Serialization.XmlElement("FilterSettings")]
		public List<FilterSetting> Settings = new List<FilterSetting>();

	    /// <summary>
	    /// Not serialized, so after loading from XML this is always false.
	    /// </summary>
	    [System.Xml.Serialization.XmlIgnore]
        public bool IsFactoryFilter { get; set; }

        public override string ToString()
        {
            return Description;
        }

	    public override bool Equals(object obj)
	    {
	        return Equals(obj, true);
	    }

        /// <summary>
        /// Settings are compared as a set with equal counts, so order does not matter; with
        /// duplicate settings two lists of equal length can compare equal while holding different
        /// multiplicities.
        /// </summary>
        public bool Equals(object obj, bool checkDescription)
        {
            CustomCompoundFilter otherFilter = obj as CustomCompoundFilter;
            return otherFilter != null &&
                this.Settings.Count == otherFilter.Settings.Count &&
                this.Settings.All(set => otherFilter.Settings.Contains(set)) &&
                (!checkDescription || string.Equals(this.Description, otherFilter.Description, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Hash codes are reference based while Equals is value based, so equal filters may hash
        /// differently; avoid using them as dictionary or hash set keys by value.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
	}

    /// <summary>
    /// A single filter setting for a filter.
    /// </summary>
    public sealed class FilterSetting
    {
        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name;

        [System.Xml.Serialization.XmlAttribute("value")]
        public string Value;

        // For serialization only
        private FilterSetting() { }        

        public FilterSetting(string name, string value = "")
        {
            this.Name = name;
            this.Value = value;
        }


        public override bool Equals(object obj)
        {
            FilterSetting filterSetting = obj as FilterSetting;
            return filterSetting != null && this.Name == filterSetting.Name && this.Value == filterSetting.Value;
        }

        /// <summary>
        /// Reference-based hash like the filter classes, so equal settings do not share a hash
        /// code.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return this.Name + " - '" + this.Value + "'";
        }
    }


    /// <summary>
    /// Base class that specifies that the derived class is for restricting the view to specified
    /// location(s), such as passage(s) in form view, or document(s) in edit view.
    /// </summary>
    public abstract class CustomLocationFilterBase : CustomFilterBase
    {
        public abstract bool Equals(object obj, bool checkDescription);

        protected CustomLocationFilterBase()
        {}

        protected CustomLocationFilterBase(bool isFactoryFilter)
        {
            this.IsFactoryFilter = isFactoryFilter;
        }

        /// <summary>
        /// Not serialized: filters loaded from files come back with IsFactoryFilter false, because
        /// the serialization constructor leaves it unset.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsFactoryFilter { get; private set; }

        public override bool Equals(object obj)
        {
            return this.Equals(obj, true);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public sealed class FactoryLocationFilter : CustomLocationFilterBase
    {
        [System.Xml.Serialization.XmlAttribute("filterType")]
        public FactoryLocationFilterType FilterType;

        /// <summary>
        /// For serialization only, all other creations of the class should be with the
        /// constructor below.
        /// </summary>
        private FactoryLocationFilter() { }
        
        /// <summary>
        /// Creation of Factory filter for OOTB experience.
        /// </summary>
        public FactoryLocationFilter(FactoryLocationFilterType filterType)
        {
            this.FilterType = filterType;
        }

        public override bool Equals(object obj, bool checkDescription)
        {
            FactoryLocationFilter filter = obj as FactoryLocationFilter;
            return filter != null
                && this.FilterType == filter.FilterType
                && (!checkDescription || string.Equals(this.Description, filter.Description, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Filter on one or more books identified by a BookSet.
    /// </summary>
    public sealed class CustomBookFilter : CustomLocationFilterBase
    {
        public BookSet Books;

        /// <summary>
        /// For serialization only, all other creations of the class should be with the
        /// constructor below.
        /// </summary>
        private CustomBookFilter() {}

        /// <summary>
        /// Default use allows individual lexical managers to use new bookset filter class in their own ways;
        /// Usually this class will be used in favor of StartBook and EndBook filter settings with filter compounding
        /// in the API functions that use it.
        /// </summary>
        public CustomBookFilter(bool isFactoryFilter, BookSet bookSet, string description) : base(isFactoryFilter)
        {
            this.Description = description;
            this.Books = bookSet;
        }

        public override bool Equals(object obj, bool checkDescription)
        {
            CustomBookFilter filter = obj as CustomBookFilter;
            return filter != null
                && this.Books.Equals(filter.Books)
                && (!checkDescription || string.Equals(this.Description, filter.Description, StringComparison.OrdinalIgnoreCase));
        }
    }

	public sealed class CustomVerseRangeFilter : CustomLocationFilterBase
	{
        /// <summary>
        /// Reference packed as BBBCCCVVV, e.g. book 1, chapter 2, verse 3 is 1002003.
        /// </summary>
        [System.Xml.Serialization.XmlElement("StartRef")]
        public int StartRefBBBCCCVVV;

        [System.Xml.Serialization.XmlElement("EndRef")]
        public int EndRefBBBCCCVVV;

        /// <summary>
        /// For serialization only, all other creations of the class should be with the
        /// constructor below.
        /// </summary>
        private CustomVerseRangeFilter() { }
        
        /// <summary>
        /// Create a filter that specifies from a specified start reference to a specified
        /// end reference, both in BBBCCCVVV form.
        /// Default use allows individual lexical managers to use new verse range filter class in their own ways;
        /// Usually this class will be used in favor of StartBook and EndBook filter settings with filter compounding
        /// in the API functions that use it.
        /// </summary>
        public CustomVerseRangeFilter(bool isFactoryFilter, int startRefBBBCCCVVV, int endRefBBBCCCVVV, string description) : base(isFactoryFilter)
        {
            this.Description = description;
            this.StartRefBBBCCCVVV = startRefBBBCCCVVV;
            this.EndRefBBBCCCVVV = endRefBBBCCCVVV;
        }

        public override bool Equals(object obj, bool checkDescription)
        {
            CustomVerseRangeFilter filter = obj as CustomVerseRangeFilter;
            return filter != null
                && this.StartRefBBBCCCVVV == filter.StartRefBBBCCCVVV
                && this.EndRefBBBCCCVVV == filter.EndRefBBBCCCVVV
                && (!checkDescription || string.Equals(this.Description, filter.Description, StringComparison.OrdinalIgnoreCase));
        }
	}
}
