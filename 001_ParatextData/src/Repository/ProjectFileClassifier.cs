using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using NetLoc;
using Paratext.Data.Encodings;
using Paratext.Data.Interlinear;
using Paratext.Data.Languages;
using Paratext.Data.Linguistics;
using Paratext.Data.Plugins;
using Paratext.Data.ProjectComments;
using Paratext.Data.ProjectProgress;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Repository.Mergers;
using Paratext.Data.Terms;
using Paratext.Data.Users;
using PtxUtils;
using PtxUtils.Files;
using PtxUtils.Xml;
using FileUtils = Paratext.Data.Encodings.FileUtils;
using SIL.IO;
using SIL.Scripture;
using SIL.WritingSystems;

namespace Paratext.Data.Repository
{
	abstract public class ProjectFileClassifier : IProjectFileClassifier
	{
#pragma warning disable 169
		private static readonly char[] dirCharacters = new[]
			{Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar};

		/// <summary>
		/// Shared table for file names, first folder names and extensions. Extension keys start
		/// with "." and the other keys do not. Keys must be lowercase because lookups are done on
		/// lowercased paths. Adding a key twice throws during type initialization, which makes the
		/// whole class unusable.
		/// </summary>
		private static readonly Dictionary<string, Func<string, ProjectFileClassifier>> classifierFactories =
			new Dictionary<string, Func<string, ProjectFileClassifier>>();

		/// <summary>
		/// These entries are only consulted when legacy files are allowed, and only after every
		/// current-format rule has failed. As a result, a current classifier always wins over a
		/// legacy one for the same name.
		/// </summary>
		private static readonly Dictionary<string, Func<string, ProjectFileClassifier>> legacyClassifierFactories =
			new Dictionary<string, Func<string, ProjectFileClassifier>>();

		static ProjectFileClassifier()
		{
			classifierFactories.Add("suggestions.xml", f => new SuggestionsProjectFileClassifier(f));
			classifierFactories.Add("printdraft-mods.tex", f => new DefaultProjectFileClassifier(f));

			classifierFactories.Add("BookNames.xml".ToLowerInvariant(), f => new BookNamesFileClassifier(f));
			classifierFactories.Add("Canons.xml".ToLowerInvariant(), f => new CanonsProjectFileClassifier(f));
			classifierFactories.Add("Lexicon.xml".ToLowerInvariant(), f => new LexiconProjectFileClassifier(f));
			classifierFactories.Add("CommentTags.xml".ToLowerInvariant(), f => new CommentTagsProjectFileClassifier(f));
			classifierFactories.Add("hyphenatedWords.txt".ToLowerInvariant(), f => new HyphenatedWordsProjectFileClassifier(f));
			classifierFactories.Add("TermRenderings.xml".ToLowerInvariant(), f => new BiblicalTermsRenderingsProjectFileClassifier(f));
			classifierFactories.Add("InterlinearSetup.xml".ToLowerInvariant(), f => new InterlinearSetupFileClassifier(f));
			classifierFactories.Add("Settings.xml".ToLowerInvariant(), f => new ProjectSettingsProjectFileClassifier(f));
			classifierFactories.Add("AutoCorrect.txt".ToLowerInvariant(), f => new AutoCorrectProjectFileClassifier(f));
			classifierFactories.Add("autoReplace.txt".ToLowerInvariant(), f => new NotAProjectFileClassifier(f));
			classifierFactories.Add("CheckingStatus.xml".ToLowerInvariant(), f => new CheckingStatusFileClassifier(f));
			classifierFactories.Add("WordAnalyses.xml".ToLowerInvariant(), f => new WordAnalysesProjectFileClassifier(f));
			classifierFactories.Add("SpellingStatus.xml".ToLowerInvariant(), f => new SpellingStatusProjectFileClassifier(f));
			classifierFactories.Add("ProjectProgress.xml".ToLowerInvariant(), f => new ProgressProjectFileClassifier(f));
			classifierFactories.Add("ProjectProgressExt.xml".ToLowerInvariant(), f => new ProgressProjectExtendedFileClassifier(f));
			classifierFactories.Add("ProjectProgress.tsv".ToLowerInvariant(), f => new ProjectProgressTsvFileClassifier(f));
			classifierFactories.Add("TranslationPriorities.xml".ToLowerInvariant(), f => new TranslationPrioritiesFileClassifier(f));
			classifierFactories.Add("ErrorDenials.xml".ToLowerInvariant(), f => new DenialsProjectFileClassifier(f));
			classifierFactories.Add("PluginDataMergeKeys.xml".ToLowerInvariant(), f => new PluginMergeKeysFileClassifier(f));
			classifierFactories.Add("ParallelPassageStatus.xml".ToLowerInvariant(), f => new ParallelPassageStatusProjectFileClassifier(f));
			classifierFactories.Add("ProjectUserAccess.xml".ToLowerInvariant(), f => new ProjectUserAccessProjectFileClassifier(f));
			classifierFactories.Add("DerivedTranslationStatus.xml".ToLowerInvariant(), f => new DerivedTranslationFileClassifier(f));
			classifierFactories.Add("license.json".ToLowerInvariant(), f => new DefaultProjectFileClassifier(f));
			classifierFactories.Add("unique.id".ToLowerInvariant(), f => new UniqueProjectFileClassifier(f));
			classifierFactories.Add("StudyBibleAdditions.xml".ToLowerInvariant(), f => new StudyBibleAdditionsFileClassifier(f));
			classifierFactories.Add("NoteLanguages.xml".ToLowerInvariant(), f => new NoteLanguagesClassifier(f));
			classifierFactories.Add("ProjectUpdates.xml".ToLowerInvariant(), f => new ProjectUpdateFileClassifier(f));

			classifierFactories.Add("RubyGlosses.xml".ToLowerInvariant(), f => new RubyGlossFileClassifier(f));

			classifierFactories.Add("projectMetadata.json".ToLowerInvariant(), f => new DefaultProjectFileClassifier(f));
			classifierFactories.Add("progressMetadata.json".ToLowerInvariant(), f => new DefaultProjectFileClassifier(f));

			classifierFactories.Add("AnthroNotes.css".ToLowerInvariant(), f => new DefaultProjectFileClassifier(f));
			classifierFactories.Add("AnthroNotes.js".ToLowerInvariant(), f => new DefaultProjectFileClassifier(f));

			classifierFactories.Add("ParatextVersionForUsers.xml".ToLowerInvariant(), f => new ParatextVersionsForUsersClassifier(f));

			classifierFactories.Add("shared", f => new SharedProjectFileClassifier(f));
			classifierFactories.Add("figures", f => new FigureProjectFileClassifier(f));
			classifierFactories.Add("Modules".ToLowerInvariant(), f => new BibleModuleSpecificationFileClassifier(f));
			classifierFactories.Add("pluginData".ToLowerInvariant(), f => new PluginDataFileClassifier(f));
			classifierFactories.Add("AnthroNoteFiles".ToLowerInvariant(), f => new DefaultProjectFileClassifier(f));

			classifierFactories.Add("Additions".ToLowerInvariant(), f => new StudyBibleAdditions2FileClassifier(f));

			classifierFactories.Add(".map", f => new MapProjectFileClassifier(f));
			classifierFactories.Add(".sty", f => new StyProjectFileClassifier(f));
			classifierFactories.Add(".tec", f => new DefaultBinaryProjectFileClassifier(f));
			classifierFactories.Add(".ttf", f => new DefaultBinaryProjectFileClassifier(f));
			classifierFactories.Add(".vrs", f => new VrsProjectFileClassifier(f));
			classifierFactories.Add(".kb2", f => new DefaultProjectFileClassifier(f));
			classifierFactories.Add(".adj", f => new DefaultProjectFileClassifier(f));
			classifierFactories.Add(".txt", f => new DefaultProjectFileClassifier(f));
			classifierFactories.Add(".ini", f => new DefaultProjectFileClassifier(f));
			classifierFactories.Add(".cct", f => new DefaultProjectFileClassifier(f));
			classifierFactories.Add(".dic", f => new WordlistProjectFileClassifier(f));
			classifierFactories.Add(".fil", f => new CustomFilterSettingsFileClassifier(f));
			classifierFactories.Add(".ldml", f => new LanguageProjectFileClassifier(f));
			classifierFactories.Add(".ptwc2", f => new DefaultProjectFileClassifier(f));

			// Keys without a leading dot, such as "mat", "local" or "pa7", can only match a whole
			// file name or the first folder of the path, never an extension.
			classifierFactories.Add("mat", f => new NotAProjectFileClassifier(f));
			classifierFactories.Add(".hg", f => new NotAProjectFileClassifier(f));
			classifierFactories.Add(".bak", f => new NotAProjectFileClassifier(f));
			classifierFactories.Add(".parent", f => new NotAProjectFileClassifier(f));
			classifierFactories.Add(".theirs", f => new NotAProjectFileClassifier(f));
			classifierFactories.Add(".corrupt", f => new NotAProjectFileClassifier(f));
			classifierFactories.Add(".zip", f => new NotAProjectFileClassifier(f));
			classifierFactories.Add(".lift", f => new NotAProjectFileClassifier(f));
			classifierFactories.Add("local", f => new NotAProjectFileClassifier(f));
			classifierFactories.Add("indesign", f => new NotAProjectFileClassifier(f));
			classifierFactories.Add("pa7", f => new NotAProjectFileClassifier(f));

			classifierFactories.Add("merge".ToLowerInvariant(), f => new NotAProjectFileClassifier(f));
			classifierFactories.Add("text-bundle-stage".ToLowerInvariant(),f => new NotAProjectFileClassifier(f));

			legacyClassifierFactories.Add("Denials.xml".ToLowerInvariant(), f => new LegacyProjectFileClassifier(f, ProjectFileType.Denials));
			legacyClassifierFactories.Add("stages.xml".ToLowerInvariant(), f => new LegacyProjectFileClassifier(f, ProjectFileType.Progress));
			legacyClassifierFactories.Add("RenderingAuxiliaryInfo.xml".ToLowerInvariant(), f => new LegacyProjectFileClassifier(f, ProjectFileType.Renderings));
			legacyClassifierFactories.Add("TermRenderingChanges.xml".ToLowerInvariant(), f => new LegacyProjectFileClassifier(f, ProjectFileType.Renderings));
			legacyClassifierFactories.Add("ProjectUsers.xml".ToLowerInvariant(), f => new LegacyProjectFileClassifier(f, ProjectFileType.RolesPermissions));
			legacyClassifierFactories.Add("ProjectUserFields.xml".ToLowerInvariant(), f => new LegacyProjectFileClassifier(f, ProjectFileType.RolesPermissions));
			legacyClassifierFactories.Add("ldml.xml", f => new DefaultProjectFileClassifier(f));

			legacyClassifierFactories.Add(".lds", f => new LegacyProjectFileClassifier(f, ProjectFileType.LanguageSettings));
			legacyClassifierFactories.Add(".ssf", f => new LegacyProjectFileClassifier(f, ProjectFileType.PropertiesAndSettings));
		}
#pragma warning restore 169

		/// <summary>
		/// The relative file path given when this classifier was created.
		/// </summary>
		private readonly string filePath;

		private ProjectFileClassifier(string filePath)
		{
			this.filePath = filePath;
		}

		#region Public properties
		/// <summary>
		/// The settings provided that gave us this classifier.
		/// </summary>
		public ProjectSettings Settings { get; set; }

		/// <summary>
		/// The project that the settings belong to.
		/// </summary>
		public ScrText ScrText => Settings?.ScrText;

		/// <summary>
		/// The relative file path and name.
		/// </summary>
		public string FilePath
		{
			get
			{
				// For book files the stored path is replaced by the name the settings give for
				// that book number. This way a book file read under another name is still written
				// back under the project's naming scheme. Without settings, or when the book
				// number is 0, the path given at creation is used.
				if (FileType == ProjectFileType.Books && BookNum > 0 && Settings != null)
				{
					// Make sure the filename matches the correct book number.
					return Settings.BookFileName(BookNum);
				}

				return filePath;
			}
		}

		/// <summary>
		/// Date and time of when the file was last modified.
		/// </summary>
		public DateTime ModificationDateTime { get; set; }

		/// <summary>
		/// The raw file data in bytes.
		/// </summary>
		public byte[] Data { get; set; }

		/// <summary>
		/// The text of the file.
		/// </summary>
		public string Text
		{
			get
			{
				// Text is a decoded view of Data, using the encoder for this file type. A null
				// Data gives null, and the BOM is stripped in both directions so it never appears
				// in Text.
				if (Data == null)
					return null;
				return FileEncoder.Convert(Data).RemoveBOM();
			}
			set
			{
				// Setting Text replaces Data with newly encoded bytes. Setting null clears Data,
				// and a later Write then does nothing.
				if (value != null)
					Data = FileEncoder.Convert(value.RemoveBOM());
				else
					Data = null;
			}
		}

		/// <summary>
		/// The title with which the user may refer to this file. Particularly useful for
		/// common non-book file names, e.g. Booknames.xml, Canons.xml, Lexicon.xml.
		/// </summary>
		public virtual string FileTitle => FilePath;

		/// <summary>
		/// Gets the file version of this file.
		/// </summary>
		public virtual FileVersion FileVersion => null;

		/// <summary>
		/// Return true if the file can be displayed in the Differences window.
		/// </summary>
		public virtual bool CanViewDifferences => false;

		/// <summary>
		/// Return true if this is a legacy file.
		/// </summary>
		public virtual bool IsLegacyFile => false;

		/// <summary>
		/// Book number (if this is a book file or file in a book directory).
		/// </summary>
		public virtual int BookNum => 0;

		/// <summary>
		/// Used to ensure that the files changed get sorted in the order most likely
		/// to cause problems. Items assigned a rank of zero will be processed first,
		/// and those with larger numbers will come later.
		/// </summary>
		public virtual int Rank => 10;

		/// <summary>
		/// Gets a string encoder appropriate to the file type.
		/// </summary>
		protected virtual StringEncoder FileEncoder => StringEncoders.UTF8;

		/// <summary>
		/// If this classifier knows the type of the given file, then this returns true.
		/// </summary>
		public abstract bool IsProjectFile { get; }

		/// <summary>
		/// Returns the type of file we've classified.
		/// </summary>
		public abstract ProjectFileType FileType { get; }

		/// <summary>
		/// Gets a file name as it appeared in source control. That is,
		/// the name as given with all the correct capitalization (whereas
		/// the file may have lost its original case when copied to
		/// Windows, which tends to obscure case).
		/// </summary>
		/// <remarks>
		/// If this is not overriden, the file name from the FilePath property will be used.
		/// </remarks>
		protected virtual string CasedFileName => Path.GetFileName(FilePath);

		/// <summary>
		/// True if the file should always be treated as binary data (that is, no endings conversion
		/// or other text-specific handling)
		/// </summary>
		public virtual bool IsBinaryFile => false;

		/// <summary>
		/// The full file name to use when we are going to write a file to disk.
		/// </summary>
		private string DestinationFullFileName
		{
			get
			{
				// Null when no settings or project are attached. Read skips this case.
				return ScrText == null ? null : Path.Combine(ScrText.Directory, FilePath);
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Gets the merger used to merge this file.
		/// </summary>
		public abstract IProjectFileMerger GetMerger();

		/// <summary>
		/// Gets the ProjectFileClassifier for a file in the specified ScrText. Options
		/// may exist for obtaining file info a ScrText project file with a non-conforming relative file path. 
		/// </summary>
		/// <param name="relFilePath">Relative path and filename within the project (excluding working directory)</param>
		/// <param name="scrText">The scrText object representing the project</param>
		/// <param name="allowLegacyFiles">true if classifier should prefer Legacy formats</param>
		/// <returns>A ProjectFileClassifier object</returns>
		public static ProjectFileClassifier Get(string relFilePath, ScrText scrText, bool allowLegacyFiles = false)
		{
			// The project's settings must be present. This overload only forwards them.
			return Get(relFilePath, scrText.Settings, allowLegacyFiles);
		}

		/// <summary>
		/// Gets the ProjectFileClassifier for a file in the specified project. Options
		/// may exist for obtaining file info a ScrText project file with a non-conforming relative file path. 
		/// </summary>
		/// <param name="relFilePath">Relative path and filename within the project (excluding working directory)</param>
		/// <param name="settings">The settings for this project</param>
		/// <param name="allowLegacyFiles">true if classifier should prefer Legacy formats</param>
		/// <returns>A ProjectFileClassifier object</returns>
		/// ------------------------------------------------------------------------------------
		public static ProjectFileClassifier Get(string relFilePath,
			ProjectSettings settings, bool allowLegacyFiles = false)
		{
			// Get book num from the file name...
			var bookNum = settings.GetBookNumberFromFilename(relFilePath);

			// For study Bible additions, only books present locally are treated as book files.
			if (settings.IsStudyBibleAdditions && !settings.LocalBooksPresentSet.IsSelected(bookNum))
				bookNum = 0;

			// If we don't have a book number, try to get it from the path...
			if (bookNum == 0 && allowLegacyFiles)
			{
				// Legacy layouts keep book data in a folder named after the book, so the folder
				// name is tried as a book id. For a file at the root this is an empty string.
				var bookDirName = Path.GetDirectoryName(relFilePath);
				if (bookDirName != null)
					bookNum = Canon.BookIdToNumber(bookDirName);
			}

			// Try to figure it out from the XML resource patterns
			if (settings.IsXmlResource)
			{
				// A .bak file is never interesting, so go straight to a NotAProjectFileClassifier.
				if (relFilePath.EndsWith(".bak", StringComparison.OrdinalIgnoreCase))
					return new NotAProjectFileClassifier(relFilePath);

				var classifier = GetForXmlResource(relFilePath, settings, bookNum);
				classifier.Settings = settings;
				return classifier;
			}

			// Settings are attached after creation because the factories only take the path.
			// FilePath, FileEncoder and CasedFileName on book classifiers need them.
			var projectFileClassifier = Get(relFilePath, bookNum, allowLegacyFiles);
			projectFileClassifier.Settings = settings;
			return projectFileClassifier;
		}

		/// <summary>
		/// Gets the project file classifier for a project that is an XML resource project,
		/// even if it follows the normal ptx forms.
		/// </summary>
		public static ProjectFileClassifier GetForXmlResource(string relFilePath,
			ProjectSettings settings, int booknum)
		{
			// See if it's a book-formatted file.
			var name = relFilePath.Split('.')[0].ToLower();
			var bookNum = settings.GetBookNumberFromFilename(name);
			// In an XML resource, anything whose base name maps to a book is a book file, even
			// when it has an extension that would otherwise be classified.
			if (bookNum > 0)
				// It's an xml resource, but it looks like a book file.
				return new BookProjectFileClassifier(relFilePath, bookNum);

			if (settings.IsXmlResource)
			{
				var fileName = relFilePath.ToLowerInvariant();
				var file = Path.GetFileName(fileName);
				if (classifierFactories.TryGetValue(file, out var classifier))
					return classifier(relFilePath);

				var relPath = GetLowestProjectDirName(fileName);
				if (classifierFactories.TryGetValue(relPath, out classifier))
					return classifier(relFilePath);

				var ext = Path.GetExtension(file) ?? "";
				if (classifierFactories.TryGetValue(ext, out classifier))
					return classifier(relFilePath);

				// Files ending with ".bak" will always be considered not-project files, even if
				// they have an otherwise appropriate extension.
				if (fileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ||
					fileName.EndsWith(".js", StringComparison.OrdinalIgnoreCase) ||
					fileName.EndsWith(".css", StringComparison.OrdinalIgnoreCase) ||
					fileName.EndsWith(".rng", StringComparison.OrdinalIgnoreCase))
					return new XmlResourceProjectFileClassifier(relFilePath);
			}

			// Anything not matched above is not a project file.
			return new NotAProjectFileClassifier(relFilePath);
		}

		/// <summary>
		/// Gets the ProjectFileClassifier for a file, in the current project. This is a static factory
		/// method for creating an instance to track the file. The file doesn't have to exist on disk.
		/// </summary>
		/// <param name="relFilePath">Relative path and filename within the project.</param>
		/// <param name="bookNum">The book number.</param>
		/// <param name="allowLegacyFiles">true if classifier should prefer Legacy formats</param>
		/// <returns>A ProjectFileClassifier object</returns>
		public static ProjectFileClassifier Get(string relFilePath, int bookNum, bool allowLegacyFiles = false)
		{
			// Use the book number (but not if the file is within the Additions folder)
			if (bookNum > 0 && Path.GetDirectoryName(relFilePath) != "Additions")
				return new BookProjectFileClassifier(relFilePath, bookNum);

			// Every key in the factory tables is lowercase, so the path is lowercased before any
			// lookup. The original casing is still what is passed to the classifier that is
			// created.
			var s = relFilePath.ToLowerInvariant();
			var file = Path.GetFileName(s);
			// Lookups go in a fixed order: full file name first, then the first folder of the
			// path, then the extension. A more specific key therefore wins. For example,
			// "shared/notes.txt" is classified by "shared" before ".txt" is tried, and
			// "Settings.xml" matches by name even inside a subfolder.
			if (classifierFactories.TryGetValue(file, out var classifier))
				return classifier(relFilePath);

			var relPath = GetLowestProjectDirName(s);
			if (classifierFactories.TryGetValue(relPath, out classifier))
				return classifier(relFilePath);

			var ext = Path.GetExtension(file) ?? "";
			if (classifierFactories.TryGetValue(ext, out classifier))
				return classifier(relFilePath);

			if (CommentManager.IsCommentFile(file))
				return new CommentsProjectFileClassifier(relFilePath);

			// This tests the whole lowercased relative path, not just the file name. So only an
			// interlinear file at the project root matches; one inside a subfolder falls through
			// to the later checks.
			if (s.StartsWith("interlinear_", StringComparison.Ordinal) && ext == ".xml")
				return new InterlinearProjectFileClassifier(relFilePath);

			if (file.EndsWith("biblicalterms.xml", StringComparison.Ordinal))
				return new ProjectBiblicalTermsListProjectFileClassifier(relFilePath);

			if (file.StartsWith("Alignment_", StringComparison.OrdinalIgnoreCase) && ext == ".xml")
				return new AlignmentFileClassifier(relFilePath);

			// Legacy names are tried only after every current rule has failed, and only when the
			// caller allows them.
			if (allowLegacyFiles)
			{
				// Legacy files are recognized so that they can be tracked, but they are
				// not merged.
				if (legacyClassifierFactories.TryGetValue(file, out classifier) ||
				  legacyClassifierFactories.TryGetValue(relPath, out classifier) ||
				  legacyClassifierFactories.TryGetValue(ext, out classifier))
				{
					return classifier(relFilePath);
				}

				if (file.StartsWith("denials", StringComparison.Ordinal) && ext == ".xml")
					return new LegacyProjectFileClassifier(relFilePath, ProjectFileType.Denials);
				if (file.StartsWith("biblicalterms", StringComparison.Ordinal) && ext == ".xml")
					return new LegacyProjectFileClassifier(relFilePath, ProjectFileType.Renderings);
				if (file.StartsWith("comments_", StringComparison.Ordinal) && ext == ".xml")
					return new LegacyProjectFileClassifier(relFilePath, ProjectFileType.Notes);
				if (file.StartsWith("progress", StringComparison.Ordinal) && ext == ".xml")
					return new LegacyProjectFileClassifier(relFilePath, ProjectFileType.Progress);
			}

			// Anything not matched above is not a project file.
			return new NotAProjectFileClassifier(relFilePath);
		}

		/// <summary>
		/// Allow a project file to do any clean up after merging. The ScrText will already have been
		/// notified that the file was changed (i.e. the Updated method will already have been called),
		/// so you won't need to do that manually.
		/// </summary>
		public virtual void AfterMerge(List<MergeMessage> mergeMessages = null)
		{
		}

		/// <summary>
		/// Reads the file from the project directory, if there is a project.
		/// </summary>
		public void Read()
		{
			// Without a project there is no destination path, so nothing is read.
			if (DestinationFullFileName != null)
				Read(DestinationFullFileName);
		}

		/// <summary>
		/// Reads the data and modification date of the given file, if it exists.
		/// </summary>
		public void Read(string fullPathName)
		{
			// A missing file leaves Data and ModificationDateTime as they were, with no error.
			// Callers must not take a null Data as proof that a read happened.
			if (!File.Exists(fullPathName))
				return;

			ModificationDateTime = FileUtils.GetModificationDate(fullPathName);
			Data = RobustFile.ReadAllBytes(fullPathName);
		}

		/// <summary>
		/// Writes the data to the file in the project directory.
		/// </summary>
		public void Write()
		{
			Write(DestinationFullFileName);
		}

		/// <summary>
		/// Writes the data to the given file, creating a backup while writing. The modification date
		/// is only preserved if requested and the contents did not change.
		/// </summary>
		public void Write(string fullPathName, bool preserveModifiedDate = false)
		{
			// With no data loaded, nothing is written and an existing file is left untouched.
			if (Data == null)
				return;

			var directory = Path.GetDirectoryName(fullPathName);
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			// A read-only target is made writable first so that the overwrite does not fail.
			if (File.Exists(fullPathName) && !FileUtils.IsFileWritable(fullPathName))
				FileUtils.MakeFileWritable(fullPathName);

			var originalModifiedDate = default(DateTime);
			// Preservation is also dropped when the file does not exist yet, because there is no
			// earlier date to keep.
			if (File.Exists(fullPathName) && preserveModifiedDate)
			{
				// The original date is restored only when the bytes on disk already equal Data.
				// Any real content change gets a new modification time, even when preservation was
				// requested.
				if (RobustFile.ReadAllBytes(fullPathName).SequenceEqual(Data))
					originalModifiedDate = File.GetLastWriteTime(fullPathName);
				else
					preserveModifiedDate = false;
			}
			else
				preserveModifiedDate = false;

			// The data is written through a backup, so a failed write does not leave a
			// half-written target in place. The stream is disposed before the backup step
			// finishes, so all bytes are on disk by then.
			BackupFileUtils.WriteFileCreatingBackup(fullPathName, newPath =>
			{
				using (var stream = new FlushingStream(newPath))
					stream.Write(Data, 0, Data.Length);
			}, null);

			// This must come after the write, because the write itself sets a new modification
			// time.
			if (preserveModifiedDate)
				File.SetLastWriteTime(fullPathName, originalModifiedDate);
		}

		/// <summary>
		/// Copies the data of the source file into this file in the project directory.
		/// </summary>
		public virtual void CopyFile(ProjectFileClassifier source, bool keepOriginalFilePath)
		{
			// Keep the capitalization of the source when the names only differ by case
			var relativePath = FilePath;
			// The source's casing is adopted only when the names differ by case alone. A genuinely
			// different name keeps this classifier's path.
			if (source.CasedFileName != relativePath &&
				source.CasedFileName.Equals(relativePath, StringComparison.OrdinalIgnoreCase))
				relativePath = source.CasedFileName;

			var destinationFileName = Path.Combine(ScrText.Directory, relativePath);
			var directory = Path.GetDirectoryName(destinationFileName);
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			if (File.Exists(destinationFileName) && !FileUtils.IsFileWritable(destinationFileName))
				FileUtils.MakeFileWritable(destinationFileName);

			// Bytes are copied as they are, with no re-encoding. The book override below
			// re-encodes instead.
			RobustFile.WriteAllBytes(destinationFileName, source.Data);
			// The copy takes the source's modification time, so the copied file looks unchanged
			// compared with its source.
			File.SetLastWriteTime(destinationFileName, source.ModificationDateTime);
		}
		#endregion

		/// <summary>
		/// Gets the first directory of the relative path, or an empty string if there is none.
		/// </summary>
		private static string GetLowestProjectDirName(string relativeFilePath)
		{
			// Returns the first segment of the path, which is the top-level folder, not the
			// innermost one. For example, "pluginData/x/y.xml" gives "pluginData", and "a.txt"
			// gives "" because it has no separator. Both separator characters are accepted, so
			// paths from either platform split the same way.
			var index = relativeFilePath.IndexOfAny(dirCharacters);
			if (index < 0)
				return "";
			return relativeFilePath.Substring(0, index);
		}

		private sealed class AlignmentFileClassifier : DefaultProjectFileClassifier
		{
			public AlignmentFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_1",
				"Alignment File");

			/// <summary>
			/// Alignment data is keyed by verse reference.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/AlignmentData", "@VerseRef"));
		}

		private sealed class AutoCorrectProjectFileClassifier : DefaultProjectFileClassifier
		{
			public AutoCorrectProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Autocorrect;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_2",
				"Autocorrect");
		}

		private sealed class BibleModuleSpecificationFileClassifier : DefaultProjectFileClassifier
		{
			public BibleModuleSpecificationFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.ModuleSpecifications;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_3",
				"Bible Module Specification");
		}

		private sealed class BiblicalTermsRenderingsProjectFileClassifier : DefaultProjectFileClassifier
		{
			public BiblicalTermsRenderingsProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Renderings;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_4",
				"Biblical Terms Renderings");

			/// <summary>
			/// Renderings are keyed by term id. Their child elements are keyed by element name,
			/// change entries by date, and denials by their own text.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/TermRenderingsList", "@Id"),
				new XmlListMergeInfo("TermRendering", "name(.)"),
				new XmlListMergeInfo("Changes", "@Date"),
				new XmlListMergeInfo("Denials", "."))
			{
				ResolveConflict = ResolveRenderingsConflict,
				ResolveDuplicateKey = ResolveDuplicateKey
			};

			protected override string CasedFileName => "TermRenderings.xml";

			private void ResolveDuplicateKey(XPathNavigator existingRoot, XPathNavigator duplicateRoot)
			{
				// Two TermRendering entries with the same key are combined into one. The
				// duplicate's renderings are merged into the existing entry, and the result
				// replaces the existing node.
				if (existingRoot.Name == "TermRendering")
				{
					var existingRendering = TermRendering.Deserialize(existingRoot.OuterXml.ConvertToByteArray());
					var duplicateRendering = TermRendering.Deserialize(duplicateRoot.OuterXml.ConvertToByteArray());
					existingRendering.MergeRenderings(duplicateRendering);
					var mergedRenderingXml = TermRendering.Serialize(existingRendering).ConvertToString();
					if (Platform.IsMono)
					{ // INDEV: XPathNavigator.DeleteChildren() is broken on Mono
						var xmlDoc = new XmlDocument();
						xmlDoc.LoadXml(mergedRenderingXml);
						var nav = xmlDoc.CreateNavigator();
						nav.MoveToRoot();
						nav.MoveToFirstChild();
						// The first child of the parsed document is skipped to reach the
						// TermRendering element.
						nav.MoveToNext(); // Move to "TermRendering" root element
						existingRoot.DeleteChildren();
						existingRoot.InnerXml = nav.InnerXml;
					}
					else
					{
						// Replace the existing xml node in place.
						existingRoot.ReplaceSelf(mergedRenderingXml);
					}

				}
			}

			private XPathNavigator ResolveRenderingsConflict(XPathNavigator myRoot, XPathNavigator theirRoot,
				XPathNavigator parentRoot)
			{
				// The renderings element holds a "||"-separated list. The three lists are merged
				// item by item and joined again. For example, mine "a||b", theirs "a||c" and
				// parent "a" can give "a||b||c".
				if (theirRoot.Name == "Renderings")
				{
					var myList = CreateRenderingsList(myRoot);
					var theirList = CreateRenderingsList(theirRoot);
					var parentList = CreateRenderingsList(parentRoot);

					// Each rendering string is its own key. When the same rendering appears on
					// several sides, my copy is kept.
					var merged = MergeUtils.MergeLists(myList, theirList, parentList,
						s => s, // key
						(s1, s2, s3) => s1, // merge
						null);

					myRoot.SetValue(string.Join("||", merged));
					return myRoot;
				}

				// Conflicts on any other element take their version.
				return theirRoot;
			}

			private static List<string> CreateRenderingsList(XPathNavigator root)
			{
				// A null node, such as a missing side, gives an empty list. Empty pieces between
				// separators are dropped.
				return root == null
					? new List<string>()
					: new List<string>(root.Value.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries));
			}
		}

		private sealed class BookNamesFileClassifier : DefaultProjectFileClassifier
		{
			public BookNamesFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.BookNames;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_5",
				"Book Name Information");

			/// <summary>
			/// Book names are keyed by book code.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/BookNames", "@code"));

			protected override string CasedFileName => "BookNames.xml";
		}

		private sealed class BookProjectFileClassifier : DefaultProjectFileClassifier
		{
			private readonly ushort bookNum;

			public BookProjectFileClassifier(string relFilePath, int bookNum) : base(relFilePath)
			{
				// The book number is stored as a ushort, so values outside 0..65535 are rejected
				// here instead of being silently truncated.
				if ((bookNum < 0) || (bookNum > ushort.MaxValue))
					throw new ArgumentOutOfRangeException(nameof(bookNum));
				this.bookNum = (ushort)bookNum;
			}

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Canon.BookNumberToId(bookNum) + " (" +
				CanonX.BookNumberToName(bookNum) + ")";

			public override int BookNum => bookNum;

			/// <summary>
			/// Book text uses the project's own encoding, so Settings must be attached before Text
			/// or FileEncoder is used.
			/// </summary>
			protected override StringEncoder FileEncoder => Settings.Encoder;

			public override void CopyFile(ProjectFileClassifier source, bool keepOriginalFilePath)
			{
				// When the original path is to be kept, the plain byte copy is used, which also
				// keeps the source's date.
				if (keepOriginalFilePath)
				{
					base.CopyFile(source, true);
					return;
				}

				// Without a project there is no target folder for a book file, so this fails
				// loudly instead of writing elsewhere.
				if (ScrText == null)
					throw new InvalidOperationException("Can not copy book file without a ScrText");

				// The target is always the project's name for this book, whatever name the source
				// file had.
				var destinationFileName = Path.Combine(ScrText.Directory, Settings.BookFileName(bookNum));

				// Make sure an existing read-only file can be overwritten.
				if (File.Exists(destinationFileName) && !FileUtils.IsFileWritable(destinationFileName))
					FileUtils.MakeFileWritable(destinationFileName);

				// The source text is re-encoded with this project's encoder. Unlike the base copy,
				// the modification date is not carried over.
				FileUtils.WriteTextToFile(source.Text, destinationFileName, FileEncoder); // this does an unconditional copy (no version check)
			}

			/// <summary>
			/// Books are ranked above the default of 10 and ordered by book number. For example,
			/// book 1 gets rank 101 and book 40 gets rank 140, so books go after settings (0) and
			/// ordinary files (10).
			/// </summary>
			public override int Rank => BookNum + 100;

			public override ProjectFileType FileType => ProjectFileType.Books;

			public override bool CanViewDifferences => true;

			/// <summary>
			/// The book with id "GLO" gets its own merger. Every other book uses the book merger
			/// for the project's user, or for the default user when no project is attached.
			/// </summary>
			public override IProjectFileMerger GetMerger() => BookNum !=
					Canon.BookIdToNumber("GLO")
				? new BookFileMerger(ScrText?.User ?? RegistrationInfo.DefaultUser)
				: (IProjectFileMerger)new GlossaryFileMerger();

			/// <summary>
			/// The cased name comes from the project's book naming, so Settings must be set.
			/// </summary>
			protected override string CasedFileName => Settings.BookFileName(BookNum);
		}

		private sealed class CanonsProjectFileClassifier : DefaultProjectFileClassifier
		{
			public CanonsProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Canons;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_6",
				"Canons");

			/// <summary>
			/// Canons are keyed by id.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/Canons", "@Id"));

			protected override string CasedFileName => "Canons.xml";
		}

		private sealed class CheckingStatusFileClassifier : DefaultProjectFileClassifier
		{
			public CheckingStatusFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_7",
				"Checking Statuses");

			/// <summary>
			/// Each checking status is keyed by book name and check name. For example, book "GEN"
			/// with check "Characters" gives "GEN/Characters".
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/CheckingStatuses", "concat(BookName,'/',Check)"))
			{
				ResolveConflict = ResolveMergeConflict
			};

			/// <summary>
			/// SelectSingleNode gives null when the element is missing, and calling ToString on it
			/// throws. That case returns false with zero errors and the minimum date. A value that
			/// is present but cannot be parsed still returns true, with 0 or DateTime.MinValue.
			/// </summary>
			private bool GetDateAndErrors(XPathNavigator root, out int errors, out DateTime date)
			{
				try
				{
					int.TryParse(root.SelectSingleNode("Errors").ToString(), out errors);
					DateTime.TryParse(root.SelectSingleNode("Date").ToString(), out date);
					return true;
				}
				catch (Exception)
				{
					errors = 0;
					date = DateTime.MinValue;
					return false;
				}
			}

			private XPathNavigator ResolveMergeConflict(XPathNavigator myRoot, XPathNavigator theirRoot,
				XPathNavigator parentRoot)
			{
				DateTime mineDateTime;
				DateTime theirDateTime;
				int mineErrorCount;
				int theirErrorCount;

				// If my entry cannot be read, theirs is used when readable. Otherwise the common
				// ancestor's entry is used.
				if (!GetDateAndErrors(myRoot, out mineErrorCount, out mineDateTime))
				{
					if (GetDateAndErrors(theirRoot, out theirErrorCount, out theirDateTime))
						return theirRoot;
					return parentRoot;
				}

				if (!GetDateAndErrors(theirRoot, out theirErrorCount, out theirDateTime))
					return myRoot;

				// If either of the entries has no errors, we are going to go with the one with no errors
				if ((mineErrorCount == 0) && (theirErrorCount != 0))
					return myRoot;
				if ((theirErrorCount == 0) && (mineErrorCount != 0))
					return theirRoot;

				// Well, we have to choose one or the other!  Now we are going to choose the more recent.
				if (theirDateTime < mineDateTime)
					return myRoot;

				return theirRoot;
			}

			protected override string CasedFileName => "CheckingStatus.xml";
		}

		private sealed class CommentsProjectFileClassifier : DefaultProjectFileClassifier
		{
			public CommentsProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => string.Format(
				Localizer.Str("ProjectFileClassifier_8",
					"Project Notes from {0}"),
				CommentManager.UserNameFromFileName(FilePath));

			/// <summary>
			/// A note is keyed by thread, user and date together. Duplicate keys are left as they
			/// are.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/CommentList", "concat(@Thread,'/',@User,'/',@Date)"))
			{
				ResolveDuplicateKey = (item1, item2) => { }
			};

			public override void AfterMerge(List<MergeMessage> mergeMessages = null)
			{
				if (ScrText == null)
					return;

				// Load and save the notes file again, using the path this classifier was created with.
				var fileName = Path.Combine(ScrText.Directory, filePath);
				var crl = Memento.GetXml<CommentList>(fileName);
				if (crl != null)
				{
					Memento.SetXml(crl, fileName);
				}
			}

			public override bool IsProjectFile =>
				ScrText == null || CommentManager.IsValidCommentFile(FilePath, ScrText);

			public override ProjectFileType FileType => ProjectFileType.Notes;

			protected override string CasedFileName
			{
				get
				{
					// Look inside the file for the name of the user.
					if (Data == null)
						return base.CasedFileName;

					// Avoids an encoding issue with the Xml Reader
					// because the file has a utf-16 tag on it, but is
					// actually a utf-8 encoded file.
					using (var stream = new MemoryStream(Data))
					{
						var doc = new XPathDocument(stream);
						// The first User element anywhere in the notes decides the cased name, for
						// example "Notes_Ann.xml".
						var nav = doc.CreateNavigator().SelectSingleNode("//User");
						if (nav == null)
							return base.CasedFileName;

						return "Notes_" + nav.Value + ".xml";
					}
				}
			}
		}

		private sealed class CommentTagsProjectFileClassifier : DefaultProjectFileClassifier
		{
			public CommentTagsProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.NoteTags;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_9",
				"Note Tags");

			/// <summary>
			/// Tags are keyed by id. The last used id has its own conflict rule.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/TagList", "@Id"))
			{
				ResolveConflict = ResolveMergeConflict
			};

			private XPathNavigator ResolveMergeConflict(XPathNavigator myRoot, XPathNavigator theirRoot,
				XPathNavigator parentRoot)
			{
				// For the last used id, the larger number wins so that ids handed out on either
				// side are not reused. A value that cannot be parsed counts as 0, and a tie keeps
				// theirs.
				if (theirRoot.Name == "LastUsedID")
				{
					int theirID;
					int.TryParse(theirRoot.Value, out theirID);
					int mineID;
					int.TryParse(myRoot.Value, out mineID);
					if (mineID > theirID)
						return myRoot;
					return theirRoot;
				}

				// For any other conflicting tag element, their version wins.
				return theirRoot;
			}

			protected override string CasedFileName => "CommentTags.xml";
		}

		private sealed class CustomFilterSettingsFileClassifier : DefaultProjectFileClassifier
		{
			public CustomFilterSettingsFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.SavedFilters;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_10",
				"Custom filter settings");
		}

		private class DefaultProjectFileClassifier : ProjectFileClassifier
		{
			public DefaultProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override bool IsProjectFile => true;

			public override ProjectFileType FileType => ProjectFileType.Unspecified;

			public override IProjectFileMerger GetMerger() => new SimpleProjectFileMerger();
		}

		private class DefaultBinaryProjectFileClassifier : DefaultProjectFileClassifier
		{
			public DefaultBinaryProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override bool IsBinaryFile => true;
		}

		private sealed class DenialsProjectFileClassifier : DefaultProjectFileClassifier
		{
			public DenialsProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			/// <summary>
			/// A denial is keyed by reference, key, message and text together.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/Denials", "concat(@ref,'/',@key,'/',@message,'/',@text)"));

			public override ProjectFileType FileType => ProjectFileType.Denials;

			protected override string CasedFileName => "ErrorDenials.xml";
		}

		private sealed class DerivedTranslationFileClassifier : DefaultProjectFileClassifier
		{
			public DerivedTranslationFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.StatusCheckBoxes;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_11",
				"Derived Translation Status Data");

			/// <summary>
			/// Verses are keyed by reference.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/DerivedTranslationVerseList", "@ref"));

			protected override string CasedFileName => "DerivedTranslationStatus.xml";
		}

		private sealed class FigureProjectFileClassifier : DefaultBinaryProjectFileClassifier
		{
			public FigureProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Figures;

			/// <summary>
			/// Rank 500 puts figures after books and ordinary files.
			/// </summary>
			public override int Rank => 500;    // We do not want these sent first
		}

		private sealed class HyphenatedWordsProjectFileClassifier : DefaultProjectFileClassifier
		{
			public HyphenatedWordsProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Hyphenation;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_12",
				"Hyphenation Data");

			public override IProjectFileMerger GetMerger() => new HyphenationFileMerger();

			protected override string CasedFileName => "hyphenatedWords.txt";
		}

		private sealed class InterlinearProjectFileClassifier : DefaultProjectFileClassifier, IProjectFileMerger
		{
			public InterlinearProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Interlinear;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle
			{
				get
				{
					// Interlinear_<langId>_<bookId>.xml
					return CasedFileName.Length <= 12
						? CasedFileName
						: Localizer.Str("ProjectFileClassifier_13", "Interlinear") + " " +
							CasedFileName.Substring(12);
				}
			}

			public override IProjectFileMerger GetMerger() => this;

			public void Merge(IProjectFileMergeData mergeData)
			{
				try
				{
					// If possible, use the faster merger
					var xmlMerger = new FastXmlMerger(
						new FastXmlMergeInfo("/InterlinearData/Verses", FastXmlKeyType.Element, "string"),
						new FastXmlMergeInfo("/InterlinearData/Verses/item/VerseData", FastXmlKeyType.NoMerge, null));
					xmlMerger.Merge(mergeData);

					// Load and save the merged data again so it is written in the normal format.
					var data = Memento.GetXml<InterlinearData>(mergeData.Mine.Data);
					var tempPath = Path.GetTempFileName();
					Memento.SetXml(data, tempPath);
					mergeData.Mine.Read(tempPath);
					RobustFile.Delete(tempPath);
				}
				catch (Exception ex)
				{
					// Falls back to the slower merger, keyed by element name and then by the verse
					// string.
					Trace.TraceWarning("FastXmlMerger merger failed - retrying with standard merger: " + ex.Message);

					var xmlMerger = new XmlMerger(
						new XmlListMergeInfo("/InterlinearData", "name(.)"),
						new XmlListMergeInfo("Verses", "string/text()"));
					xmlMerger.Merge(mergeData);
				}
			}

			protected override string CasedFileName
			{
				get
				{
					if (Data == null)
						return base.CasedFileName;

					// Avoids an encoding issue with the Xml Reader
					// because the file has a utf-16 tag on it, but is
					// actually a utf-8 encoded file.
					using (var stream = new MemoryStream(Data))
					{
						// Parse out the "GlossLanguage" and "BookId" attributes and use them to
						// construct the name we'd expect the file to have.
						var doc = new XPathDocument(stream);
						// The expected name is rebuilt from the GlossLanguage and BookId
						// attributes. If either is missing, the plain file name is used. For
						// example, language "en" and book "GEN" give "Interlinear_en_GEN.xml".
						var langNode = doc.CreateNavigator().SelectSingleNode("/InterlinearData/@GlossLanguage");
						if (langNode == null)
							return base.CasedFileName;

						var bookIdNode = doc.CreateNavigator().SelectSingleNode("/InterlinearData/@BookId");
						if (bookIdNode == null)
							return base.CasedFileName;

						return "Interlinear_" + langNode.Value + "_" + bookIdNode.Value + ".xml";
					}
				}
			}
		}

		private sealed class InterlinearSetupFileClassifier : DefaultProjectFileClassifier, IProjectFileMerger
		{
			public InterlinearSetupFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Interlinear;

			public override IProjectFileMerger GetMerger() => this;

			public void Merge(IProjectFileMergeData mergeData)
			{
				// Setup entries are keyed by language.
				var xmlMerger = new XmlMerger(
					new XmlListMergeInfo("/InterlinearSetupList", "@language"));
				xmlMerger.Merge(mergeData);
			}
		}

		private sealed class LanguageProjectFileClassifier : DefaultProjectFileClassifier
		{
			public LanguageProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.LanguageSettings;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Path.GetFileNameWithoutExtension(FilePath) +
				" " + Localizer.Str("ProjectFileClassifier_14",
					"Language");
		}

		private sealed class LegacyProjectFileClassifier : DefaultProjectFileClassifier
		{
			private readonly ProjectFileType fileType;

			public LegacyProjectFileClassifier(string relFilePath, ProjectFileType fileType) : base(relFilePath)
			{
				this.fileType = fileType;
			}

			public override ProjectFileType FileType => fileType;

			public override bool IsLegacyFile => true;

			/// <summary>
			/// Legacy files have no merger. Callers must handle null here.
			/// </summary>
			public override IProjectFileMerger GetMerger() => null;
		}

		private sealed class LexiconProjectFileClassifier : DefaultProjectFileClassifier, IProjectFileMerger
		{
			public LexiconProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Lexicon;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_15",
				"Lexicon");

			public override IProjectFileMerger GetMerger() => this;

			protected override string CasedFileName => "Lexicon.xml";

			public void Merge(IProjectFileMergeData mergeData)
			{
				// Each non-empty side is cleaned before merging, so all three inputs share the
				// same form. A missing or empty side is left alone.
				if (mergeData.Mine.Data != null && mergeData.Mine.Data.Length > 0)
					mergeData.Mine.Data = XmlLexicon.CleanLexicon(mergeData.Mine.Data, ScrText);
				if (mergeData.Theirs.Data != null && mergeData.Theirs.Data.Length > 0)
					mergeData.Theirs.Data = XmlLexicon.CleanLexicon(mergeData.Theirs.Data, ScrText);
				if (mergeData.Parent != null && mergeData.Parent.Data != null && mergeData.Parent.Data.Length > 0)
					mergeData.Parent.Data = XmlLexicon.CleanLexicon(mergeData.Parent.Data, ScrText);

				// The fast merger is tried first. Any exception falls back to the standard merger,
				// which starts again from the same merge data.
				try
				{
					// If possible, use the faster merger
					var xmlMerger = new FastXmlMerger(
						new FastXmlMergeInfo("/Lexicon/Analyses", FastXmlKeyType.Element, "string"),
						new FastXmlMergeInfo("/Lexicon/Entries", FastXmlKeyType.Element, "Lexeme"),
						new FastXmlMergeInfo("/Lexicon/Entries/item/Entry", FastXmlKeyType.Attribute, "Id"));
					xmlMerger.Merge(mergeData);

					// Load and save the merged data again so it is written in the normal format.
					var data = Memento.GetXml<LexiconData>(mergeData.Mine.Data);
					var tempPath = Path.GetTempFileName();
					Memento.SetXml(data, tempPath);
					mergeData.Mine.Read(tempPath);
					RobustFile.Delete(tempPath);
				}
				catch (Exception ex)
				{
					// The merge continues with the standard merger.
					Trace.TraceWarning("FastXmlMerger merger failed - retrying with standard merger: " + ex.Message);

					var xmlMerger = new XmlMerger(
						new XmlListMergeInfo("/Lexicon", "name(.)"),
						new XmlListMergeInfo("Entries", "Lexeme"),
						new XmlListMergeInfo("Entry", "@Id"),
						new XmlListMergeInfo("Analyses", "string"));
					xmlMerger.Merge(mergeData);
				}
			}
		}

		private sealed class NotAProjectFileClassifier : ProjectFileClassifier
		{
			public NotAProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override bool IsProjectFile => false;

			public override ProjectFileType FileType => ProjectFileType.NotAProjectFile;

			public override IProjectFileMerger GetMerger() => new SimpleProjectFileMerger();
		}

		private sealed class NoteLanguagesClassifier : DefaultProjectFileClassifier
		{
			public NoteLanguagesClassifier(string relPath) : base(relPath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.NoteLanguages;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_16",
				"Note Languages");

			/// <summary>
			/// Duplicate keys are left as they are.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/NoteLanguages", "@Key"))
			{
				ResolveDuplicateKey = (root, duplicateRoot) => { }
			};
		}

		private sealed class MapProjectFileClassifier : VersionedProjectFileClassifier
		{
			public MapProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			/// <summary>
			/// Map files are decoded with the system default encoding instead of UTF-8.
			/// </summary>
			protected override StringEncoder FileEncoder => StringEncoders.SystemDefault;
		}

		private sealed class ParallelPassageStatusProjectFileClassifier : DefaultProjectFileClassifier
		{
			public ParallelPassageStatusProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Passages;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_17",
				"Parallel Passage Status");

			/// <summary>
			/// Each history entry is keyed by status, user and date, so identical entries are
			/// merged as one.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/PassageStatus", "@passageKey"),
				new XmlListMergeInfo("Status", "concat(name(.),'/',@Name)"),
				new XmlListMergeInfo("History", "concat(@status,'/',@user,'/',@date)"),
				new XmlListMergeInfo("Field", "@Name"));
		}

		private sealed class ParatextVersionsForUsersClassifier : DefaultProjectFileClassifier, IProjectFileMerger
		{
			public ParatextVersionsForUsersClassifier(string relPath) : base(relPath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.ParatextUpdate;
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_ParatextVersionFileTitle",
				"Paratext update");

			public override IProjectFileMerger GetMerger()
			{
				return this;
			}

			public void Merge(IProjectFileMergeData mergeData)
			{
				// This file is merged manually
				var mineVersions = Memento.GetXml<ParatextVersionForUserList>(mergeData.Mine.Data);
				var theirVersions = Memento.GetXml<ParatextVersionForUserList>(mergeData.Theirs.Data);

				// With nothing from their side, my data is left as it is.
				if (theirVersions == null)
					return;	// Nothing from their list to put into mine

				if (mineVersions == null)
				{
					// There is no "my version" to meld into the combined result so return "their version"
					mergeData.Mine.Data = mergeData.Theirs.Data;
					return;
				}

				// A missing or unreadable parent is treated as an empty list.
				var parentVersions = (mergeData.Parent == null ? null : Memento.GetXml<ParatextVersionForUserList>(mergeData.Parent.Data)) ?? new ParatextVersionForUserList();

				// Simple three-way merge of xml lists:
				var combined = new ParatextVersionForUserList();
				// Lists are applied in the order parent, theirs, mine. A later list only replaces
				// an entry when its version is strictly higher, so on equal versions the earlier
				// entry is kept.
				combined.AddRange(parentVersions);
				MergeLists(combined, theirVersions);
				MergeLists(combined, mineVersions);	// Make sure my version number is preferred

				mergeData.Mine.Data = Memento.ToXmlBytes(combined, true, false);
			}

			/// <summary>Add/bump version numbers - don't remove any entries</summary>
			private void MergeLists(ParatextVersionForUserList combinedList, ParatextVersionForUserList otherList)
			{
				foreach(var otherEntry in otherList)
				{
					// An entry is identified by user name and machine name together.
					var existingEntry = combinedList.FirstOrDefault(e =>
						e.UserName == otherEntry.UserName && e.MachineName == otherEntry.MachineName);
					if (existingEntry == null)
						combinedList.Add(otherEntry);
					else if (existingEntry.VersionNbr < otherEntry.VersionNbr)
					{
						// The release fields are copied together with the version number, so they
						// always describe the same entry.
						existingEntry.VersionNbr = otherEntry.VersionNbr;
						existingEntry.LatestTestRelease = otherEntry.LatestTestRelease;
						existingEntry.LatestProductionRelease = otherEntry.LatestProductionRelease;
					}
				}
			}
		}

		private sealed class PluginDataFileClassifier : DefaultProjectFileClassifier
		{
			private readonly PluginDataMergeKeysFile mergeKeysFile;

			public PluginDataFileClassifier(string relFilePath) : base(relFilePath)
			{
				// The merge keys are fetched once, when the classifier is created.
				mergeKeysFile = PluginDataMergeKeysFile.Get();
			}

			public override bool IsProjectFile
			{
				get
				{
					// .bak, .parent and .theirs files should not be "project files"
					string fileExtension = Path.GetExtension(FilePath).ToLowerInvariant();
					// The extension is lowercased first, so ".BAK" is excluded too.
					if (fileExtension.Equals(".bak") || fileExtension.Equals(".parent") || fileExtension.Equals(".theirs"))
						return false;
					return base.IsProjectFile;
				}
			}

			public override ProjectFileType FileType => ProjectFileType.PluginData;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_18",
				"Plugin Data");

			private PluginDataFileMergeInfo MergeInfo
			{
				get
				{
					// FilePath must start with the plugin data folder and separator. That prefix
					// is removed before the merge keys are looked up.
					string path = FilePath.Substring(PluginDataMergeKeysFile.projectPluginDataFolderWithSeparator.Length);
					return mergeKeysFile.GetDataFileMergeInfo(path);
				}
			}

			public override IProjectFileMerger GetMerger()
			{
				// Backup and side files in the plugin folder are copied as plain files, never
				// merged.
				if (!IsProjectFile)
					return new SimpleProjectFileMerger();

				// A merger supplied by the plugin takes precedence. The merge keys file is only
				// used when there is none.
				var pluginMerger = PluginUtils.PluginInfoProvider.GetMerger(FilePath);
				if (pluginMerger != null)
					return pluginMerger;

				var mergeInfo = MergeInfo;
				if (mergeInfo == null)
					throw new MergeUnknownPluginException();
				// One merge level is created per declared level. Element order is kept strictly
				// only when the keys file asks for it.
				return new XmlMerger(mergeInfo.MergeLevels.Select(l => new XmlListMergeInfo(l.Root, l.MergeKey)).ToArray())
				{ ElementMergeOrderRule = mergeInfo.RequiresStrictMergeOrder
					? MergeUtils.MergeOrderRules.Rule1StrictOrder
					: MergeUtils.MergeOrderRules.Rule0MergeElementsWithoutRegardToOrder
				};
			}
		}

		private sealed class PluginMergeKeysFileClassifier : DefaultProjectFileClassifier
		{
			public PluginMergeKeysFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.PluginData;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_19",
				"Plugin Metadata");

			/// <summary>
			/// Element order is ignored when these keys are merged.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/PluginDataMergeKeys", "string/text()"),
				new XmlListMergeInfo("PluginDataMergeInfo", "string/text()"))
				{ ElementMergeOrderRule = MergeUtils.MergeOrderRules.Rule0MergeElementsWithoutRegardToOrder };
		}

		private sealed class ProgressProjectFileClassifier : DefaultProjectFileClassifier
		{
			public ProgressProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Progress;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_20",
				"Project Progress");

			/// <summary>
			/// CompletedChapters entries are keyed by their position among their siblings, so the
			/// same position on both sides counts as the same item.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/ProgressInfo", "name(.)"),
				new XmlListMergeInfo("Stages", "@id"),
				new XmlListMergeInfo("Stage", "concat(name(.), '/', @id)"),
				new XmlListMergeInfo("Task", "concat(name(.), '/', @bookChapter, '/', @book)"),
				new XmlListMergeInfo("Assignments", "@user"),
				new XmlListMergeInfo("Names", "string[1]/text()"),
				new XmlListMergeInfo("Descriptions", "string[1]/text()"),
				new XmlListMergeInfo("Check", "concat(name(.), '/', @book)"),
				new XmlListMergeInfo("BookStatus", "@BookNum"),
				new XmlListMergeInfo("CompletedChapters", "count(./preceding-sibling::*)"))
			{
				ResolveConflict = ResolveConflict,
				PreferDeletesOverChanges = true
			};

			public override void AfterMerge(List<MergeMessage> mergeMessages = null)
			{
				if (ScrText == null)
					return;

				// Discard the cached progress changes
				var progress = ScrText.Progress;
				// Cached progress changes are thrown away so that the project progress reflects
				// the merged file before duplicates are checked.
				progress.CancelChanges();

				if (mergeMessages != null)
				{
					RemoveDuplicateTasks(mergeMessages);
				}
				// A failure while writing the TSV is ignored, so it cannot fail the merge.
				ErrorUtils.IgnoreErrors(
					"Creation of Progress TSV file is optional", progress.WriteTSV);
			}

			private void RemoveDuplicateTasks(List<MergeMessage> mergeMessages)
			{
				// Task ids are tracked across all stages together. The first occurrence, in stage
				// order, is kept, and any later copy is removed from its stage.
				var tasksById = new Dictionary<string, Task>();
				var foundDuplicates = false;
				foreach (var stage in ScrText.Progress.Stages)
				{
					var duplicatedTasks = new List<string>();
					// The task list is copied so that tasks can be removed from the stage while
					// iterating.
					foreach (var task in stage.Tasks.ToList())
					{
						if (!tasksById.ContainsKey(task.Id))
						{
							tasksById.Add(task.Id, task);
						}
						else
						{
							stage.Tasks.Remove(task);
							duplicatedTasks.Add(task.BestName);
						}
					}
					if (duplicatedTasks.Count > 0)
					{
						foundDuplicates = true;
						var message = new SimpleMergeMessage
						{
							Message =
								"Two users edited the plan at the same time and both changed the stage of the following duplicate tasks in stage " +
								stage.BestName + ": " +
								string.Join(", ", duplicatedTasks)
						};
						mergeMessages.Add(message);
					}
				}
				// In the case of duplicates, we are fixing things up after the fact by removing tasks.
				// So we need to write this new progress file out
				if (foundDuplicates)
					Memento.SetXml(ScrText.Progress.Data, DestinationFullFileName);
			}

			private XPathNavigator ResolveConflict(XPathNavigator myRoot, XPathNavigator theirRoot,
				XPathNavigator parentRoot)
			{
				// Book lists at the difficulty and plan levels are merged as book sets, so books
				// added or removed on either side are combined. This only happens when all three
				// versions exist and each has a Books child.
				if (myRoot != null && theirRoot != null && parentRoot != null)
				{
					if (myRoot.Name == "EasiestBooks" || myRoot.Name == "EasyBooks" || myRoot.Name == "ModerateBooks" ||
						myRoot.Name == "DifficultBooks" || myRoot.Name == "PlannedBooks")
					{
						var myNav = myRoot.Clone();
						var theirNav = theirRoot.Clone();
						var parentNav = parentRoot.Clone();
						if (myNav.MoveToChild("Books", "") && theirNav.MoveToChild("Books", "") &&
							parentNav.MoveToChild("Books", ""))
						{
							var parentBooks = new BookSet(parentNav.Value);
							var theirBooks = new BookSet(theirNav.Value);
							var myBooks = new BookSet(myNav.Value);
							var resultBooks = BookSetX.PerformThreeWayMerge(parentBooks, myBooks, theirBooks);
							// The merged set is written into my copy of the Books child, and my
							// root, now holding the merged value, is returned.
							myNav.SetValue(resultBooks.Books);
							return myRoot;
						}
					}
				}

				// When an element existed in the parent but one side removed it, the removal wins
				// and the element is dropped. This matches PreferDeletesOverChanges.
				if (parentRoot != null)
				{
					if (myRoot == null || theirRoot == null)
						return null;
				}

				// Every other conflict takes their version.
				return theirRoot;
			}

			protected override string CasedFileName => "ProjectProgress.xml";
		}

		private sealed class ProgressProjectExtendedFileClassifier : DefaultProjectFileClassifier
		{
			public ProgressProjectExtendedFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Progress;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_21",
				"Extended Project Progress");

			protected override string CasedFileName => "ProjectProgressExt.xml";
		}

		private sealed class ProjectUpdateFileClassifier : DefaultProjectFileClassifier
		{
			public ProjectUpdateFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.ProjectUpdate;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_22",
				"Project Updates");

			/// <summary>
			/// Each applied update is keyed by its text.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/AppliedUpdates", "text()"));

			protected override string CasedFileName => "ProjectUpdates.xml";
		}

		private class ProjectProgressTsvFileClassifier : DefaultProjectFileClassifier
		{
			public ProjectProgressTsvFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			/// <summary>
			/// Merging always keeps my copy of this file.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new TakeMineFileMerger();

			public override string FileTitle => Localizer.Str("ProjectFileClassifier_23",
				"Project Progress TSV");

			public override bool IsProjectFile => true;
		}

		private class TranslationPrioritiesFileClassifier : DefaultProjectFileClassifier
		{
			public TranslationPrioritiesFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override IProjectFileMerger GetMerger() => new TakeMineFileMerger();

			public override string FileTitle => Localizer.Str("ProjectFileClassifier_24",
				"Translation Priorities");

			public override bool IsProjectFile => true;
		}

		private sealed class ProjectBiblicalTermsListProjectFileClassifier : DefaultProjectFileClassifier
		{
			public ProjectBiblicalTermsListProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Terms;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_25",
				"Biblical Terms List");

			/// <summary>
			/// My order of elements is kept. Duplicate keys are left as they are.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/BiblicalTermsList", "@Id"),
				new XmlListMergeInfo("Term", "name(.)"),
				new XmlListMergeInfo("References", "."),
				new XmlListMergeInfo("Verse", "."))
			{
				ElementMergeOrderRule = MergeUtils.MergeOrderRules.Rule2PreferMyOrder,
				ResolveDuplicateKey = (item1, item2) => { }
			};
		}

		private sealed class ProjectUserAccessProjectFileClassifier : DefaultProjectFileClassifier
		{
			public ProjectUserAccessProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.RolesPermissions;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_26",
				"Project Users");

			/// <summary>
			/// Users are keyed by user name. Their sub-elements are keyed by element and name, and
			/// books by id. Each book keys on its own text, and permissions on their type.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/ProjectUserAccess", "@UserName"),
				new XmlListMergeInfo("User", "concat(name(.), '/', @Name)"),
				new XmlListMergeInfo("Books", "@Id"),
				new XmlListMergeInfo("Book", "."),
				new XmlListMergeInfo("Permissions", "@Type"))
			{
				ResolveConflict = ResolveMergeConflict
			};

			private XPathNavigator ResolveMergeConflict(XPathNavigator myRoot, XPathNavigator theirRoot,
				XPathNavigator parentRoot)
			{
				// If their role is Unknown, prefer my role.
				if (theirRoot.Name == "Role" && theirRoot.Value == "Unknown")
					return myRoot;

				return theirRoot;
			}

			protected override string CasedFileName => "ProjectUserAccess.xml";
		}

		private sealed class ProjectSettingsProjectFileClassifier : DefaultProjectFileClassifier
		{
			public ProjectSettingsProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.PropertiesAndSettings;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_27",
				"Properties and Settings");

			/// <summary>
			/// Rank 0 puts the settings file ahead of every other file.
			/// </summary>
			public override int Rank => 0;  // We want this one sent first

			public override IProjectFileMerger GetMerger() => new ProjectSettingsFileMerger();

			protected override string CasedFileName => "Settings.xml";
		}

		private sealed class RubyGlossFileClassifier : DefaultProjectFileClassifier
		{
			public RubyGlossFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.RubyGlosses;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_28",
				"Ruby Glosses");

			/// <summary>
			/// Ruby glosses are keyed by id, and base texts by their text.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/RubyGlosses", "@id"),
				new XmlListMergeInfo("BaseText", "@text"));

			protected override string CasedFileName => "RubyGlosses.xml";
		}

		private sealed class SharedProjectFileClassifier : DefaultProjectFileClassifier
		{
			public SharedProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.SharedFiles;
		}

		private sealed class SpellingStatusProjectFileClassifier : DefaultProjectFileClassifier
		{
			public SpellingStatusProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Spelling;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_29",
				"Spelling Status");

			/// <summary>
			/// Every child of the root element, whatever its name, is keyed by its Word attribute.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/*", "@Word"));

			protected override string CasedFileName => "SpellingStatus.xml";
		}

		private sealed class StudyBibleAdditionsFileClassifier : DefaultProjectFileClassifier
		{
			public StudyBibleAdditionsFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.StudyBibleAdditions;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_30",
				"Study Bible Additions Datafile");

			public override IProjectFileMerger GetMerger() => new StudyBibleAdditionsMerger();

			protected override string CasedFileName => "StudyBibleAdditions.xml";
		}

		private sealed class StudyBibleAdditions2FileClassifier : DefaultProjectFileClassifier
		{
			public StudyBibleAdditions2FileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			/// <summary>
			/// The book number comes from the file name, so Settings must be set before this is
			/// read.
			/// </summary>
			public override int BookNum => Settings.GetBookNumberFromFilename(FilePath);

			public override ProjectFileType FileType => ProjectFileType.StudyBibleAdditionBooks;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Canon.BookNumberToId(BookNum) + " (" +
				CanonX.BookNumberToName(BookNum) + ")";

			public override IProjectFileMerger GetMerger() => new StudyBibleAdditionsMerger();

			/// <summary>
			/// This comparison is case-sensitive, so ".XML" does not count.
			/// </summary>
			public override bool IsProjectFile => Path.GetExtension(FilePath) == ".xml";
		}

		private sealed class StyProjectFileClassifier : VersionedProjectFileClassifier
		{
			public StyProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Stylesheet;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_31",
				"Stylesheet");
		}

		private sealed class SuggestionsProjectFileClassifier : DefaultProjectFileClassifier
		{
			public SuggestionsProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_32",
				"Conflicts");

			/// <summary>
			/// Every child of the root element is keyed by its own text.
			/// </summary>
			public override IProjectFileMerger GetMerger() => new XmlMerger(
				new XmlListMergeInfo("/*", "."));

			protected override string CasedFileName => "Suggestions.xml";
		}

		private sealed class UniqueProjectFileClassifier : DefaultProjectFileClassifier, IProjectFileMerger
		{
			public UniqueProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override IProjectFileMerger GetMerger() => this;

			/// <summary>
			/// The identifier is never merged, so my copy always stays as it is.
			/// </summary>
			public void Merge(IProjectFileMergeData mergeData)
			{
				// The identifier is never merged.
			}

			protected override string CasedFileName => "unique.id";
		}

		private class VersionedProjectFileClassifier : DefaultProjectFileClassifier
		{
			private FileVersion fileVersion;

			protected VersionedProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override FileVersion FileVersion
			{
				get
				{
					// The version is computed once from the text and then cached. Later changes to
					// Data do not update it. While Text is null nothing is cached, so the version
					// is tried again on the next call.
					if (fileVersion == null && Text != null)
						fileVersion = FileVersion.FileVersionFromText(Text);
					return fileVersion;
				}
			}
		}

		private sealed class VrsProjectFileClassifier : VersionedProjectFileClassifier
		{
			public VrsProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Versification;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_33",
				"Versification");
		}

		private sealed class WordAnalysesProjectFileClassifier : DefaultProjectFileClassifier
		{
			public WordAnalysesProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.Lexicon;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_34",
				"Word Analyses");

			public override IProjectFileMerger GetMerger()
			{
				// Analyses are keyed by word, and their entries by lexeme text.
				return new XmlMerger(
					new XmlListMergeInfo("/WordAnalyses", "@Word"),
					new XmlListMergeInfo("Entry", "Lexeme/text()"));
			}

			protected override string CasedFileName => "WordAnalyses.xml";
		}

		private class WordlistProjectFileClassifier : DefaultProjectFileClassifier
		{
			public WordlistProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_35",
				"Wordlist (old)");
		}

		private sealed class XmlResourceProjectFileClassifier : DefaultProjectFileClassifier
		{
			public XmlResourceProjectFileClassifier(string relFilePath) : base(relFilePath)
			{
			}

			public override ProjectFileType FileType => ProjectFileType.XmlResourceProject;

			/// <summary>
			/// Localized title for use with the file - to display to the user.
			/// </summary>
			public override string FileTitle => Localizer.Str("ProjectFileClassifier_36",
				"Project File");

			public override IProjectFileMerger GetMerger() => new SimpleProjectFileMerger();
		}
	}
}
