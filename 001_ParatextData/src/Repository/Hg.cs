/*
 * Wraps the Mercurial command-line tool so callers can init, clone, commit, merge, bundle, push,
 * pull and query repositories by passing a repository path and getting parsed results back. Every
 * public operation builds an hg argument string and sends it through RunCommand, which adds
 * recovery and retry before calling RunCommandInternal. RunCommandInternal either talks to a
 * per-thread command server or starts a new hg process, with the same global options and
 * merge-tool configuration appended. ThrowExceptionForExitCodeFails maps failing exit codes to
 * typed exceptions by matching stderr text. The install paths, options, host fingerprints and
 * version cache are static, so every instance shares whatever the last constructor and
 * AddHostFingerprint calls set. Log-style output is read through a style file and deserialized as
 * revision XML.
 */
using NetLoc;
using Paratext.Data.Repository.CommandClient;
using PtxUtils;
using PtxUtils.Progress;
using PtxUtils.XamarinUtils;
using SIL.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.Repository;

namespace Paratext.Data.Repository
{
    /// <summary>
    /// Implements access to Mercurial functionality.
    /// </summary>
    [Preserve]
    public class Hg
    {
        /// <summary>
        /// Factory for the process runner used by RunCommandInternalProcess; it takes the install
        /// path, the repository and the merge script path, and can be replaced to substitute a
        /// different runner.
        /// </summary>
        public static Func<string, string, string, HgExeRunner> DefaultRunnerCreationFunc = (installPathArg, repositoryArg, mergePathArg) => new HgExeRunner(installPathArg, repositoryArg, mergePathArg);

        /// <summary>
        /// IsRepository treats a folder as a repository only when this subfolder exists inside it.
        /// </summary>
        private const string hgDirectoryName = ".hg";
        /// <summary>
        /// Name of the subfolder, under the settings or app data folder, where temporary message,
        /// bundle and cat files are written.
        /// </summary>
        public const  string temporyFileFolder = "Temp Files";

        #region Construction, Intialization and Private Variables

        /// <summary>
        /// Initialize the startup configuration information for Hg.
        /// </summary>
        /// <remarks>
        /// If Mercurial is not installed, the static configuration will not be
        /// setup to be functional.  An exception will be thrown when operations
        /// against Mercurial are performed.
        /// </remarks>
        static Hg()
        {
            // Default is assigned only when both hg and the merge script exist; otherwise it stays
            // null and later calls through Default fail.
            string hgPath = GetHgPath();
            if (!File.Exists(hgPath))
                return;

            string mergePath = GetParatextMergePath();
            if (!File.Exists(mergePath))
                return;

            // Folder that holds revisionStyle.sty, the style file used by every log-like command.
            string stylePath = Path.Combine(
                ParatextInfo.BaseFolder,
                "Repository", "HgResources", "Mercurial");

            Default = new Hg(hgPath, mergePath, stylePath);
        }

        /// <summary>
        /// The merge script lives in the HgResources folder under the base folder; the constructor
        /// also derives the changedChapter extension path from its directory.
        /// </summary>
        private static string GetParatextMergePath()
        {
            return Path.Combine(
                ParatextInfo.BaseFolder,
                "Repository", "HgResources", "ParatextMerge.py");
        }

        /// <summary>
        /// Returns the temp folder, creating it on each access if it has been removed, so callers
        /// can write into it straight away.
        /// </summary>
        public static string TemporaryFolder
        {
            get
            {
                // Get the path to temp hg files in the ScrTextCollection.SettingsDirectory
                string tempFolder = Path.Combine(ScrTextCollection.SettingsDirectory ?? ParatextInfo.AppDataFolder, TemporyFileFolder);
                if (!Directory.Exists(tempFolder))
                    Directory.CreateDirectory(tempFolder);
                return tempFolder;
            }
        }

        /// <summary>
        /// On non-Windows platforms a fixed system path is returned, with no check that the file
        /// exists.
        /// </summary>
        public static string GetHgPath()
        {
            // On Unix-like operating systems (Android, iOS), check for Mercurial at /usr/bin/hg
            if (!Platform.IsWindows)
                return "/usr/bin/hg";

            return Path.Combine(
                ParatextInfo.BaseFolder,
                "Repository", "HgResources", "Mercurial", "hg.exe");
        }

        /// <summary>
        /// Runs "hg version" and pulls the version number out of the banner text; it is called only
        /// through the cached HgVersion property.
        /// </summary>
        internal string GetVersion()
        {
            HgResult getVersionResult = RunCommandInternal("", "version", true);
            if (getVersionResult.ErrorCode != 0)
                throw new HgException("hg version error: " + getVersionResult.StdErr);
            var stdout = getVersionResult.StdOut;
            // Guards the Split below, which needs at least one "(version " for index 1 to exist.
            if (!stdout.Contains("(version "))
                throw new HgException("hg version format error:" + getVersionResult.StdOut);
            // Get the characters between the last two occurences of the strings
            // (Output contains mention of "(version" earlier)
            var hgVersionInfo = stdout.Split(new string[] { "(version ", ")" }, 3, StringSplitOptions.None);
            // Then only take the characters before the first "+" if any
            return hgVersionInfo[1].Split(new string[] { "+" }, 2, StringSplitOptions.None)[0];
        }

        /// <summary>
        /// Useful only for subclass
        /// </summary>
        protected Hg()
        { }

        /// <summary>
        /// Initialize the Hg object.
        /// </summary>
        public Hg(string installPath, string mergePath, string pathToStyle)
        {
            // These are static fields, so constructing any Hg replaces the paths used by every
            // instance, including Default.
            Hg.installPath = installPath;
            Hg.pathToStyle = pathToStyle;
            Hg.mergePath = mergePath;
            // The changedChapter extension script must sit beside the merge script; it is loaded
            // through globalOptions.
            changedChapterPath = Path.Combine(Path.GetDirectoryName(mergePath), "changedChapter.py");

            // The static paths are assigned before these checks, so a failed construction still
            // leaves them changed.
            if (!File.Exists(installPath))
                throw new HgException("Mercurial not installed");

            if (!File.Exists(mergePath))
                throw new HgException("Merge not installed");

            // These config options override any global or repository conifiguration settings and
            // set up the custom merge processor of Mercurial that we use in Paratext.
            globalOptions = string.Format(
                "-y" +
                " --encoding utf-8" +
                " --traceback" +

                //This causes HGRC files to have the windows file format (crlf versus lf)
                //and works around the bundling bug that is lost with 1.0
                " --config format.dotencode=0" +

                " --config \"extensions.changedChapter={0}\" ", changedChapterPath);
        }

        #endregion

        #region static variables

        /// <summary>
        /// Null when the static constructor found hg or the merge script missing.
        /// </summary>
        public static Hg Default;
        private static string installPath;
        private static string pathToStyle;
        private static string mergePath;
        private static string globalOptions;
        private static string changedChapterPath;
        /// <summary>
        /// Cached version string, shared by all threads, filled on first use of HgVersion.
        /// </summary>
        private static string _hgVersion;

        /// <summary>
        /// Thread-static, so each thread chooses separately between pipe and process mode, and a
        /// new thread starts in process mode.
        /// </summary>
        [ThreadStatic]
        private static bool _invokeHgViaPipe;
        /// <summary>
        /// Pipe mode is never enabled on Android or iOS.
        /// </summary>
        private static readonly bool PlatformSupportsPipeMode = !Platform.IsAndroid && !Platform.IsIos;
        /// <summary>
        /// Each thread owns its own command server client, created lazily in
        /// RunCommandInternalPipe.
        /// </summary>
        [ThreadStatic]
        private static CommandClient.CommandClient _client;

        /// <summary>
        /// Maps a bare host name to its fingerprint; every entry is added as a --config
        /// hostfingerprints option on each command.
        /// </summary>
        private static readonly Dictionary<string, string> hostfingerprints = new Dictionary<string, string>();
        /// <summary>
        /// Built once and reused for every ParseRevisions call.
        /// </summary>
        private static readonly XmlSerializer revSerializer = Memento.CreateXmlSerializer(typeof(HgRevisionList));

        public static bool DoCommandTrace = false;
        public static readonly BooleanSwitch ExhaustiveDebugging = new BooleanSwitch("MercurialExhaustiveDebugging", "Enable to debug Mercurial calls");

        /// <summary>
        /// Repository paths on which "branch default" has already been run in this process;
        /// compared by exact string.
        /// </summary>
        private static readonly List<string> defaultBranchFixDone = new List<string>();

        /// <summary>
        /// Used by both Init and Clone so new repositories get zlib revlog compression and
        /// share-safe turned off.
        /// </summary>
        public const string InitFlags = "--config format.revlog-compression=zlib --config format.use-share-safe=0";

        /// <summary>
        /// Groups: 1 date, 2 hours:minutes, 3 optional seconds, 4 signed offset hours, 5 offset
        /// minutes; the colons before seconds and offset minutes and the plus sign are optional.
        /// </summary>
        private static readonly Regex isodateRE = new Regex(@"\s*(\d\d\d\d-\d\d-\d\d)\s+(\d\d:\d\d):?(\d\d)?\s+\+?(-?\d\d):?(\d\d)\s*", RegexOptions.Compiled);
        /// <summary>
        /// Group 1 is the sortable date-time and group 2 the signed offset, with an optional
        /// leading plus.
        /// </summary>
        private static readonly Regex rfc3339dateRE = new Regex(@"\s*(\d\d\d\d-\d\d-\d\dT\d\d:\d\d:\d\d)\+?(-?\d\d:\d\d)\s*", RegexOptions.Compiled);

        #endregion

        #region Properties

        private static string DebugFlags
        {
            // When DoCommandTrace is set, bundle, unbundle, push, pull and merge get verbose debug
            // output; the trailing space keeps the next argument separate.
            get { return DoCommandTrace ? "-v --debug " : ""; }
        }

        private string MercurialStyleFile
        {
            // Style file that makes log, parents, heads and similar commands print revision XML
            // elements for ParseRevisions.
            get { return Path.Combine(pathToStyle, "revisionStyle.sty"); }
        }

        /// <summary>
        /// True to send commands to a running Mercurial command server instead of starting a new process.
        /// </summary>
        public static bool InvokeHgViaPipe
        {
            // Reflects only the calling thread's setting.
            get { return _invokeHgViaPipe; }
            set
            {
                // Turning pipe mode off, or asking for it where unsupported, also disposes this
                // thread's client so no server process is left running.
                if (!value || !PlatformSupportsPipeMode)
                {
                    _invokeHgViaPipe = false;
                    _client?.Dispose();
                    _client = null;
                    return;
                }

                // The command server requires Mercurial 3 or later
                if (HgMajorVersion >= 3)
                    _invokeHgViaPipe = true;
            }
        }

        public static string HgVersion
        {
            // Lazily runs GetVersion once and reuses the result for the rest of the process.
            get { return _hgVersion ?? (_hgVersion = Default.GetVersion()); }
        }

        public static int HgMajorVersion
        {
            // Takes the text before the first dot, e.g. "3.5" gives 3; int.Parse throws if that
            // text is not a number.
            get { return int.Parse(HgVersion.Split('.')[0]); }
        }

        public static int HgMinorVersion
        {
            // Takes the text between the first and second dot, e.g. "3.5" gives 5; throws if there
            // is no second part.
            get { return int.Parse(HgVersion.Split('.')[1]); }
        }

        public static string TemporyFileFolder
        {
            get { return temporyFileFolder; }
        }

        #endregion

        #region Public methods

        public void AddHostFingerprint(string server, string fingerprint)
        {
            if (server.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                server = server.Substring(8);

            int slashIndex = server.IndexOf('/');
            // A slash at index 0 is left alone, so only text after a non-empty host is cut off.
            if (slashIndex > 0)
                server = server.Substring(0, slashIndex);

            // A repeated host overwrites its earlier fingerprint.
            hostfingerprints[server] = fingerprint;
        }

        public void Clone(string sourceRepository, string newRepository)
        {
            // The clone runs with the new repository as the -R target and applies InitFlags so the
            // clone is created with the same format options as Init.
            RunCommand(newRepository, string.Format("clone {2} \"{0}\" \"{1}\"", sourceRepository, newRepository, InitFlags));
        }

        public void Add(string repository, params string[] relativeFilePaths)
        {
            RunCommand(repository, string.Format("add {0}", QuotePaths(relativeFilePaths)));
        }

        public void Remove(string repository, params string[] relativeFilePaths)
        {
            // -A also records files already deleted from disk, and -f removes files even if
            // modified.
            RunCommand(repository, string.Format("remove -Af {0}", QuotePaths(relativeFilePaths)));
        }

        /// <summary>
        /// Wraps each path in double quotes and joins them with single spaces; an empty list gives
        /// an empty string, so the command then runs with no file arguments.
        /// </summary>
        private static string QuotePaths(IEnumerable<string> paths)
        {
            StringBuilder quoted = new StringBuilder();
            foreach (string path in paths)
            {
                if (quoted.Length > 0)
                    quoted.Append(" ");
                quoted.AppendFormat("\"{0}\"", path);
            }
            return quoted.ToString();
        }

        /// <summary>
        /// Commits the working directory. Returns false if there was nothing to commit.
        /// </summary>
        public virtual bool Commit(string repository, string username, string message, DateTimeOffset date = default(DateTimeOffset))
        {
            // The message goes through a UTF-8 temp file and --logfile, so its text never has to
            // be quoted on the command line.
            string messageFile = GetTempFileName();
            try
            {
                RobustFile.WriteAllBytes(messageFile, Encoding.UTF8.GetBytes(message));
                // Makes sure the working directory is on the default branch before the first
                // commit in this repository.
                UpdateBranch(repository);

                string dateArg = string.Empty;
                // The default value means no date was given, so hg uses the current time.
                if (date != default(DateTimeOffset))
                {
                    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // Seconds since the Unix epoch with offset 0 is hg's internal date form, e.g.
                    // a date 90 seconds after the epoch gives --date "90 0".
                    long seconds = Convert.ToInt64((date.UtcDateTime - epoch).TotalSeconds);
                    dateArg = string.Format("--date \"{0} {1}\"", seconds, 0);
                }

                HgResult result = RunCommand(repository, string.Format("commit -u \"{0}\" --logfile \"{1}\" {2}", username, messageFile, dateArg));
                // When the commit output mentions hg status, statuses for the whole working
                // directory are fetched and the result discarded.
                if (result.StdOut.Contains("hg status"))
                    GetStatuses(repository, null, null);
                // hg prints "nothing changed" rather than failing when there is nothing to commit,
                // and that is what makes this return false.
                return !result.StdOut.Contains("nothing changed");
            }
            catch (HgCommandException e)
            {
                // Leftover merge conflicts block the commit, so every file is marked resolved and
                // the commit is retried once, without the date argument.
                if (e.StdErr.Contains("hg resolve") || e.StdErr.Contains("unresolved merge conflicts"))
                {
                    RunCommand(repository, "resolve -a -m");
                    HgResult retryResult = RunCommand(repository, string.Format("commit -u \"{0}\" --logfile \"{1}\"", username, messageFile));
                    return !retryResult.StdOut.Contains("nothing changed");
                }

                // hg rejects dates outside 32 bits; the commit is retried with the default date so
                // hg uses the current time instead, with a fresh message file.
                if (e.StdErr.Contains("date exceeds 32 bits"))
                    return Commit(repository, username, message);

                throw;
            }
            finally
            {
                // Runs on success, retry and rethrow alike, so no message file is left behind.
                RobustFile.Delete(messageFile);
            }
        }

        private void UpdateBranch(string repository)
        {
            // Only the first call per repository path runs the command; later calls return at
            // once.
            if (defaultBranchFixDone.Contains(repository))
                return;

            RunCommand(repository, "branch default");
            defaultBranchFixDone.Add(repository);
        }

        public void Update(string repository)
        {
            UpdateBranch(repository);
            // -C discards uncommitted changes in the working directory.
            RunCommand(repository, "update -C");
        }

        public void Update(string repository, string rev)
        {
            UpdateBranch(repository);
            // Same as Update but moves the working directory to rev.
            RunCommand(repository, string.Format("update -C -r {0}", rev));
        }

        /// <summary>
        /// Writes a bundle of changesets not reachable from the given base heads into a temp file
        /// and returns its bytes; with no heads every changeset is bundled.
        /// </summary>
        private byte[] Bundle(string repository, string[] heads, string destination, bool useAdvandedFormat = false)
        {
            string bundleFile = GetTempFileName();
            try
            {
                StringBuilder cmd = new StringBuilder();
                cmd.AppendFormat("bundle {0}", DebugFlags);
                foreach (string head in heads)
                    cmd.AppendFormat("--base \"{0}\" ", head);

                if (heads.Length == 0)
                    cmd.Append("--all ");

                if (destination != null)
                    cmd.AppendFormat("--rev \"{0}\" ", destination);

                // The advanced format is zstd-v2; otherwise hg 3.5 or later gets v1 explicitly,
                // e.g. 3.4 adds no --type and 3.5 adds --type v1.
                if (useAdvandedFormat)
                    cmd.Append("--type zstd-v2 ");
                else if (HgMajorVersion > 3 || (HgMajorVersion == 3 && HgMinorVersion >= 5))
                    cmd.Append("--type v1 ");

                cmd.AppendFormat("\"{0}\"", bundleFile);

                // Exit code 1 means there were no changes to bundle
                if (RunCommand(repository, cmd.ToString()).ErrorCode == 1)
                    return new byte[0];

                return RobustFile.ReadAllBytes(bundleFile);
            }
            finally
            {
                RobustFile.Delete(bundleFile);
            }
        }

        public byte[] Bundle(string repository, params string[] heads)
        {
            // The public overload always uses the zstd-v2 format and no destination revision.
            return Bundle(repository, heads, null, true);
        }

        public byte[] DestinationBundle(string repository, string baseRev, string destRev)
        {
            // Bundles the changesets from baseRev up to destRev in the older format.
            return Bundle(repository, new[] { baseRev }, destRev, false);
        }

        public void Unbundle(string repository, string bundleFile)
        {
            // -u updates the working directory after applying the bundle.
            RunCommand(repository, string.Format("unbundle {0} -u \"{1}\"", DebugFlags, bundleFile));
        }

        public void Push(string repository, string uri)
        {
            RunCommand(repository, string.Format("push {0}\"{1}\"", DebugFlags, uri));
        }

        public void Pull(string repository, string uri, int endingRevNbr = 0)
        {
            // A positive endingRevNbr limits the pull to that revision and its ancestors; zero or
            // less pulls everything.
            string revArg = endingRevNbr > 0 ? "-r " + endingRevNbr + " " : "";
            RunCommand(repository, string.Format("pull {0}{1}\"{2}\"", DebugFlags, revArg, uri));
        }

        /// <summary>
        /// Pulls the bundle into the repository, optionally returning the ids of the incoming revisions.
        /// </summary>
        public string[] Pull(string repository, byte[] bundle, bool wantRevisions = false)
        {
            string bundleFile = GetTempFileName();
            string[] revisions = null;
            try
            {
                RobustFile.WriteAllBytes(bundleFile, bundle);
                // Incoming ids have to be listed before the pull, since afterwards nothing in the
                // bundle would still be incoming.
                if (wantRevisions)
                {
                    revisions = RunCommand(repository, "incoming -q \"" + bundleFile + "\" --template \"{node} \"")
                        .StdOut.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                }
                // The file path is passed to the uri overload, so a local bundle file is pulled
                // like a remote source.
                Pull(repository, bundleFile, 0);
                return revisions;
            }
            finally
            {
                RobustFile.Delete(bundleFile);
            }
        }

        public string[] GetBaseRevisions(string repository, string remoteRepository)
        {
            // Lists the heads of the changesets that are not outgoing to the remote, i.e. the
            // common ones, which fit Bundle's base heads.
            return RunCommand(repository, string.Format("log -r \"heads(!outgoing('{0}'))\" --template \"{{node}} \"", remoteRepository))
                .StdOut.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public string[] GetOutogingRevisions(string sourceRepository, string destinationRepository)
        {
            // The path sits inside a single-quoted revset string where a backslash escapes, so
            // each one is doubled.
            destinationRepository = destinationRepository.Replace("\\", "\\\\");
            string cmd = string.Format("log -r \"outgoing('{0}')\" --template \"{{node}} \"", destinationRepository);
            return RunCommand(sourceRepository, cmd).StdOut.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Verifies the repository. Returns null if it is valid, otherwise the output of the verify command.
        /// </summary>
        public string Verify(string repository)
        {
            // Runs without RunCommand's recovery layer, so failures come back in the result unless
            // the exit code is 255 or negative, in which case an exception is thrown.
            HgResult result = RunCommandInternal(repository, "verify", true);
            if (ShouldRunRecover(result.StdErr))
            {
                // Recover errors are ignored and verify always runs again, so the returned text
                // reflects the state after the attempt.
                ErrorUtils.IgnoreErrors("Running recover command is not critical",
                    () => RunCommandInternal(repository, "recover", true), true);
                result = RunCommandInternal(repository, "verify", true);
            }

            if (result.ErrorCode == 0)
                return null;
            return result.StdOut + result.StdErr;
        }

        private static bool ShouldRunRecover(string errorMessage)
        {
            // Matches both forms of hg's hint that an interrupted transaction needs recovery.
            return errorMessage.Contains("run 'hg recover'") || errorMessage.Contains("run hg recover");
        }

        public virtual bool IsRepository(string repository)
        {
            return Directory.Exists(Path.Combine(repository, hgDirectoryName));
        }

        public void AddRemove(string repository)
        {
            RunCommand(repository, "addremove");
        }

        /// <summary>
        /// Tries to handle a failed merge from its output; returns true when it acted and false
        /// when the caller should treat the failure as unhandled.
        /// </summary>
        private bool ResolveMergeConflict(string repository, string stdout, string stderr, string rev)
        {
            if (stderr.Contains("unresolved merge conflicts") ||
                stdout.Contains("use (c)hanged version, (d)elete, or leave (u)nresolved? u") ||
                stdout.Contains("use (c)hanged version, leave (d)eleted, or leave (u)nresolved? u"))
            {
                // Marks every conflicted file as resolved, accepting whatever the merge left in
                // the working directory.
                RunCommand(repository, "resolve -a -m");
                return true;
            }

            if (stderr.Contains("untracked file differs"))
            {
                // Deletes only unknown files whose name appears followed by a colon in the error,
                // then merges again with handling on, which can come back here.
                foreach (string file in GetUnknownFiles(repository).Where(x => stderr.Contains(x + ":")))
                    RobustFile.Delete(Path.Combine(repository, file));
                Merge(repository, rev, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Merges rev into the working directory using the merge tool registered as ParatextMerge
        /// in AppendAdditionalArgs.
        /// </summary>
        public void Merge(string repository, string rev, bool handleUnresolvedMergeConflicts = false)
        {
            try
            {
                HgResult result = RunCommand(repository, "merge " + DebugFlags + " -t ParatextMerge -r " + rev);
                // Non-zero exit codes other than 255 are returned rather than thrown, so they are
                // handled here, while 255 and negative codes arrive in the catch below.
                if (handleUnresolvedMergeConflicts && result.ErrorCode != 0)
                    ResolveMergeConflict(repository, result.StdOut, result.StdErr, rev);
            }
            catch (HgCommandException e)
            {
                if (!handleUnresolvedMergeConflicts)
                    throw;
                if (!ResolveMergeConflict(repository, e.StdOut, e.StdErr, rev))
                    throw;
            }
        }

        public void Init(string repository)
        {
            Trace.TraceInformation("Hg.Init({0})", repository);
            // The target does not exist yet, so no -R repository is used; InitFlags sets the
            // repository format.
            RunCommand(null, string.Format("init {1} \"{0}\"", repository, InitFlags));
        }

        public HgRevision GetRevision(string repository, string revNumOrId)
        {
            // Takes the first parsed revision, so an empty result throws.
            return ParseRevisions(RunCommand(repository, string.Format("log --rev {0} --style \"{1}\"", revNumOrId, MercurialStyleFile)).StdOut)[0];
        }

        public virtual List<HgRevision> GetParents(string repository)
        {
            string cmd = string.Format("parents --style \"{0}\"", MercurialStyleFile);
            List<HgRevision> parents = ParseRevisions(RunCommand(repository, cmd).StdOut);
            // An empty parent list points to a damaged dirstate; it is rebuilt from tip and the
            // query run once more.
            if (parents.Count == 0)
            {
                // The dirstate may be damaged; rebuild it and try again
                RunCommand(repository, "debugrebuildstate -r tip");
                parents = ParseRevisions(RunCommand(repository, cmd).StdOut);
                // A working directory has one parent, or two during a merge; any other count still
                // fails a trace assertion.
                if (parents.Count < 1 || parents.Count > 2)
                    Trace.Fail("Hg revision has parent problem.");
            }
            return parents;
        }

        public List<HgRevision> GetChildren(string repository, string rev)
        {
            return ParseRevisions(RunCommand(repository, string.Format("log -r \"children({0})\" --style \"{1}\"", rev, MercurialStyleFile)).StdOut);
        }

        public List<HgRevision> GetHeads(string repository)
        {
            return ParseRevisions(RunCommand(repository, string.Format("heads --style \"{0}\"", MercurialStyleFile)).StdOut);
        }

        public virtual string GetTipId(string repository)
        {
            // Returns the first line of output, the short id of tip, or null when there is no
            // output.
            return RunCommand(repository, "id -r tip").StdOut
                .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        }

        public string GetId(string repository)
        {
            return GetId(repository, null);
        }

        /// <summary>
        /// A null id queries the working directory; -i drops tags and branch names; --debug prints
        /// the full hash instead of the short form.
        /// </summary>
        public string GetId(string repository, string id, bool idOnly = false, bool longForm = false)
        {
            StringBuilder cmd = new StringBuilder();
            cmd.AppendFormat("id {0} {1}", id == null ? string.Empty : "--rev " + id, idOnly ? "-i" : string.Empty);
            if (longForm)
                cmd.Append(" --debug");

            return RunCommand(repository, cmd.ToString()).StdOut
                .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        }

        public virtual List<HgRevision> GetLogWithLimit(string repository, int limit)
        {
            // -l caps the number of newest revisions returned.
            return ParseRevisions(RunCommand(repository, string.Format("log --style \"{0}\" -l {1}", MercurialStyleFile, limit)).StdOut);
        }

        public virtual List<HgRevision> GetLog(string repository, string startRev, string endRev)
        {
            // With both revisions null, no range is passed and the whole log is read.
            return ParseRevisions(RunCommand(repository, string.Format("log --style \"{0}\" {1}", MercurialStyleFile, FormatRevRange(startRev, endRev))).StdOut);
        }

        public List<HgRevision> GetLogByDates(string repository, DateTime startDate, DateTime endDate)
        {
            // Dates are formatted day-only, so both ends of the range are whole days.
            return ParseRevisions(RunCommand(repository, string.Format("log --style \"{0}\" -d \"{1:yyyy-MM-dd} to {2:yyyy-MM-dd}\"",
                MercurialStyleFile, startDate, endDate)).StdOut);
        }

        public string[] GetFilesAvailableAtRevision(string repository, string rev)
        {
            // Output is not logged verbosely, and CRLF is normalized so each line is one file
            // path.
            return RunCommand(repository, "manifest " + rev, false).StdOut
                .Replace("\r\n", "\n").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public string[] GetChangedChapter(string repository, string fileName, string chapterNumber)
        {
            // Runs the changedChapter extension loaded through globalOptions, returning one output
            // line per array element.
            return RunCommand(repository, string.Format("changedChapter -c {0} \"{1}\"", chapterNumber, fileName)).StdOut
                .Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public List<HgRevision> GetLog(string repository, string startRev, string endRev, string filename)
        {
            // Same as the range log but limited to changes touching filename.
            return ParseRevisions(RunCommand(repository, string.Format("log --style \"{0}\" {1} \"{2}\"",
                MercurialStyleFile, FormatRevRange(startRev, endRev), filename)).StdOut);
        }

        /// <summary>
        /// Gets the status of the files in the repository, keyed by the relative file path.
        /// </summary>
        public virtual Dictionary<string, FileStatus> GetStatuses(string repository, string fromRev, string toRev, string filter = null, string options = null)
        {
            Dictionary<string, FileStatus> statuses = new Dictionary<string, FileStatus>();
            // -marduc asks for modified, added, removed, deleted, unknown and clean files; ignored
            // files appear only if options adds them.
            string cmd = string.Format("status -marduc {2} {0} {1}", FormatRevRange(fromRev, toRev), filter ?? string.Empty, options ?? "");
            // Splitting on both CR and LF leaves empty entries, which the check below skips.
            foreach (string rawLine in RunCommand(repository, cmd).StdOut.Split(Environment.NewLine.ToCharArray()))
            {
                string line = rawLine.Trim();
                if (string.IsNullOrEmpty(line))
                    continue;

                // The status codes are in the same order as the FileStatus values
                int statusIndex = "AMRC!?I".IndexOf(line[0]);
                if (statusIndex < 0)
                    continue;

                // The path is everything after the code, trimmed; a repeated path keeps the last
                // status.
                statuses[line.Substring(1).Trim()] = (FileStatus)statusIndex;
            }
            return statuses;
        }

        public List<HgRevision> GetParents(string repository, string rev, string filename)
        {
            // A blank filename asks for the parents of the revision itself rather than of one
            // file.
            string fileArg = string.IsNullOrWhiteSpace(filename) ? "" : "\"" + filename + "\"";
            return ParseRevisions(RunCommand(repository, string.Format("parents --style \"{0}\" -r {1} {2}", MercurialStyleFile, rev, fileArg)).StdOut);
        }

        public string[] GetUnknownFiles(string repository)
        {
            // -n prints bare paths without the "?" prefix.
            return RunCommand(repository, "status -u -n").StdOut.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Deletes untracked files from disk; ignored files are not listed and so are kept.
        /// </summary>
        public void Purge(string repository)
        {
            foreach (string file in GetUnknownFiles(repository))
                RobustFile.Delete(Path.Combine(repository, file));
        }

        public void RevertAll(string repository, string rev)
        {
            // A null rev reverts to the working directory's parent; --no-backup leaves no .orig
            // copies.
            RunCommand(repository, string.Format("revert -a{0} --no-backup", rev != null ? " -r " + rev : ""));
        }

        public HgResult Revert(string repository, string rev, string filename)
        {
            // Returns the result so callers can inspect non-fatal exit codes.
            return RunCommand(repository, string.Format("revert{0} --no-backup \"{1}\"", rev != null ? " -r " + rev : "", filename));
        }

        public void Rename(string repository, string before, string after, bool doingAfter)
        {
            RunCommand(repository, string.Format("rename {2} \"{0}\" \"{1}\"", before, after, doingAfter ? "--after" : ""));
        }

        /// <summary>
        /// Reverses rev with a merge, limited to the given files, using a UTF-8 message file as in
        /// Commit.
        /// </summary>
        public void Backout(string repository, string rev, string username, string message, string[] filenames)
        {
            string messageFile = GetTempFileName();
            try
            {
                RobustFile.WriteAllBytes(messageFile, Encoding.UTF8.GetBytes(message));
                // The path: prefix matches each name as a literal path rather than a pattern; an
                // empty list adds no filter.
                string includes = string.Join(" ", filenames.Select(f => "-I \"path:" + f + "\""));
                RunCommand(repository, string.Format("backout -r {0} -u \"{1}\" --merge --logfile \"{2}\" {3}", rev, username, messageFile, includes));
            }
            finally
            {
                RobustFile.Delete(messageFile);
            }
        }

        public DateTimeOffset GetLastCommitDate(string repository)
        {
            // Reads tip's date as RFC 3339 text; empty output from a repository with no commits
            // gives the current time.
            return ParseRfc3339Date(RunCommand(repository, "log -r tip --template \"{date|rfc3339date}\"").StdOut);
        }

        public string GetTextFileRevision(string repository, string rev, string filename)
        {
            // Exit code 1 means the file does not exist at rev; it is not thrown by the checker,
            // so it is tested here.
            HgResult result = RunCommand(repository, "cat -r " + rev + " \"" + Path.Combine(repository, filename) + "\" ", false);
            if (result.ErrorCode == 1)
                throw new HgFileNotFoundException(filename);
            // The untrimmed output keeps leading and trailing whitespace of the file text.
            return result.StdOutNotTrimmed;
        }

        public byte[] GetFileRevision(string repository, string rev, string filename)
        {
            string tempFile = GetTempFileName();
            try
            {
                // -o writes the content to a file so binary data is not passed through text
                // output.
                HgResult result = RunCommand(repository, "cat -r " + rev + " -o \"" + tempFile + "\" \"" + Path.Combine(repository, filename) + "\" ", false);
                if (result.ErrorCode == 1)
                    throw new HgFileNotFoundException(filename);
                return RobustFile.ReadAllBytes(tempFile);
            }
            finally
            {
                // A failure to delete the temp file is ignored so it cannot replace the result or
                // the original exception.
                ErrorUtils.IgnoreErrors("Deleting temp file", () => File.Delete(tempFile));
            }
        }

        public List<HgRevision> GetMergeChildren(string repository, string rev)
        {
            // Returns merge changesets that descend from rev.
            return ParseRevisions(RunCommand(repository, string.Format("log -r \"descendants({0}) and merge()\" --style \"{1}\"", rev, MercurialStyleFile)).StdOut);
        }

        public HgRevision GetCommonAncestor(string repository, string rev1, string rev2)
        {
            // Common ancestor of rev1's first parent and rev2's second parent; null when the log
            // is empty.
            return ParseRevisions(RunCommand(repository, string.Format("log -r \"ancestor(p1('{0}'), p2('{1}'))\" --style \"{2}\"",
                rev1, rev2, MercurialStyleFile)).StdOut).FirstOrDefault();
        }

        /// <summary>
        /// Runs a Mercurial command, recovering from interrupted transactions and updates where possible.
        /// </summary>
        public HgResult RunCommand(string repository, string cmd, bool logVerbose = true)
        {
            if (ExhaustiveDebugging.Enabled)
                ErrorUtils.LogStackTrace("Hg: " + cmd);

            // Checked before hg starts, so a cancelled operation runs no more commands.
            if (PtxUtils.Progress.Progress.Mgr.Cancelled)
                throw new ProgressCancelledException();

            try
            {
                try
                {
                    return RunCommandInternal(repository, cmd, logVerbose);
                }
                catch (HgCommandException e)
                {
                    // Retries go straight to RunCommandInternal, so recovery is never repeated in
                    // a loop.
                    if (ShouldRunRecover(e.StdErr))
                    {
                        RunCommandInternal(repository, "recover", true);
                        // For a local push or pull the other repository may also hold an
                        // interrupted transaction.
                        if ((cmd.StartsWith("push ") || cmd.StartsWith("pull ")) && !cmd.Contains("http"))
                        {
                            // Also recover the other local repository
                            string otherRepository = cmd.Substring(6, cmd.Length - 7);
                            // Repositories in the temp folder are not recovered.
                            if (!otherRepository.Contains(TemporyFileFolder))
                                RunCommandInternal(otherRepository, "recover", true);
                        }
                        return RunCommandInternal(repository, cmd, true);
                    }

                    if (e.StdErr.Contains("last update was interrupted"))
                    {
                        // Finishes an interrupted update by updating to the current revision
                        // before retrying.
                        RunCommandInternal(repository, "update -r .", true);
                        return RunCommandInternal(repository, cmd, true);
                    }

                    throw;
                }
            }
            catch (HgCommandException e)
            {
                // No output at all; wait a moment and try once more
                if (string.IsNullOrEmpty(e.StdOut + e.StdErr))
                {
                    // When a failed command printed nothing at all, the wait gives the system a
                    // moment before one more attempt.
                    Thread.Sleep(5000);
                    return RunCommandInternal(repository, cmd, true);
                }
                throw;
            }
        }

        public IList<string> GetLogRevisionIds(string repoPath, string revisionQuery)
        {
            // Always runs through Default rather than this instance, passing the query as a single
            // --rev argument.
            return Default.GetLog(repoPath, revisionQuery, null).Select(hgRevision => hgRevision.Id).ToList();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Logs, times and runs one command in the current thread's mode; exceptions come from
        /// ThrowExceptionForExitCodeFails.
        /// </summary>
        private HgResult RunCommandInternal(string repository, string cmd, bool logVerbose = true)
        {
            string cleanedCmd = CleanCmd(cmd);
            if (logVerbose)
                Trace.TraceInformation("hg -R \"{0}\" {1}", repository, cleanedCmd);

            Stopwatch stopwatch = Stopwatch.StartNew();
            // Only the process path turns a null repository into an empty string; the pipe client
            // receives null.
            HgResult result = _invokeHgViaPipe ? RunCommandInternalPipe(repository, cmd) : RunCommandInternalProcess(repository ?? "", cmd);

            if (logVerbose)
                Trace.TraceInformation("Mercurial ({0} ms)", stopwatch.ElapsedMilliseconds);

            // File contents and logs are too long to trace, except for the tip revision
            if ((!cmd.StartsWith("cat ", StringComparison.Ordinal) && !cmd.Contains("log ")) || cmd.Contains("--rev tip"))
            {
                if (logVerbose)
                    Trace.TraceInformation(result.StdOut);
            }

            if (!string.IsNullOrEmpty(result.StdErr))
                Trace.TraceInformation(result.StdErr);

            return result;
        }

        /// <summary>
        /// Sends the command to this thread's command server; recursion marks the single retry
        /// after a server failure.
        /// </summary>
        private HgResult RunCommandInternalPipe(string repository, string cmd, bool recursion = false)
        {
            try
            {
                // A missing or stopped client is replaced before use.
                if (_client == null || !_client.IsRunning)
                {
                    _client?.Dispose();
                    _client = new CommandClient.CommandClient("", null, null, installPath);
                }

                // No --repository is added because the client takes the repository as a separate
                // argument.
                CommandResult result = _client.GetCommandOutput(repository, AppendAdditionalArgs(string.Format("{0} {1}", globalOptions, cmd)));
                ThrowExceptionForExitCodeFails(result.Output, result.Error, result.Result, cmd, repository);
                return new HgResult(result.Result, result.Error, result.Output);
            }
            catch (ServerException e)
            {
                Trace.TraceError("Use of CommandClient failed: " + e.Message);
                _client?.Dispose();
                _client = null;
                if (!recursion)
                    return RunCommandInternalPipe(repository, cmd, true);

                // The command server failed twice; fall back to running a process
                InvokeHgViaPipe = false;
                return RunCommandInternalProcess(repository ?? "", cmd);
            }
        }

        private HgResult RunCommandInternalProcess(string repository, string cmd)
        {
            // The runner is disposed when the command finishes or throws.
            using (HgExeRunner runner = DefaultRunnerCreationFunc(installPath, repository, mergePath))
            {
                runner.Initialize();
                string args = AppendAdditionalArgs(string.Format("{0} --repository \"{1}\" {2}", globalOptions, repository, cmd));
                runner.RunHg(args);
                ThrowExceptionForExitCodeFails(runner.StandardOutput, runner.StandardError, runner.ExitCode, cmd, repository);
                // Error checks use the trimmed output, but the result keeps the untrimmed output.
                return new HgResult(runner.ExitCode, runner.StandardError, runner.StandardOutputNoTrim);
            }
        }

        private string AppendAdditionalArgs(string args)
        {
            // Registers the merge script as an in-process Python function named merge; premerge is
            // off so hg does not try its own text merge first.
            args += string.Format(" --config \"merge-tools.ParatextMerge.executable=python:{0}:merge\" --config \"merge-tools.ParatextMerge.premerge=False\"", mergePath);
            args += " --config \"merge-tools.ParatextMerge.priority=100\"";
            // binary=True lets the tool handle files hg considers binary, and priority 100 ranks
            // it over other tools.
            args += " --config \"merge-tools.ParatextMerge.binary=True\"";

            foreach (KeyValuePair<string, string> hostFingerprint in hostfingerprints)
                args += string.Format(" --config hostfingerprints.{0}={1}", hostFingerprint.Key, hostFingerprint.Value);

            // Proxy settings are added only when internet use is proxy-only over HTTP with a host
            // set; credentials follow only when a username is set.
            if (InternetAccess.Status == InternetUse.ProxyOnly && InternetAccess.ProxyMode == "Http" && !string.IsNullOrEmpty(InternetAccess.ProxyHost))
            {
                args += string.Format(" --config \"http_proxy.host={0}:{1}\"", InternetAccess.ProxyHost, InternetAccess.ProxyPort);
                if (!string.IsNullOrEmpty(InternetAccess.ProxyUsername))
                {
                    args += string.Format(" --config \"http_proxy.user={0}\" --config \"http_proxy.passwd={1}\"",
                        InternetAccess.ProxyUsername, InternetAccess.ProxyPassword);
                }
            }

            return args;
        }

        /// <summary>
        /// Removes credentials from URLs in the command so it can be logged.
        /// </summary>
        private static string CleanCmd(string cmd)
        {
            // Removes anything between "//" and "@" so user names and passwords in URLs do not
            // reach logs or exception messages.
            return Regex.Replace(cmd, "//[^@]*@", "//").Trim();
        }

        /// <summary>
        /// Returns silently for exit codes 0 to 254; 255 and negative codes are traced and thrown
        /// as the first matching typed exception, in the order checked below.
        /// </summary>
        private static void ThrowExceptionForExitCodeFails(string stdOut, string stdError, int exitCode, string cmd, string repository)
        {
            if (exitCode >= 0 && exitCode != 255)
                return;

            string cleanedCmd = CleanCmd(cmd);
            string limitedOut = LimitRevisionsForLog(stdOut);
            string limitedErr = LimitRevisionsForLog(stdError);
            string details = string.Format("Running command: {0}\nExit code: {1}\nStandard Error: {2}\nStandard Output: {3}",
                cleanedCmd, exitCode, limitedErr, limitedOut);
            Trace.TraceError(details);

            // The order matters: text matching several checks gets the earliest one, e.g. a
            // URLError with unknown revision becomes a connection exception.
            if (stdError.Contains("URLError"))
                throw new HgConnectionException("Suspected connection error running " + cleanedCmd, limitedErr);

            if (stdError.Contains("could not lock working directory") || stdError.Contains("could not lock repository"))
                throw new HgLockException(exitCode, limitedErr, limitedOut, "Operating system seems to have locked a file", repository);

            if (stdError.Contains("premature EOF reading chunk") || stdError.Contains("stream ended unexpectedly"))
                throw new HgTimeOutException(exitCode, limitedErr, limitedOut, "Time out error accessing the repository", repository);

            if (stdError.Contains("waiting for lock"))
                throw new HgLockTimeOutException(exitCode, limitedErr, limitedOut, "Lock time out error accessing the repository", repository);

            if (stdError.Contains("unknown revision"))
                throw new HgUnknownRevisionException(exitCode, limitedErr, limitedOut, "unknown revision", repository);

            if (stdError.Contains("RevlogError:") || stdError.Contains("LookupError:") || stdError.Contains("ValueError:") ||
                stdError.Contains("consistency error") || stdError.Contains("integrity check failed") ||
                stdError.Contains("patch cannot be decoded"))
            {
                throw new HgCorruptRepositoryException(exitCode, limitedErr, limitedOut, "Command failed due to a corrupt repository", repository);
            }

            if (stdError.Contains("untracked file in working directory differs from file"))
                throw new HgMergeException(exitCode, limitedErr, limitedOut, "Multiple copies of the same file(s) in repository", repository);

            if (stdError.Contains("push creates new remote head"))
                throw new HgPushConflictException(exitCode, limitedErr, limitedOut, "conflict during push", repository);

            if (stdError.Contains("case-folding collision"))
                throw new HgCaseFoldingException(exitCode, limitedErr, limitedOut, "case-folding collision", repository);

            // Output not matching any known message gets the generic exception with the full
            // details.
            throw new HgCommandException(exitCode, limitedErr, limitedOut, details, repository);
        }

        /// <summary>
        /// Shortens long output to its beginning and end, cutting at revision boundaries where possible.
        /// </summary>
        private static string LimitRevisionsForLog(string revData)
        {
            const int maxLength = 10240;
            const int partLength = 5120;
            if (revData.Length <= maxLength)
                return revData;

            // The head part ends just before the last closing revision tag within the first 5120
            // characters, or at 5120 if there is none.
            int endOfStart = revData.Substring(0, partLength).LastIndexOf("</HgRevision>");
            if (endOfStart == -1)
                endOfStart = partLength;

            int startOfEnd = revData.Substring(revData.Length - partLength, partLength).IndexOf("<HgRevision>");
            // With no opening tag found, the tail is the last 5120 characters.
            if (startOfEnd == -1)
                startOfEnd = revData.Length - partLength;

            // The two parts are joined with a "..." line marking the cut.
            return revData.Substring(0, endOfStart) + "\n...\n" + revData.Substring(startOfEnd);
        }

        /// <summary>
        /// Both revisions give "--rev a:b"; one gives "--rev" with that one; neither gives an empty
        /// string, so hg uses its default scope.
        /// </summary>
        private string FormatRevRange(string startRev, string endRev)
        {
            if (startRev != null && endRev != null)
                return "--rev " + startRev + ":" + endRev;
            if (startRev != null)
                return "--rev " + startRev;
            if (endRev != null)
                return "--rev " + endRev;
            return "";
        }

        private static List<HgRevision> ParseRevisions(string stdout)
        {
            // The style output is a sequence of revision elements with no root, so a root element
            // is added for the serializer to read.
            using (StringReader reader = new StringReader("<HgRevisionList>" + stdout + "</HgRevisionList>"))
                return revSerializer.Deserialize(reader) as List<HgRevision>;
        }

        #endregion

        #region Date parsing

        /// <summary>
        /// Parses date text like "YYYY-MM-DD HH:MM[:SS] [+]HH[:]MM"; missing seconds become ":00",
        /// and any parse error logs a warning and returns the current time.
        /// </summary>
        public static DateTimeOffset ParseIsodate(string timestring)
        {
            GroupCollection groups = isodateRE.Match(timestring).Groups;
            string datePart = groups[1].Value;
            string timePart = groups[2].Value;
            string seconds = groups[3].Value;
            string offsetHours = groups[4].Value;
            string offsetMinutes = groups[5].Value;

            string sortableDate = datePart + "T" + timePart;
            if (!string.IsNullOrEmpty(seconds))
                sortableDate += ":" + seconds;
            else
                sortableDate += ":00";

            try
            {
                // "s" is the sortable pattern yyyy-MM-ddTHH:mm:ss, which is why the date and time
                // were joined with T.
                DateTime dateTime = DateTime.ParseExact(sortableDate, "s", CultureInfo.InvariantCulture);
                TimeSpan offset = TimeSpan.Parse(offsetHours + ":" + offsetMinutes);
                return new DateTimeOffset(dateTime, offset);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("Invalid ISO date, using current time instead: " + timestring + " Error: " + e.Message);
                return DateTimeOffset.Now;
            }
        }

        /// <summary>
        /// Unlike ParseIsodate, a non-matching string throws, while null or empty gives the current
        /// time.
        /// </summary>
        public static DateTimeOffset ParseRfc3339Date(string timestring)
        {
            if (string.IsNullOrEmpty(timestring))
                return DateTimeOffset.Now;

            Match match = rfc3339dateRE.Match(timestring);
            if (!match.Success)
                throw new ArgumentException("Invalid RFC3339 date:" + timestring);

            DateTime dateTime = DateTime.ParseExact(match.Groups[1].Value, "s", CultureInfo.InvariantCulture);
            // The offset group keeps its sign, e.g. "-05:00" gives minus five hours.
            TimeSpan offset = TimeSpan.Parse(match.Groups[2].Value);
            return new DateTimeOffset(dateTime, offset);
        }

        #endregion

        /// <summary>
        /// Random names in the shared temp folder let concurrent operations each use their own
        /// file.
        /// </summary>
        private string GetTempFileName()
        {
            return Path.Combine(TemporaryFolder, Path.GetRandomFileName());
        }

        /// <summary>
        /// Status of a file as reported by Mercurial.
        /// </summary>
        [Localize]
        public enum FileStatus
        {
            /// <summary>
            /// The declared order must match the "AMRC!?I" codes in GetStatuses, which casts the
            /// code's index to this type.
            /// </summary>
            Added,
            Modified,
            Removed,
            Clean,
            Deleted,
            Untracked,
            Ignored
        }
    }
}
