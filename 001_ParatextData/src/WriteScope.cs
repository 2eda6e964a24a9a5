/*
 * Models a write scope as a path of string parts and decides whether two scopes conflict, which is
 * the test the lock manager applies before granting, moving or notifying about a lock. A ScrText
 * passed among the parts becomes its Guid text and is also kept as the scope's project.
 * Containment means one path is a prefix of the other, and overlap means containment either way.
 * The static factories build the fixed layouts (projects/<guid>/data/books/<book>/<chapter>,
 * data/files, hg, settings/files), and BookNum, ChapterNum and ToTextChanged rely on those
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data
{
    public sealed class WriteScope
    {
        private readonly string[] path;
        private readonly ScrText project;

        /// <summary>
        /// Parts are read until the first null, so a null book drops the chapter after it as well.
        /// If several ScrText parts are given, the last one becomes the project.
        /// </summary>
        public WriteScope(params object[] paths)
        {
            List<string> pathList = new List<string>();
            foreach (object path in paths)
            {
                if (path == null)
                    break;
                if (path is ScrText text)
                {
                    project = text;
                    pathList.Add(project.Guid?.ToString());
                }
                else
                    pathList.Add(path.ToString());
            }
            this.path = pathList.ToArray();
        }

        /// <summary>
        /// Sets the project directly, so SmallestCommonContainer can keep it even though its parts
        /// are already plain strings.
        /// </summary>
        private WriteScope(ScrText project, params object[] paths)
            : this(paths)
        {
            this.project = project;
        }

        public string LastPathPart => path[path.Length - 1];

        /// <summary>
        /// Prefix test: projects/G contains projects/G/data/books/GEN but not projects/H. Equal
        /// paths contain each other, and an empty path contains every scope.
        /// </summary>
        public bool Contains(WriteScope scope)
        {
            if (scope.path.Length < path.Length)
                return false;

            for (int i = 0; i < path.Length; i++)
            {
                if (scope.path[i] != path[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Sibling scopes such as projects/G/data/files and projects/G/data/books do not overlap,
        /// so locks on them can be held at the same time.
        /// </summary>
        public bool Overlaps(WriteScope scope)
        {
            return Contains(scope) || scope.Contains(this);
        }

        /// <summary>
        /// Builds a chapter-level scope, so a scope for the whole project, the book or that chapter
        /// all count as containing the verse.
        /// </summary>
        public bool ContainsVerse(ScrText scrText, VerseRef verseRef)
        {
            WriteScope verseRefScope = ProjectText(scrText, verseRef.BookNum, verseRef.ChapterNum);
            return verseRefScope.Overlaps(this);
        }

        /// <summary>
        /// Compares the project by reference. A scope that ends at "books" matches any range, and a
        /// book-level scope compares only book numbers. For example, GEN 3 gives
        /// GetBBBCCCVVV(1,3,0)/1000 = 1003, while a range from GEN 1:1 to GEN 2:5 gives 1001..1002,
        /// so the result is false.
        /// </summary>
        public bool OverlapsVerseRange(ScrText scrText, VerseRef startRef, VerseRef endRef)
        {
            if (Project != scrText)
                return false;

            int indexBooks = Array.IndexOf(path, "books");
            if (indexBooks == -1)
                return false;

            if (path.Length > indexBooks + 1)
            {
                int bookNum = Canon.BookIdToNumber(path[indexBooks + 1]);
                if (bookNum < startRef.BookNum || bookNum > endRef.BookNum)
                    return false;

                if (path.Length > indexBooks + 2)
                {
                    if (!int.TryParse(path[indexBooks + 2], out int chapter))
                        return false;

                    int bookChapter = VerseRef.GetBBBCCCVVV(bookNum, chapter, 0) / 1000;
                    int startBookChapter = startRef.BBBCCCVVV / 1000;
                    int endBookChapter = endRef.BBBCCCVVV / 1000;
                    if (bookChapter < startBookChapter || bookChapter > endBookChapter)
                        return false;
                }
            }

            return true;
        }

        public bool ContainsEntireProject()
        {
            return path.Length == 0 || (path.Length <= 2 && path[0] == "projects");
        }

        /// <summary>
        /// path[2] is read only when there are exactly three parts starting with "projects",
        /// because shorter "projects" paths already passed the second test.
        /// </summary>
        public bool ContainsEntireProjectData()
        {
            return path.Length == 0 ||
                (path.Length <= 2 && path[0] == "projects")
                || (path.Length <= 3 && path[0] == "projects" && path[2] == "data");
        }

        public static WriteScope AllProjects()
        {
            return new WriteScope("projects");
        }

        public static WriteScope EntireProject(ScrText scrText)
        {
            return new WriteScope("projects", scrText);
        }

        public static WriteScope ProjectData(ScrText scrText)
        {
            return new WriteScope("projects", scrText, "data");
        }

        /// <summary>
        /// Splits on both separators, so "a\\b.xml" and "a/b.xml" give equal scopes.
        /// </summary>
        public static WriteScope ProjectFile(ScrText scrText, string relativePath)
        {
            var pathlist = new List<object> { "projects", scrText, "data", "files" };
            pathlist.AddRange(relativePath.Split('/', '\\'));
            return new WriteScope(pathlist.ToArray());
        }

        public static WriteScope ProjectFiles(ScrText scrText)
        {
            return new WriteScope("projects", scrText, "data", "files");
        }

        public static WriteScope AllSettingsFiles() {
            return new WriteScope("settings", "files");
        }

        public static WriteScope SettingsFile(string relativePath) {
            var pathlist = new List<string> { "settings", "files" };
            pathlist.AddRange(relativePath.Split('/', '\\'));
            return new WriteScope(pathlist.ToArray());
        }

        public static WriteScope ProjectRepository(ScrText scrText)
        {
            return new WriteScope("projects", scrText, "hg");
        }

        /// <summary>
        /// A chapter without a book is refused because the null book would end the path in the
        /// constructor and silently drop the chapter. ProjectText(s, 40, 5) gives
        /// projects/&lt;guid&gt;/data/books/MAT/5.
        /// </summary>
        public static WriteScope ProjectText(ScrText scrText, int bookNum = 0, int chapterNum = 0)
        {
            if (chapterNum != 0 && bookNum == 0)
                throw new ArgumentException("chapterNum can not be specified if book is not specified");

            return new WriteScope("projects", scrText, "data", "books",
                bookNum != 0 ? Canon.BookNumberToId(bookNum) : null,
                chapterNum != 0 ? chapterNum.ToString() : null);
        }

        public static bool Overlaps(WriteScope scope1, WriteScope scope2)
        {
            return scope1 != null && scope2 != null && scope1.Overlaps(scope2);
        }

        /// <summary>
        /// A whole-project scope also overlaps and yields book 0 and chapter 0. VerifyTextLock
        /// throws if the lock is inactive or does not contain the text scope.
        /// </summary>
        public TextChangedEventArgs ToTextChanged(WriteLock writeLock)
        {
            if (project == null || !Overlaps(ProjectText(project)))
                return null;

            string bookId = path.Length > 4 ? path[4] : null;
            string chapterId = path.Length > 5 ? path[5] : null;
            int bookNum = bookId != null ? Canon.BookIdToNumber(bookId) : 0;
            int chapterNum = chapterId != null ? int.Parse(chapterId) : 0;

            writeLock.VerifyTextLock(project, bookNum, chapterNum);

            return new TextChangedEventArgs(project, bookNum, chapterNum, writeLock);
        }

        public ScrText Project
        {
            get { return project; }
        }

        public int BookNum
        {
            get
            {
                // Part 3 must be "books", which keeps files or hg paths from being parsed as a
                // book.
                if (path.Length < 5) return 0;
                if (path[3] != "books")
                    return 0;
                return Canon.BookIdToNumber(path[4]);
            }
        }

        public int ChapterNum
        {
            get
            {
                if (path.Length < 6) return 0;
                if (path[3] != "books")
                    return 0;
                return int.Parse(path[5]);
            }
        }

        /// <summary>
        /// Only the parts are compared, not the project reference.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is WriteScope
                && ((WriteScope)obj).path.SequenceEqual(path));
        }

        public override int GetHashCode()
        {
            // XOR ignores order, so a/b and b/a share a hash, and Equals tells them apart.
            return path.Aggregate(0, (current, p) => current ^ p.GetHashCode());
        }

        public override string ToString()
        {
            return string.Join("/", path);
        }

        /// <summary>
        /// Longest common prefix: projects/G/data/books/GEN and projects/G/data/files give
        /// projects/G/data. The project is kept only when both scopes share the same one.
        /// </summary>
        public static WriteScope SmallestCommonContainer(WriteScope scope1, WriteScope scope2)
        {
            int maxLength = Math.Min(scope1.path.Length, scope2.path.Length);
            int common;
            for (common = 0; common < maxLength && scope1.path[common] == scope2.path[common]; common++) { }

            return new WriteScope(scope1.project == scope2.project ? scope1.project : null,
                scope1.path.Take(common).ToArray());
        }
    }
}
