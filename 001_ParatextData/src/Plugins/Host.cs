using ICSharpCode.SharpZipLib.Zip;
using Paratext.Data.Archiving;
using Paratext.Data.InstallationInfo;
using Paratext.Data.Languages;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Repository;
using Paratext.Data.Repository.Mergers;
using Paratext.Data.Terms;
using Paratext.Data.Users;
using Paratext.LexicalContracts;
using Paratext.LexicalContractsV2;
using Paratext.PluginInterfaces;
using PtxUtils;
using PtxUtils.Files;
using SIL.IO;
using SIL.Scripture;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// This abstract class maintains lifetimes and provides events for a plugin host.  It should be
	/// subclassed by host applications (such as 8.0, WebEditor, etc.) to provide control of the
	/// user interface.
	/// </summary>
	/// <remarks>The lifetime of the plugin host should be the lifetime of the running application</remarks>
	public abstract class Host : IPluginHost
	{
		#region Bene-Merge utility classes
		private sealed class DefaultKeyboardProxy : IKeyboard
		{
			public static readonly DefaultKeyboardProxy Singleton = new DefaultKeyboardProxy();

			private DefaultKeyboardProxy()
			{
			}

			public void Activate()
			{
				SIL.Keyboarding.Keyboard.Controller.ActivateDefaultKeyboard();
			}

			/// <summary>
			/// Equal to the Singleton itself, or to a project keyboard proxy whose keyboard Id
			/// matches the current default keyboard's Id. Any other IKeyboard implementation, or
			/// null, compares unequal.
			/// </summary>
			public bool Equals(IKeyboard other)
			{
				if (other == Singleton)
					return true;

				var kbProxy = other as ProjectWrapper.KeyboardProxy;
				// The default keyboard is read on every call, so a proxy that matched before can
				// stop matching once the default keyboard changes.
				return kbProxy != null && SIL.Keyboarding.Keyboard.Controller.DefaultKeyboard.Id == kbProxy.Keyboard.Id;
			}

		}

		/// <summary>
		/// Adapts the internal XmlMerger to both plugin merge interfaces. Each merge level becomes
		/// a list-merge rule built from its root and list-item key expression.
		/// </summary>
		private sealed class XmlMergerWrapper : IDataFileMerger, IProjectFileMerger
		{
			private XmlMerger Merger { get; }

			public XmlMergerWrapper(XMLDataMergeInfo mergeInfo)
			{
				Merger = new XmlMerger(mergeInfo.MergeLevels.Select(l => new XmlListMergeInfo(l.Root, l.ListItemKeyExpression)).ToArray());
				// The strict rule is used only when the plugin asks for it; every other case
				// merges in relaxed order.
				Merger.ElementMergeOrderRule = mergeInfo.RequiresStrictMergeOrder ?
					MergeUtils.MergeOrderRules.Rule1StrictOrder : MergeUtils.MergeOrderRules.Rule0MergeElementsWithoutRegardToOrder;
			}

			/// <summary>
			/// Three-way merge of whole XML documents given as strings. Malformed XML in any of the
			/// three makes XDocument.Parse throw before any merging starts.
			/// </summary>
			public string Merge(string theirs, string mine, string parent)
			{
				XDocument theirsDoc = XDocument.Parse(theirs);
				XDocument mineDoc = XDocument.Parse(mine);
				XDocument parentDoc = XDocument.Parse(parent);
				// Mine is passed first and theirs second, which differs from this method's
				// parameter order. Keep this order when editing.
				return Merger.Merge(mineDoc.Root?.CreateNavigator(), theirsDoc.Root?.CreateNavigator(),
					parentDoc.Root?.CreateNavigator()).OuterXml;
			}

			public void Merge(IProjectFileMergeData mergeData)
			{
				Merger.Merge(mergeData);
			}
		}
		#endregion

		#region Constructor
		protected Host()
		{

		}
		#endregion

		#region Abstract methods for subclasses to implement
		/// <summary>Abstract.  Returns null if none.</summary>
		protected abstract IEnhancedResourceProvider EnhancedResourceProvider { get; }

		/// <summary>Abstract. A convenient way for plugins to save UI state between invocations</summary>
		public abstract IUserSettings UserSettings { get; }

		/// <summary>Abstract.  A list of Paratext Windows</summary>
		public abstract IReadOnlyList<IParatextChildState> AllOpenWindows { get; }

		/// <summary>Abstract. Shows or activates the built-in Reference List window.</summary>
		/// <returns></returns>
		public abstract IReferenceListWindow ReferenceList { get; }

		/// <summary>Abstract. Shows or activates the built-in Biblical Terms window.</summary>
		public abstract IBiblicalTermsWindow BiblicalTermsWindow { get; }

		/// <summary>
		/// Abstract. Opens an Biblical Term List window.
		/// </summary>
		/// <param name="project">The project to open it for, or null to use the default project.
		/// </param>
		/// <param name="behavior">Specify where the window gets opened</param>
		/// <param name="verseRef">The verse reference, if its known</param>
		/// <param name="wordToSelect">Identifies the word in the tabbed verses within the Bible 
		/// text that will be selected after the list is loaded. If not included or less than 0, 
		/// the word at the beginning of the Bible text segment is selected. This parameter is a 
		/// one-based count of contained words, up to and including the selected word.</param>
		public abstract void OpenSLTWindowFor(SLTProject project, OpenWindowBehavior behavior, IVerseRef verseRef, int wordToSelect = -1);

		/// <summary>Abstract. Return the name of the host application</summary>
		public abstract string ApplicationName { get; }

		/// <summary>Abstract. Return the current version of the host application</summary>
		public abstract Version ApplicationVersion { get; }

		/// <summary>Abstract. Return the current window with its selections</summary>
		public abstract IParatextChildState ActiveWindowState { get; }

		/// <summary>Abstract. Set the reference for the appropriate sync group</summary>
		public abstract void SetReferenceForSyncGroup(IVerseRef verseRef, SyncReferenceGroup group);

		/// <summary>
		/// Abstract. Opens a Text Window.
		/// </summary>
		/// <param name="project">The project to open it for, or null to use the default project.</param>
		/// <param name="behavior">Specify where the window gets opened</param>
		/// <param name="verseRef">The verse reference</param>
		public abstract void OpenTextWindowFor(IReadOnlyProject project, OpenWindowBehavior behavior, IVerseRef verseRef);

		/// <summary>
		/// Abstract. Opens an Enhanced Resource Window.
		/// </summary>
		/// <param name="project">The project to open it for, or null to use the default project.</param>
		/// <param name="behavior">Specify where the window gets opened</param>
		/// <param name="verseRef">The verse reference</param>
		public abstract void OpenEnhancedResourceWindowFor(IReadOnlyProject project, OpenWindowBehavior behavior, IVerseRef verseRef);

		/// <summary>
		/// Abstract. Opens an Dictionary Window (which includes projects with types of Lexicon, Glossary,
		/// and Back Translation.)
		/// </summary>
		/// <param name="project">The project to open it for, or null to use the default project.</param>
		/// <param name="behavior">Specify where the window gets opened</param>
		/// <param name="dictionaryEntry">A dictionary entry</param>
		public abstract void OpenDictionaryWindowFor(IReadOnlyProject project, OpenWindowBehavior behavior, string dictionaryEntry);
		#endregion

		#region Events a plugin can subscribe to
		/// <summary>
		/// Fires when the plugin host wants to shut down.
		/// </summary>
		/// <remarks>This event is can fire many times, but only one "yes" response is allowed,
		/// which must come when the VersionOneShuttingDown event fires for version one, i.e. none of the
		/// new plugin functionality or host are integrated in shutting down yet. As integration goes on,
		/// cancellation wll be easier and easier.</remarks>
		public event CancelEventHandler ShuttingDown;

		/// <summary>
		/// Fires when an active window in Paratext changes the active reference.
		/// </summary>
		public event ReferenceChangedHandler VerseRefChanged;

		/// <summary>
		/// Fires when the active window's verse reference or selelction (or both)change
		/// </summary>
		public event WindowSelectionChangedHandler ActiveWindowSelectionChanged;

		#endregion

		#region IPluginHost

		#region Properties
		/// <summary>Return a keyboard object that can be used to change keyboard activation or compare
		/// with keyboards returned by IMarkerInfo objects.</summary>
		public IKeyboard DefaultKeyboard => DefaultKeyboardProxy.Singleton;

		/// <summary>
		/// Return information about the current user for the purpose of tracking
		/// adjustments made by users
		/// </summary>
		public IUserInfo UserInfo =>
			new UserInfo(RegistrationInfo.DefaultUser);

		/// <summary>
		/// Return a list of all accessible resources in the application.
		/// This should be used for example in the UI to allow a user to choose a resource for a given 
		/// operation like removing adjustments or applying a versification.  This list should also be 
		/// used in the resource comboboxes, although that is not currently the case.
		/// </summary>
		public virtual IReadOnlyList<IReadOnlyProject> AllResources =>
			ScrTextCollection.ScrTexts(IncludeProjects.AllAccessible).Where(x => x.IsResourceProject && x.Settings.TranslationInfo.Type.IsScripture()).Select(s =>
				PluginUtils.Convert(s)).ToList();

		/// <summary>
		/// Return a list of all enhanced resources.
		/// </summary>
		public IReadOnlyList<IReadOnlyProject> AllEnhancedResources =>
			EnhancedResourceProvider?.AvailableBibles.Select(s => PluginUtils.Convert(s)).ToList() ?? new List<IParatextProject>();
		#endregion

		#region Methods implementing the IPluginHost interface
		/// <summary>
		/// Write data to the file cache for the plugin (but Paratext keeps it)
		/// </summary>
		/// <param name="obj">An object that's able to tell us the plugins unique key, i.e.
		/// its class heirarchy.</param>
		/// <param name="dataIdentifier">Current version's return value of some IPluginObject.PluginDataIdentifiers</param>
		/// <param name="writeData">A function that performs TextWriteroperations</param>
		public void PutPluginData(IPluginObject obj, string dataIdentifier,
			Action<TextWriter> writeData)
		{
			// The true argument differs from the read paths below, which pass false.
			string file = PluginUtils.PluginInfoProvider.GetPluginDataFilePath(obj, dataIdentifier,  true);
			// The write is handed off to the backup helper, which supplies the stream to write.
			BackupFileUtils.WriteFileCreatingBackup(file, fileToWrite =>
			{
				// Disposing the writer also disposes the FlushingStream, so the data is flushed
				// before the backup helper finishes.
				using (var stream = new FlushingStream(fileToWrite))
				using (TextWriter writer = new StreamWriter(stream))
				{
					writeData(writer);
				}
			});
		}

		/// <summary>
		/// Retrieve a construct previously stored by a PutPluginData Call. If it does not exist, then the value
		/// null should be returned as a normal case.
		/// </summary>
		/// <param name="obj">An object that's able to tell us the plugins unique key, i.e.
		/// its class heirarchy.</param>
		/// <param name="dataIdentifier">Current version's return value of some IPluginObject.PluginDataIdentifiers</param>
		/// <returns></returns>
		public TextReader GetPluginData(IPluginObject obj, string dataIdentifier)
		{
			var file = PluginUtils.PluginInfoProvider.GetPluginDataFilePath(obj, dataIdentifier, false);
			// A missing file is a normal case and gives null, not an exception. The caller owns
			// the returned reader and must dispose it.
			if (!File.Exists(file))
				return null;

			return new StreamReader(file);
		}

		/// <summary>
		/// Retrieve last modified time for construct previously stored by PutPluginData Call. If it does not exist, then the value
		/// MinDateTime should be returned as a normal case.
		/// </summary>
		/// <param name="obj">An object that's able to tell us the plugins unique key, i.e.
		/// its class heirarchy.</param>
		/// <param name="dataIdentifier">Current version's return value of some IPluginObject.PluginDataIdentifiers</param>
		/// <returns></returns>
		public DateTime GetPluginDataModifiedTime(IPluginObject obj, string dataIdentifier)
		{
			var file = PluginUtils.PluginInfoProvider.GetPluginDataFilePath(obj, dataIdentifier, false);
			// DateTime.MinValue marks "never stored", so callers can compare it with any real
			// write time.
			if (!File.Exists(file))
				return DateTime.MinValue;
			// Local time, as File.GetLastWriteTime returns.
			return File.GetLastWriteTime(file);
		}

		/// <summary>
		/// Deletes the file for identifier created by PutPluginData.
		/// </summary>
		/// <param name="dataIdentifier">Identifier.</param>
		public void DeletePluginData(IPluginObject obj, string dataIdentifier)
		{
			var file = PluginUtils.PluginInfoProvider.GetPluginDataFilePath(obj, dataIdentifier, false);
			// Deleting data that was never stored does nothing.
			if (File.Exists(file))
				RobustFile.Delete(file);
		}

		/// <summary>
		/// Gets the XML data file merger.  When implemented, this will apply more sophisticated 
		/// behavior in merging than is possible with simple text merge -- e.g. resolving conflicting 
		/// additions that are sibling elements, or even deeper in the heirarchy.
		/// </summary>
		public IDataFileMerger GetXmlMerger(XMLDataMergeInfo mergeInfo)
		{
			// Plugin callers get argument errors wrapped in ParatextPluginException, not raw
			// framework exceptions.
			if (mergeInfo == null)
				throw new ParatextPluginException(new ArgumentNullException(nameof(mergeInfo)));
			return new XmlMergerWrapper(mergeInfo);
		}

		/// <summary>
		/// Get one of Paratext's standard external versifications.
		/// </summary>
		public IVersification GetStandardVersification(StandardScrVersType type)
		{
			// Unknown has no standard versification to build, so it is rejected up front.
			if (type == StandardScrVersType.Unknown)
				throw new ParatextPluginException(new ArgumentException("Cannot create a standard versification of type Unknown"));
			return new VersificationWrapper(new ScrVers(PluginUtils.Convert(type)));
		}
		#endregion

		/// <summary>
		/// Create a wrapper for Paratext's internal biblical term list. THIS IS ONLY FOR USE IN SAUCE.
		/// </summary>
		public IBiblicalTermList GetBiblicalTermList(BiblicalTermListType type)
		{
			return new BiblicalTermListWrapper(new BiblicalTermsInfo(PluginUtils.Convert(type)));
		}

		/// <summary>Writes to the system trace log with this plugin object logging under its unique name path</summary>
		/// <param name="obj">The plugin object calling the Log method, so we know what assembly
		/// name to prefix on each log message</param>
		/// <param name="logFormatStr">The message to log</param>
		/// <param name="formatArguments">Parameters for use in case the logFormatStr uses
		/// place holders.</param>
		public void Log(IPluginObject obj, string logFormatStr, params object[] formatArguments)
		{
			// The prefix goes out with Write and the message with WriteLine, so both land on one
			// trace line. If formatting throws, the prefix has already been written with no
			// message after it.
			Trace.Write(LogTraceListener.CreateTracePrefix(", " + PluginUtils.PluginInfoProvider.GetPluginUniquePathKey(obj)));
			try
			{
				// A null format string or a placeholder index past the supplied arguments is
				// reported to the plugin as ParatextPluginException.
				Trace.WriteLine(string.Format(logFormatStr, formatArguments));
			}
			catch (ArgumentNullException exc)
			{
				throw new ParatextPluginException(exc);
			}
			catch (FormatException exc)
			{
				throw new ParatextPluginException(exc);
			}
		}

		/// <summary> Flushes the system trace log to the disk file.</summary>
		public void FlushLog()
		{
			Trace.Flush();
		}

		/// <summary>
		/// Get all projects that are not resources.
		/// </summary>
		public IReadOnlyList<IProject> GetAllProjects()
		{
			return GetAllProjects(false);
		}

		/// <summary>
		/// Gets all the projects, with or without resources.
		/// </summary>
		public IReadOnlyList<IProject> GetAllProjects(bool includeResources)
		{
			// Non-resource projects always come first. Resources, when asked for, are appended
			// after them.
			var result = ScrTextCollection.ScrTexts(IncludeProjects.NoResources).Select(s => PluginUtils.Convert(s)).ToList();

			if (includeResources)
				result.AddRange(ScrTextCollection.ScrTexts(IncludeProjects.AllAccessible).Where(x => x.IsResourceProject && x.Settings.TranslationInfo.Type.IsScripture()).Select(s => PluginUtils.Convert(s)));

			return result;
		}
		#endregion
		#region Other public methods

		/// <summary>
		/// Called from CloseProject method of the subclass' implementation of IParatextCallbacks.
		/// </summary>
		public void OnShuttingDown(CancelEventArgs args)
		{
			// Every subscriber gets the same args, so one handler setting Cancel is seen by the
			// caller after all handlers have run.
			ShuttingDown?.Invoke(this, args);
		}

		/// <summary>
		/// Raises the ActiveWindowSelectionChanged event with the active window and its selections.
		/// </summary>
		public void OnChildWindowSelectionChanged()
		{
			// The state is read once so the window and its selections are taken from the same
			// snapshot. This assumes ActiveWindowState is non-null.
			var activeState = ActiveWindowState;
			ActiveWindowSelectionChanged?.Invoke(this, activeState, activeState.Selections);
		}

		/// <summary>
		/// Called in 8.0 during SetRef and other methods and in WebEditorApp in ref change handler
		/// </summary>
		protected void OnVerseRefChanged(VerseRef newReference, SyncReferenceGroup scrollGroup)
		{
			// The internal VerseRef is converted to the plugin-facing type before the event is
			// raised.
			VerseRefChanged?.Invoke(this, PluginUtils.Convert(newReference), scrollGroup);
		}
		#endregion
	}
}
