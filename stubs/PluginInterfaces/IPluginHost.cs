// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// Services the host application offers to plug-ins.
	/// </summary>
	public interface IPluginHost
	{
		/// <summary>Raised when the host wants to shut down; a handler may cancel.</summary>
		event CancelEventHandler ShuttingDown;

		/// <summary>Raised when an active window changes its reference.</summary>
		event ReferenceChangedHandler VerseRefChanged;

		/// <summary>Raised when the active window's reference or selection changes.</summary>
		event WindowSelectionChangedHandler ActiveWindowSelectionChanged;

		/// <summary>Settings where plug-ins keep their state between runs.</summary>
		IUserSettings UserSettings { get; }

		/// <summary>The open windows of the host.</summary>
		IReadOnlyList<IParatextChildState> AllOpenWindows { get; }

		/// <summary>The host's reference list window.</summary>
		IReferenceListWindow ReferenceList { get; }

		/// <summary>The host's biblical terms window.</summary>
		IBiblicalTermsWindow BiblicalTermsWindow { get; }

		/// <summary>Name of the host application.</summary>
		string ApplicationName { get; }

		/// <summary>Version of the host application.</summary>
		Version ApplicationVersion { get; }

		/// <summary>The active window with its selections.</summary>
		IParatextChildState ActiveWindowState { get; }

		/// <summary>The default keyboard.</summary>
		IKeyboard DefaultKeyboard { get; }

		/// <summary>The current user.</summary>
		IUserInfo UserInfo { get; }

		/// <summary>All accessible Scripture resources.</summary>
		IReadOnlyList<IReadOnlyProject> AllResources { get; }

		/// <summary>All enhanced resources.</summary>
		IReadOnlyList<IReadOnlyProject> AllEnhancedResources { get; }

		/// <summary>Opens a source language text window.</summary>
		void OpenSLTWindowFor(SLTProject project, OpenWindowBehavior behavior, IVerseRef verseRef, int wordToSelect = -1);

		/// <summary>Sets the reference of a sync group.</summary>
		void SetReferenceForSyncGroup(IVerseRef verseRef, SyncReferenceGroup group);

		/// <summary>Opens a text window.</summary>
		void OpenTextWindowFor(IReadOnlyProject project, OpenWindowBehavior behavior, IVerseRef verseRef);

		/// <summary>Opens an enhanced resource window.</summary>
		void OpenEnhancedResourceWindowFor(IReadOnlyProject project, OpenWindowBehavior behavior, IVerseRef verseRef);

		/// <summary>Opens a dictionary window.</summary>
		void OpenDictionaryWindowFor(IReadOnlyProject project, OpenWindowBehavior behavior, string dictionaryEntry);

		/// <summary>Stores a plug-in's data under an identifier.</summary>
		void PutPluginData(IPluginObject obj, string dataIdentifier, Action<TextWriter> writeData);

		/// <summary>Reads a plug-in's stored data; null if none.</summary>
		TextReader GetPluginData(IPluginObject obj, string dataIdentifier);

		/// <summary>When a plug-in's data was last written; DateTime.MinValue if never.</summary>
		DateTime GetPluginDataModifiedTime(IPluginObject obj, string dataIdentifier);

		/// <summary>Deletes a plug-in's stored data.</summary>
		void DeletePluginData(IPluginObject obj, string dataIdentifier);

		/// <summary>Gets a merger for a plug-in's XML data.</summary>
		IDataFileMerger GetXmlMerger(XMLDataMergeInfo mergeInfo);

		/// <summary>Gets a standard versification.</summary>
		IVersification GetStandardVersification(StandardScrVersType type);

		/// <summary>Gets a biblical term list.</summary>
		IBiblicalTermList GetBiblicalTermList(BiblicalTermListType type);

		/// <summary>Writes to the host's log.</summary>
		void Log(IPluginObject obj, string logFormatStr, params object[] formatArguments);

		/// <summary>Flushes the host's log.</summary>
		void FlushLog();

		/// <summary>All projects that are not resources.</summary>
		IReadOnlyList<IProject> GetAllProjects();

		/// <summary>All projects, with or without resources.</summary>
		IReadOnlyList<IProject> GetAllProjects(bool includeResources);
	}
}
