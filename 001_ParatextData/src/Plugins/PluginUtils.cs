using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Paratext.Data.Feedback;
using Paratext.Data.Find;
using Paratext.Data.ErrorReporting;
using Paratext.Data.Terms;
using Paratext.Data.Users;
using Paratext.PluginInterfaces;
using PtxUtils;
using SIL.Scripture;
using BookNameType = Paratext.PluginInterfaces.BookNameType;
using ParatextPluginException = Paratext.PluginInterfaces.ParatextPluginException;

namespace Paratext.Data.Plugins
{
    /// <summary>
    /// Utility class for functions which support the Paratext Plugin System.
    /// </summary>
    public static class PluginUtils
    {
        /// <summary>
        /// Set once by InitializePluginSystem and read by plugin lookups; it stays null until then.
        /// </summary>
        private static IPluginInfoProvider pluginInfoProvider;

        #region Plugin system initialization
        /// <summary>
        /// Initializes this plugin system. This should be called by the Paratext application im mediately on startup.
        /// </summary>
        /// <param name="keyboardHelper">keyboard helper to be used by project settings if backup and restore is carried out</param>
        /// <param name="pluginInfoProvider">The plugin info provider.</param>
        /// <param name="overrideCommentManagerFactory">Called to create this comment manager.</param>
        /// <param name="overrideRenderingGuesserFactory">Called to create this rendering guesser.</param>
        /// <param name="overrideMarkerInfoFactory">Called to create MarkerInfo list for each project.</param>
        public static void InitializePluginSystem(IKeyboardHelper keyboardHelper,
            IPluginInfoProvider pluginInfoProvider,
            Func<ScrText, ICommentManager> overrideCommentManagerFactory = null,
            Func<ScrText, IRenderingsGuesser> overrideRenderingGuesserFactory = null,
            Func<ScrStylesheet, List<IMarkerInfo>> overrideMarkerInfoFactory = null)
        {
            // The provider must be stored before any plugin call needs GetPluginFromStacktrace,
            // which returns null while it is unset.
            PluginUtils.pluginInfoProvider = pluginInfoProvider;
            ProjectWrapper.Initialize(keyboardHelper, overrideCommentManagerFactory, overrideRenderingGuesserFactory,
                overrideMarkerInfoFactory);
        }

        internal static IPluginInfoProvider PluginInfoProvider => pluginInfoProvider;
        #endregion

        /// <summary>
        /// Gets the filepath of an <see cref="IPluginObject"/>. It is assumed that the modules are located
        /// within the Paratext program folder under the Plugins subfolder. However, this cannot
        /// be guaranteed.
        /// </summary>
        public static string GetPluginPath(this IPluginObject pluginObj)
        {
            // Dynamically created plugin assemblies have an empty location, so the path and folder
            // below can be empty or null.
            return pluginObj.GetType().Assembly.Location;
        }

        /// <summary>
        /// Gets the folder path of an <see cref="IPluginObject"/>. It is assumed that the modules are located
        /// within the Paratext program folder under the Plugins subfolder. However, this cannot
        /// be guaranteed.
        /// </summary>
        public static string GetPluginFolder(this IPluginObject pluginObj)
        {
            // Path.GetDirectoryName returns null for a path with no directory part, including the
            // empty location of a dynamic assembly.
            return Path.GetDirectoryName(pluginObj.GetPluginPath());
        }

        /// <summary>
        /// Ignore any errors in plugin callbacks to prevent disrupting Paratext.
        /// </summary>
        public static T IgnorePluginCallbackErrors<T>(Func<T> function)
        {
            try
            {
                // Any exception thrown by the plugin is logged, reported and swallowed; the caller
                // then receives default(T), which is null for reference types and zero or false
                // for value types, and must treat that as a possible result.
                return function();
            }
            catch (Exception e)
            {
                Trace.TraceWarning($"### Reported plugin call-back error:\n{e}\n");
                ErrorReporter.Default.ReportException(e);
            }
            // Reached only after a caught exception.
            return default(T);
        }

        /// <summary>
        /// Ignore any errors in plugin callbacks to prevent disrupting Paratext.
        /// </summary>
        public static void IgnorePluginCallbackErrors(Action action)
        {
            try
            {
                // Exceptions are reported and swallowed so the host continues as if the callback
                // had finished.
                action();
            }
            catch (Exception e)
            {
                Trace.TraceWarning($"### Reported plugin call-back error:\n{e}\n");
                ErrorReporter.Default.ReportException(e);
            }
        }

        /// <summary>
        /// Return the first plugin found in the stack trace
        /// </summary>
        /// <returns></returns>
        public static IPluginObject GetPluginFromStacktrace()
        {
            // Before InitializePluginSystem has run there are no known plugin folders, so no
            // caller can be identified and null is returned.
            if (pluginInfoProvider == null)
            {
                return null;
            }

            // Frames are ordered from the innermost call outward, so the plugin returned is the
            // one nearest to this call, not the outermost one.
            StackTrace st = new StackTrace();
            var frames = st.GetFrames();
            if (frames == null)
                return null;

            // The folder list is copied once so that each frame does not enumerate the provider
            // again.
            var pluginFolders = pluginInfoProvider.FoldersWithPlugins.ToList();
            foreach (var frame in frames)
            {
                // Frames whose method has no declaring type, such as global methods, have no
                // assembly to test and are skipped.
                var assembly = frame.GetMethod().DeclaringType?.Assembly;
                if (assembly == null)
                    continue;

                var assemblyName = assembly.GetName().Name;
                // Frames from the host's own assemblies are skipped so that host code calling into
                // itself is never mistaken for a plugin, even when it sits inside a plugin folder.
                if (assemblyName == "Paratext" || assemblyName == "ParatextBase" || assemblyName == "ParatextData")
                    continue;

                // Dynamically-created assemblies have no location.
                var assemblyLoc = ErrorUtils.IgnoreErrors("Dynamic assemblies can fail",
                        () => assembly.Location, true) ?? "";

                // Matching is a case-insensitive substring test on the path, so an assembly whose
                // location merely contains a plugin folder path anywhere also matches. An empty
                // location from a dynamic assembly matches only if a folder entry is empty.
                if (pluginFolders.Any(f => assemblyLoc.IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    // A location inside a plugin folder may still map to no plugin object; the
                    // walk then continues to outer frames instead of stopping.
                    var pluginObject = pluginInfoProvider.GetPluginObjectFromAssembly(assemblyLoc);
                    if (pluginObject != null)
                        return pluginObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Converts the scripture version type to a standard scripture version type.
        /// </summary>
        /// <param name="type"> The type to convert</param>
        /// <returns>The converted type</returns>
        public static StandardScrVersType Convert(this ScrVersType type)
        {
            switch (type)
            {
                case ScrVersType.Unknown:
                    return StandardScrVersType.Unknown;
                case ScrVersType.Original:
                    return StandardScrVersType.Original;
                case ScrVersType.Septuagint:
                    return StandardScrVersType.Septuagint;
                case ScrVersType.Vulgate:
                    return StandardScrVersType.Vulgate;
                case ScrVersType.English:
                    return StandardScrVersType.English;
                case ScrVersType.RussianProtestant:
                    return StandardScrVersType.RussianProtestant;
                case ScrVersType.RussianOrthodox:
                    return StandardScrVersType.RussianOrthodox;
                default:
                    // Any value outside the named cases, such as a cast integer, is rejected
                    // rather than mapped.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public static ScrVersType Convert(this StandardScrVersType type)
        {
            switch (type)
            {
                case StandardScrVersType.Unknown:
                    return ScrVersType.Unknown;
                case StandardScrVersType.Original:
                    return ScrVersType.Original;
                case StandardScrVersType.Septuagint:
                    return ScrVersType.Septuagint;
                case StandardScrVersType.Vulgate:
                    return ScrVersType.Vulgate;
                case StandardScrVersType.English:
                    return ScrVersType.English;
                case StandardScrVersType.RussianProtestant:
                    return ScrVersType.RussianProtestant;
                case StandardScrVersType.RussianOrthodox:
                    return ScrVersType.RussianOrthodox;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Converts from user permissions type to project data type.
        /// </summary>
        /// <param name="permission">permission to convert</param>
        public static DataType Convert(this PermissionType permission)
        {
            // Permission types with no matching data type fall through to
            // Renderings rather than throwing.
            if (permission == PermissionType.Spellings)
                return DataType.Spelling;
            if (permission == PermissionType.TermsList)
                return DataType.BiblicalTermsList;
            if (permission == PermissionType.Progress)
                return DataType.TranslatedProgress;
            if (permission == PermissionType.Renderings)
                return DataType.Renderings;
            if (permission == PermissionType.Passages)
                return DataType.PassagesSummary;

            // Any permission not listed above ends up here.
            return DataType.Renderings;
        }

        /// <summary>
        /// Converts from project data type to user permissions type.
        /// </summary>
        /// <param name="type">data type to convert</param>
        public static PermissionType Convert(this Paratext.PluginInterfaces.DataType type)
        {
            switch (type)
            {
                case DataType.Spelling:
                    return PermissionType.Spellings;
                case DataType.Renderings:
                    return PermissionType.Renderings;
                case DataType.BiblicalTermsList:
                    return PermissionType.TermsList;
                case DataType.PassagesSummary:
                    return PermissionType.Passages;
                case DataType.TranslatedProgress:
                    return PermissionType.Progress;
                default:
                    // Data types without a permission counterpart are rejected.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Converts a BookNameType into a BookNameSource
        /// </summary>
        /// <param name="nameType"> The name type to convert</param>
        /// <returns>The converted name source</returns>
        public static Paratext.Data.ProjectSettingsAccess.BookNameSource Convert(this BookNameType nameType)
        {
            switch (nameType)
            {
                case BookNameType.Abbreviation:
                    return Paratext.Data.ProjectSettingsAccess.BookNameSource.Abbreviation;
                case BookNameType.ShortName:
                    return Paratext.Data.ProjectSettingsAccess.BookNameSource.ShortName;
                case BookNameType.LongName:
                    return Paratext.Data.ProjectSettingsAccess.BookNameSource.LongName;
                default:
                    throw new ArgumentOutOfRangeException(nameof(nameType), nameType, null);
            }
        }

        /// <summary>
        /// Converts a BookNameSource into a BookNameType
        /// </summary>
        /// <param name="nameSource"> The name source to convert</param>
        /// <returns>The converted name type</returns>
        public static BookNameType Convert(this Paratext.Data.ProjectSettingsAccess.BookNameSource nameSource)
        {
            switch (nameSource)
            {
                case Paratext.Data.ProjectSettingsAccess.BookNameSource.Abbreviation:
                    return BookNameType.Abbreviation;
                case Paratext.Data.ProjectSettingsAccess.BookNameSource.ShortName:
                    return BookNameType.ShortName;
                case Paratext.Data.ProjectSettingsAccess.BookNameSource.LongName:
                    return BookNameType.LongName;
                default:
                    throw new ArgumentOutOfRangeException(nameof(nameSource), nameSource, null);
            }
        }

        /// <summary>
        /// Converts the procedural Biblical Term list type to the Paratext Biblical Term list type.
        /// </summary>
        /// <param name="type">type to convert</param>
        public static Enum<BiblicalTermsListType> Convert(this BiblicalTermListType type)
        {
            switch (type)
            {
                case BiblicalTermListType.Major:
                    return BiblicalTermsListType.Major;
                case BiblicalTermListType.All:
                    return BiblicalTermsListType.All;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Converts from a plugin text selection to a Paratext text selection.
        /// </summary>
        /// <param name="selection">selection to convert</param>
        /// <returns>converted selection</returns>
        public static ScriptureSelection Convert(this IScriptureTextSelection selection)
        {
            // Both ends go through the checked reference conversion, so an invalid plugin
            // reference throws before any selection is built.
            var fromRef = selection.VerseRefStart.Convert();
            var toRef = selection.VerseRefEnd.Convert();
            return new ScriptureSelection(fromRef, toRef, selection.SelectedText, selection.Offset,
                selection.BeforeContext, selection.AfterContext);
        }

        /// <summary>
        /// Converts from a Paratext text selection to a plugin text selection.
        /// </summary>
        /// <param name="selection">selection to convert</param>
        /// <returns>converted selection</returns>
        public static IScriptureTextSelection Convert(this ScriptureSelection selection)
        {
            return new ScriptureSelectionWrapper(selection);
        }

        public static ScrVers Convert(this IVersification versification)
        {
            // A wrapper returns the exact internal versification it was made from, including a
            // customized one; the type-name route below cannot reproduce those.
            if (versification is VersificationWrapper wrapper)
                return wrapper.Versification;
            // The match is by enum name, so a plugin versification type converts only when an
            // internal type of the same name exists; customized versifications are never rebuilt
            // here and give null.
            if (!versification.IsCustomized && Enum.TryParse<ScrVersType>(versification.Type.ToString(), out ScrVersType result))
                return new ScrVers(result);
            return null;
        }

        public static IVersification Convert(this ScrVers scrVers)
        {
            return new VersificationWrapper(scrVers);
        }

        /// <summary>
        /// Converts the reference of a Paratext plugin object to a reference used internally by Paratext.
        /// </summary>
        /// <remarks>
        /// Due to the way how <see cref="IVerseRef"/> and how inheritance is used, the
        /// conversion function will return the inner reference in the wrapper class;
        /// otherwise, the conversion logic will create the reference from the plugin
        /// version used.
        /// </remarks>
        /// <param name="reference">reference to convert</param>
        /// <returns>converted reference</returns>
        /// <exception cref="ParatextPluginException">
        /// If <paramref name="reference"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ParatextPluginException">
        /// If the reference is not valid in Paratext.
        /// </exception>
        public static VerseRef Convert(this IVerseRef reference)
        {
            if (reference is null)
            {
                throw new ParatextPluginException(new ArgumentNullException(nameof(reference)));
            }

            VerseRef verseRef;
            if (reference is VerseRefWrapper wrapper)
            {
                verseRef = wrapper.Reference;
            }
            else
            {
                // A plugin versification that is customized or has a type name unknown here
                // converts to null, and the reference then falls back to English versification
                // rather than failing.
                var versification = reference.Versification.Convert() ?? ScrVers.English;

                // The reference is rebuilt from its packed book, chapter and verse number alone,
                // so any verse segment or range text in the plugin reference is not carried over.
                verseRef = new VerseRef(reference.BBBCCCVVV, versification);
            }

            switch (verseRef.ValidStatus)
            {
                case VerseRef.ValidStatusType.Valid:
                    break;
                // An out-of-range reference is still accepted when its book number lies between 1
                // and the last canon book, for example a verse past the end of a chapter. Only an
                // unknown book is rejected.
                case VerseRef.ValidStatusType.OutOfRange:
                    if (!(verseRef.BookNum > 0 && verseRef.BookNum <= Canon.LastBook))
                    {
                        throw new ParatextPluginException(
                            new ArgumentException($"Reference is invalid: {verseRef}"));
                    }
                    break;
                // Every other validity status, such as a parse error, is rejected as an invalid
                // reference.
                default:
                    throw new ParatextPluginException(new ArgumentException($"Reference is invalid: {verseRef}"));
            }

            return verseRef;
        }


        /// <summary>
        /// Converts the reference used internally by Paratext to a reference for a Paratext plugin object.
        /// </summary>
        /// <remarks>
        /// Due to the way how <see cref="IVerseRef"/> and how inheritance is used, the
        /// conversion function will return a reference of the <see cref="VerseRefWrapper"/>
        /// class.
        /// </remarks>
        /// <param name="reference">reference to convert</param>
        /// <returns>converted reference</returns>
        public static IVerseRef Convert(this VerseRef reference)
        {
            return new VerseRefWrapper(reference);
        }

        /// <summary>
        /// Converts a Paratext plugin object to an actual plugin project.
        /// </summary>
        /// <remarks>
        /// Initially, this was just an extension method to <see cref="IReadOnlyProject"/>,
        /// however, this conflicted with <see cref="ConvertIEnumerableEx.ToList{TInput,TOutput}"/>.
        /// Therefore, <see cref="IReadOnlyProject"/> will get a special
        /// overload of this method.
        /// </remarks>
        /// <param name="project">project to convert</param>
        /// <returns>converted project</returns>
        /// <exception cref="ParatextPluginException">
        /// If <paramref name="project"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ParatextPluginException">
        /// If the wrapper type differs from what was expected.
        /// </exception>
        public static ScrText Convert(this IReadOnlyProject project)
        {
            if (project is null)
            {
                throw new ParatextPluginException(new ArgumentNullException(nameof(project)));
            }

            // A plugin-supplied implementation of the project interface has no underlying project,
            // so only host wrappers are accepted.
            if (!(project is ProjectWrapper projWrapper))
            {
                throw new ParatextPluginException(
                    new ArgumentException($"Unexpected type of project {project.GetType()}"));
            }

            return projWrapper.ScrText;
        }

        /// <summary>
        /// Converts an actual plugin project to a Paratext plugin object.
        /// </summary>
        /// <remarks>
        /// Initially, this was just an extension method to <see cref="ScrText"/>,
        /// however, this conflicted with <see cref="ConvertIEnumerableEx.ToList{TInput,TOutput}"/>.
        /// Therefore, <see cref="ScrText"/> will get a special overload of this method.
        /// </remarks>
        /// <param name="scrText">project to convert</param>
        /// <returns>converted project</returns>
        /// <exception cref="ParatextPluginException">
        /// If <paramref name="scrText"/> is <c>null</c>.
        /// </exception>
        public static IParatextProject Convert(this ScrText scrText)
        {
            if (scrText is null)
            {
                throw new ParatextPluginException(new ArgumentNullException(nameof(scrText)));
            }

            // GetOrCreate is used rather than a new wrapper so that repeated conversions of the
            // same project can share one wrapper.
            return ProjectWrapper.GetOrCreate(scrText);
        }

        /// <summary>
        /// Converts a Paratext plugin object to an internal Biblical Term List.
        /// </summary>
        /// <param name="btList">biblical term list to convert</param>
        /// <returns>the converted Biblical Term List</returns>
        /// <exception cref="ParatextPluginException">
        /// If <paramref name="btList"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ParatextPluginException">
        /// If the actual type of the Biblical Term List wrapper does not equal
        /// what is expected.
        /// </exception>
        public static BiblicalTerms Convert(this IBiblicalTermList btList)
        {
            if (btList is null)
            {
                throw new ParatextPluginException(new ArgumentNullException(nameof(btList)));
            }

            if (!(btList is BiblicalTermListWrapper termListWrapper))
            {
                throw new ParatextPluginException(
                    new ArgumentException($"Unexpected type of Biblical Term list {btList.GetType()}"));
            }

            return termListWrapper.TermsList;
        }

        /// <summary>
        /// Converts a Paratext plugin object to an internal Biblical Term.
        /// </summary>
        /// <param name="term">biblical term to convert</param>
        /// <returns>the converted Biblical Term</returns>
        /// <exception cref="ParatextPluginException">
        /// If <paramref name="term"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ParatextPluginException">
        /// If the actual type of the Biblical Term wrapper does not equal
        /// what is expected.
        /// </exception>
        public static Term Convert(this IBiblicalTerm term)
        {
            if (term is null)
            {
                throw new ParatextPluginException(new ArgumentNullException(nameof(term)));
            }

            if (!(term is BiblicalTermWrapper termWrapper))
            {
                throw new ParatextPluginException(
                    new ArgumentException($"Unexpected type of Biblical Term {term.GetType()}"));
            }

            return termWrapper.Term;
        }

        /// <summary>
        /// Converts an internal Biblical Term to a Paratext plugin object.
        /// </summary>
        /// <remarks>
        /// Due to the way how <see cref="IBiblicalTerm"/> and how inheritance is used, the
        /// conversion function will return a Biblical Term of the <see cref="BiblicalTermWrapper"/>
        /// class.
        /// </remarks>
        /// <param name="term">biblical term to convert</param>
        /// <returns>converted Biblical Term</returns>
        public static IBiblicalTerm Convert(this Term term)
        {
            return new BiblicalTermWrapper(term);
        }

        /// <summary>
        /// Converts a Paratext plugin object to an internal Write Lock.
        /// </summary>
        /// <param name="writeLock">Paratext Write Lock Object.</param>
        /// <returns>the converted Write Lock Object</returns>
        /// <exception cref="ParatextPluginException">
        /// If <paramref name="writeLock"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ParatextPluginException">
        /// If the actual type of the Write Lock wrapper does not equal
        /// what is expected.
        /// </exception>
        internal static WriteLockWrapper Convert(this IWriteLock writeLock)
        {
            if (writeLock == null)
            {
                throw new ParatextPluginException(new ArgumentNullException(nameof(writeLock)));
            }

            // Only wrappers created by this host are accepted; a plugin's own implementation of
            // the interface cannot be unwrapped and is rejected.
            if (!(writeLock is WriteLockWrapper lockWrapper))
            {
                throw new ParatextPluginException(
                    new ArgumentException($"Unexpected type of writeLock {writeLock.GetType()}"));
            }

            // A lock handed back by a plugin must still be active; the check runs before the
            // wrapper is returned so that work never proceeds under a released lock.
            lockWrapper.VerifyActive();
            return lockWrapper;
        }

        /// <summary>
        /// Converts a severity level procedure type to a verse list item severity type.
        /// </summary>
        /// <param name="severity">severity level to convert</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// When the severity level is not supported by the verse item.
        /// </exception>
        public static VerseListItemType Convert(this SeverityLevel severity)
        {
            switch (severity)
            {
                case SeverityLevel.Information:
                    return VerseListItemType.Information;
                case SeverityLevel.Warning:
                    return VerseListItemType.Warning;
                case SeverityLevel.Error:
                    return VerseListItemType.Error;
                default:
                    throw new ArgumentOutOfRangeException(nameof(severity), severity, null);
            }
        }

        /// <summary>
        /// Converts a verse list item severity type to a severity level procedure type.
        /// </summary>
        /// <param name="severity">severity level to convert</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// When the severity level is not supported by the precedure.
        /// </exception>
        public static SeverityLevel Convert(this VerseListItemType severity)
        {
            switch (severity)
            {
                case VerseListItemType.Information:
                    return SeverityLevel.Information;
                case VerseListItemType.Warning:
                    return SeverityLevel.Warning;
                case VerseListItemType.Error:
                    return SeverityLevel.Error;
                // Extended items have no severity of their own and are reported as Information, so
                // converting back gives Information rather than Extended.
                case VerseListItemType.Extended:
                    return SeverityLevel.Information;
                default:
                    throw new ArgumentOutOfRangeException(nameof(severity), severity, null);
            }
        }

        /// <summary>
        /// Converts a token type of a <see cref="UsfmToken"/> to a marker type of a <see cref="IUsfmToken"/>.
        /// </summary>
        /// <param name="type"> Token type</param>
        /// <returns>Marker type</returns>
        public static MarkerType Convert(this UsfmTokenType type)
        {
            switch (type)
            {
                case UsfmTokenType.Book:
                    return MarkerType.Book;
                case UsfmTokenType.Chapter:
                    return MarkerType.Chapter;
                case UsfmTokenType.Verse:
                    return MarkerType.Verse;
                case UsfmTokenType.Character:
                    return MarkerType.Character;
                case UsfmTokenType.End:
                    return MarkerType.End;
                case UsfmTokenType.Milestone:
                    return MarkerType.Milestone;
                case UsfmTokenType.MilestoneEnd:
                    return MarkerType.MilestoneEnd;
                case UsfmTokenType.Note:
                    return MarkerType.Note;
                case UsfmTokenType.Paragraph:
                    return MarkerType.Paragraph;
                case UsfmTokenType.Unknown:
                    return MarkerType.Unknown;
                default:
                    // Token types added later must be mapped here; until then they throw instead
                    // of becoming Unknown.
                    throw new NotImplementedException($"Unknown or unsupported token type {type}");
            }
        }

        /// <summary>
        /// Converts a <see cref="ScrJustificationType"/> into a text <see cref="Justification"/>
        /// </summary>
        /// <returns>The converted justification type</returns>
        public static Justification Convert(this ScrJustificationType type)
        {
            switch (type)
            {
                case ScrJustificationType.scLeft:
                    return Justification.Left;
                case ScrJustificationType.scCenter:
                    return Justification.Center;
                case ScrJustificationType.scRight:
                    return Justification.Right;
                case ScrJustificationType.scBoth:
                    return Justification.Both;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Converts a marker type of a <see cref="IUsfmToken"/> to a token type of a <see cref="UsfmToken"/>.
        /// </summary>
        /// <param name="type"> Marker type</param>
        /// <returns>Token type</returns>
        public static UsfmTokenType Convert(this MarkerType type)
        {
            switch (type)
            {
                case MarkerType.Book:
                    return UsfmTokenType.Book;
                case MarkerType.Chapter:
                    return UsfmTokenType.Chapter;
                case MarkerType.Verse:
                    return UsfmTokenType.Verse;
                case MarkerType.Character:
                    return UsfmTokenType.Character;
                case MarkerType.End:
                    return UsfmTokenType.End;
                case MarkerType.Milestone:
                    return UsfmTokenType.Milestone;
                case MarkerType.MilestoneEnd:
                    return UsfmTokenType.MilestoneEnd;
                case MarkerType.Note:
                    return UsfmTokenType.Note;
                case MarkerType.Paragraph:
                    return UsfmTokenType.Paragraph;
                case MarkerType.Unknown:
                    return UsfmTokenType.Unknown;
                default:
                    throw new NotImplementedException($"Unknown token type {type}");
            }
        }

        /// <summary>
        /// Converts the unspecified SLT project into a specified known project.
        /// </summary>
        /// <param name="sltProject">specified SLT project</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// When the specified SLT project is unknown.
        /// </exception>
        public static ScrText Convert(this SLTProject sltProject)
        {
            switch (sltProject)
            {
                case SLTProject.Hebrew_Greek:
                    // The last two arguments are passed as false; if the source-language project
                    // is not installed, whatever ScrTextCollection.Get returns for a missing
                    // project is passed on to the caller.
                    return ScrTextCollection.Get("HEB/GRK", false, false);
                case SLTProject.LXX_Greek:
                    return ScrTextCollection.Get("LXX/GRK", false, false);
                case SLTProject.Syriac:
                    return ScrTextCollection.Get("SYR", false, false);
                default:
                    throw new ArgumentOutOfRangeException(nameof(sltProject), sltProject, null);
            }
        }

        public static ProjectNormalization Convert(this NormalizationType normalizationType)
        {
            switch (normalizationType)
            {
                case NormalizationType.Form_D:
                    return ProjectNormalization.NFD;
                case NormalizationType.Form_C:
                    return ProjectNormalization.NFC;
                // Unknown is mapped through explicitly and is not treated as an error.
                case NormalizationType.Unknown:
                    return ProjectNormalization.Undefined;
                default:
                    throw new ArgumentOutOfRangeException(nameof(normalizationType), normalizationType, null);
            }
        }

        public static IBiblicalTermList GetBiblicalTermList(BiblicalTermsInfo btInfo)
        {
            return new BiblicalTermListWrapper(btInfo);
        }

        /// <summary>
        /// Creates an XML document from paragraphs containing formatted strings.
        /// </summary>
        /// <param name="contentParagraphs">The paragraphs of formatted strings.</param>
        public static System.Xml.XmlElement CreateXMLDocumentFromParagraphs(
            IReadOnlyList<CommentParagraph> contentParagraphs)
        {
            // Serialize the content paragraphs and format them with XML.
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            // The writer appends into the document only when disposed, so DocumentElement must be
            // read after this using block ends; reading it inside would see an incomplete or empty
            // tree.
            using (System.Xml.XmlWriter writer = xmlDocument.CreateNavigator().AppendChild())
            {
                writer.WriteStartElement("Contents");

                foreach (CommentParagraph paragraph in contentParagraphs)
                {
                    // A single paragraph is written directly under Contents with no "p" element;
                    // two or more paragraphs each get their own "p". An empty list yields an empty
                    // Contents element.
                    if (contentParagraphs.Count > 1)
                    {
                        writer.WriteStartElement("p");
                    }

                    foreach (FormattedString formattedString in paragraph.Spans)
                    {
                        // A null span aborts the whole build with a plugin exception; the partly
                        // written writer is disposed by the using block and no element is
                        // returned.
                        if (formattedString == null)
                        {
                            throw new ParatextPluginException(
                                new NullReferenceException("Paragraph span cannot be null."));
                        }

                        if (formattedString.Language != null)
                        {
                            writer.WriteStartElement("language");
                            writer.WriteAttributeString("name", formattedString.Language.Id);
                        }

                        // Start elements nest as language, then bold, then italic, and the end
                        // elements below close them in exactly the reverse order. Changing one
                        // order without the other would close the wrong element or produce
                        // malformed XML.
                        if ((formattedString.Style & FormatFlags.Bold) == FormatFlags.Bold)
                        {
                            writer.WriteStartElement("bold");
                        }

                        if ((formattedString.Style & FormatFlags.Italic) == FormatFlags.Italic)
                        {
                            writer.WriteStartElement("italic");
                        }

                        writer.WriteString(formattedString.Text);

                        // Closes the italic element first because it was opened last.
                        if ((formattedString.Style & FormatFlags.Italic) == FormatFlags.Italic)
                        {
                            writer.WriteEndElement();
                        }

                        if ((formattedString.Style & FormatFlags.Bold) == FormatFlags.Bold)
                        {
                            writer.WriteEndElement();
                        }

                        // Closes the language element last because it was opened first, so a span
                        // that is both bold and italic in a language becomes language > bold >
                        // italic > text.
                        if (formattedString.Language != null)
                        {
                            writer.WriteEndElement();
                        }
                    }

                    if (contentParagraphs.Count > 1)
                    {
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();
            }

            return xmlDocument.DocumentElement;
        }
    }
}
