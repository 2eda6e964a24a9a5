using System;
using Paratext.Data.Languages;
using Paratext.Data.ProjectSettingsAccess;
using SIL.Scripture;

namespace Paratext.Data.StudyBible
{
	public class MergedStudyBible : ScrText
	{
		readonly ScrText _studyBibleScrText;
		private ScrParser parser;
		private StudyBibleMergedUsfmProvider _studyBibleMergedUsfmProvider;

		/// <summary>
		/// Only study bible additions projects are allowed.
		/// </summary>
		public MergedStudyBible(ScrText studyBibleScrText)
			: base(studyBibleScrText.User)
		{
			if (!studyBibleScrText.Settings.IsStudyBibleAdditions)
				throw new Exception("MergedStudyBible can only be used for StudyBible Additions projects.");
			// When the project passed in is already a merged wrapper, its underlying project is
			// used instead, so wrappers never nest.
			var mergedScrText = studyBibleScrText as MergedStudyBible;
			if (mergedScrText != null)
				studyBibleScrText = mergedScrText.OriginalScrText;
			_studyBibleOperations.Set(studyBibleScrText.StudyBibleOperations);
			_studyBibleScrText = studyBibleScrText;

			projectName = new ProjectName(studyBibleScrText.Directory);

			_studyBibleMergedUsfmProvider = StudyBibleMergedUsfmProvider.Get(studyBibleScrText, false);

			// Since this merged text is only used in embedded study bible displays in Paratext, put base versions of the guid and
			// stylesheet in the caches so we don't have to access them from the contributed project when they are requested later.
			cachedGuid = _studyBibleScrText.Guid;
			// Settings.DefaultStylesheet only loads the DefaultStylesheet for the base ScrText, so save the base's stylesheet here.
			cachedDefaultStylesheet.Set(studyBibleScrText.DefaultStylesheet);
		}

		/// <summary>
		/// Text comes from the merged provider, not from this project's own books.
		/// </summary>
		public override string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			return _studyBibleMergedUsfmProvider.GetText(vref, singleChapter, doMapIn);
		}

		/// <summary>
		/// The parser is built on first use, over this merged text.
		/// </summary>
		public override ScrParser Parser { get {
			if (parser == null) parser = new ScrParser(this);
			return parser;
		} }
		
		public override ScrLanguage Language => _studyBibleScrText.Language;

		public override ProjectSettings Settings => _studyBibleScrText.Settings;

		public override string Name
		{
			get { return _studyBibleScrText.Name; }
			set { base.Name = value; }
		}

		public ScrText OriginalScrText
		{
			get { return _studyBibleScrText; }
		}
	}
}
