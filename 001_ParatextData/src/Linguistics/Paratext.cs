/*
 * Builds a word-indexed corpus of a project's canonical verses in English versification and caches
 * it as one binary file per project. CreateCorpus first checks whether a cache file exists and is
 * newer than every present canonical book file, the settings file and the LDML file. If so it
 * tries LoadCorpus; on any miss it parses the books, seals the corpus and hands it to SaveCorpus.
 * SaveCorpus and LoadCorpus share one field-by-field layout headed by corpusFileVersion, so the
 * two must always change together.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NetLoc;
using PtxUtils;
using PtxUtils.Progress;
using SIL.IO;
using SIL.Scripture;

namespace Paratext.Data.Linguistics
{
    /// <summary> Class to map European Scripture routines to Paratext routines. </summary>
    public static class Paratext
    {
        /// <summary>
        /// LoadCorpus returns null when the first string in the file differs from this value, which
        /// makes CreateCorpus rebuild the corpus and overwrite the cache.
        /// </summary>
        private const string corpusFileVersion = "1.96";                // Update the version string when you change what gets serialized

        /// <summary> Create a corpus from the ScrVers.English text of a ScrText. </summary>
        /// <param name="scrText"> Paratext object to make the corpus from. </param>
        /// <returns> The created or deserialized corpus or null. </returns>
        public static Corpus CreateCorpus(ScrText scrText)
        {
            // Uses the shared glossing directory as the cache location.
            return CreateCorpus(scrText, ScrTextCollection.GlossingDirectory);
        }

        /// <summary> Create a corpus from the ScrVers.English text of a ScrText. </summary>
        /// <param name="scrText"> Paratext object to make the corpus from. </param>
        /// <param name="corpusCacheBasePath"> Directory where the cached corpus will be saved. </param>
        /// <returns> The created or deserialized corpus or null. </returns>
        public static Corpus CreateCorpus(ScrText scrText, string corpusCacheBasePath)
        {
            // The cache is keyed by project Guid, so a project with Guid G is cached at the base
            // path as G.dat.
            string path = Path.Combine(corpusCacheBasePath, scrText.Guid + ".dat");

            if (File.Exists(path))
            {
                // Any source file written after this time marks the cache as stale.
                DateTime lastCacheUpdate = File.GetLastWriteTime(path);
                bool hasChanged = false;

                foreach (int bookNum in scrText.Settings.BooksPresentSet.SelectedBookNumbers)
                {
                    if (Canon.IsCanonical(bookNum))
                    {
                        string fileName = scrText.Settings.BookFileName(bookNum);

                        // Books whose file does not exist are ignored here rather than counted as
                        // changes.
                        if (scrText.FileManager.Exists(fileName) && scrText.FileManager.GetLastWriteTime(fileName) > lastCacheUpdate)
                        {
                            hasChanged = true;
                            break;
                        }
                    }
                }

                // Changes to the settings file or the language file also force a rebuild, since
                // the corpus header records the name, language and font taken from the project.
                if (scrText.FileManager.GetLastWriteTime("Settings.xml") > lastCacheUpdate)
                    hasChanged = true;

                if (scrText.FileManager.GetLastWriteTime(scrText.Settings.LdmlFileName) > lastCacheUpdate)
                    hasChanged = true;

                if (!hasChanged)
                {
                    Corpus corpus = LoadCorpus(path);
                    // A null load (version mismatch, truncated or malformed data) falls through to
                    // a full rebuild.
                    if (corpus != null)
                        return corpus;
                }
            }

            var result = new Corpus(scrText.Guid, scrText.Settings.FullName, scrText.DisplayLanguageName,
                scrText.Language.FontName, scrText.Language.FontSize, DateTime.Now);
            CharacterCategorizer breaker = scrText.CharacterCategorizer;
            ScrParser parser = scrText.Parser;

            using  (IProgressSession session = Progress.Mgr.StartTask(0, scrText.Settings.BooksPresentSet.Count, Localizer.Str("Paratext_1", "Loading text...") ))
            {
                foreach (int bookNum in scrText.Settings.BooksPresentSet.SelectedBookNumbers)
                {
                    // Cancellation is checked once per book, before that book is parsed.
                    Progress.Mgr.EndProgressIfCancelled();

                    if (!Canon.IsCanonical(bookNum))
                        continue;

                    // The third argument asks the parser to include empty verses, so they are
                    // added too.
                    foreach (VerseText verse in parser.VerseText(bookNum, 0, true))     // include empty verses
                    {
                        if (verse.VerseRef.ChapterNum < 0)
                            continue;

                        // Verse 0 of any chapter and negative chapters are skipped, so only
                        // numbered verses enter the corpus.
                        if (verse.VerseRef.VerseNum <= 0)
                            continue; // skip 0:0

                        // Word offsets are computed once per verse and are relative to that
                        // verse's text.
                        StringRange[] wordRanges = breaker.FindWords(verse.Text).Select(wpr => new StringRange(wpr.Offset, wpr.WordLength)).ToArray();

                        // A verse bridge such as 3-4 yields one entry per verse, each with the
                        // same text and word ranges, stored under its English-versification
                        // reference string.
                        foreach (SIL.Scripture.VerseRef vRef in verse.VerseRef.AllVerses(false))
                        {
                            if (vRef.Versification != ScrVers.English)
                                vRef.ChangeVersification(ScrVers.English);
                            vRef.Simplify();
                            result.AddVerse(vRef.ToString(), verse.Text, wordRanges);
                        }
                    }

                    session.Incr();
                }
            }

            result.Seal();
            // The corpus is saved in the same sealed state that LoadCorpus reproduces after
            // reading.
            SaveCorpus(result, path);
            return result;
        }

        static void SaveCorpus(Corpus corp, string path)
        {
            BinaryWriter writer = null;

            // Ensure that directory exists
            string dirname = Path.GetDirectoryName(path);
            // Creates the cache directory on first use.
            if (!Directory.Exists(dirname))
                Directory.CreateDirectory(dirname);

            try
            {
                // Writing goes to a side file so that a failure midway leaves any existing cache
                // at path untouched.
                writer = new BinaryWriter(new FlushingStream(path + ".new"));

                // Any changes to the structure should result in a change to the file version
                writer.Write(corpusFileVersion);
                // The order of these writes must match the reads in LoadCorpus exactly; font size
                // is read back with ReadSingle and the modified time as Int64 ticks.
                writer.Write(corp.Id.ToString());
                writer.Write(corp.Name);
                writer.Write(corp.LocalizedLanguage);
                writer.Write(corp.FontName);
                writer.Write(corp.FontSize);
                writer.Write(corp.LastModified.Ticks);
                writer.Write(corp.Verses.Count);

                using (IProgressSession session = Progress.Mgr.StartTask(0, corp.Verses.Count, Localizer.Str("Paratext_2", "Caching text...") ))
                {
                    foreach (Verse verse in corp.Verses)
                    {
                        session.Incr();
                        // Each verse is stored as its reference, its text, the word-range count,
                        // then one pair of Int32 values (Index, Length) per range.
                        writer.Write(verse.VerseRef);
                        writer.Write(verse.Text);
                        writer.Write((System.Int16)verse.WordRanges.Length);
                        foreach (StringRange range in verse.WordRanges)
                        {
                            writer.Write(range.Index);
                            writer.Write(range.Length);
                        }
                    }
                }

                // Closed before the move, because the rename needs the finished file released.
                writer.Close();
                // Cleared so the finally block does not close the writer a second time.
                writer = null;

                // The old cache is deleted only after the new file is complete; the side file then
                // takes its name.
                if (File.Exists(path))
                    RobustFile.Delete(path);
                RobustFile.Move(path + ".new", path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Trace.TraceError("Failed to serialize. Reason: " + e.Message);
                // IO and access failures are logged only, so CreateCorpus still returns the
                // corpus, uncached.
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        static Corpus LoadCorpus(string path)
        {
            if (!File.Exists(path))
                return null;

            // Opened outside the try, so a failure to open propagates to the caller; once open,
            // the finally block closes it on every path, including the early return on a version
            // mismatch.
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);

            try
            {
                BinaryReader reader = new BinaryReader(fileStream);

                // Any changes to the structure should result in a change to the file version
                if (!reader.ReadString().Equals(corpusFileVersion))
                    return null;

                HexId id = HexId.FromStr(reader.ReadString());
                string name = reader.ReadString();
                string lang = reader.ReadString();
                string fontname = reader.ReadString();
                float fontsize = reader.ReadSingle();
                DateTime lastmod = new DateTime(reader.ReadInt64());
                var result = new Corpus(id, name, lang, fontname, fontsize, lastmod);

                int versecount = reader.ReadInt32();
                using (IProgressSession session = Progress.Mgr.StartTask(0, versecount, Localizer.Str("Paratext_3", "Loading cached text...")))
                {
                    for (int i = 0; i < versecount; ++i)
                    {
                        session.Incr();
                        string v = reader.ReadString();
                        string t = reader.ReadString();
                        int r = reader.ReadUInt16();
                        var ranges = new StringRange[r];

                        for (int j = 0; j < r; ++j)
                        {
                            ranges[j].Index = reader.ReadInt32();
                            ranges[j].Length = reader.ReadInt32();
                        }

                        result.AddVerse(v, t, ranges);
                    }
                }

                // Sealed just as after a fresh build, before being returned to CreateCorpus.
                result.Seal();
                return result;
            }
            catch (EndOfStreamException e)
            {
                // Truncated files, read errors and format errors all return null so the caller
                // rebuilds; other exception types propagate.
                Trace.TraceWarning("Failed to deserialize. Reason: " + e.Message);
                return null;
            }
            catch (IOException e)
            {
                Trace.TraceWarning("Failed to deserialize. Reason: " + e.Message);
                return null;
            }
            catch (FormatException e)
            {
                Trace.TraceWarning("Failed to deserialize. Reason: " + e.Message);
                return null;
            }
            finally
            {
                fileStream.Close();
            }
        }
    }
}
