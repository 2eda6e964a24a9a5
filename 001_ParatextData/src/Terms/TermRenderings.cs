using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PtxUtils;
using Paratext.Data;
using Paratext.Data.ProjectFileAccess;
using PtxUtils.Progress;
using PtxUtils.UndoRedo;

namespace Paratext.Data.Terms
{
	/// <summary>
	/// Represents the biblical term renderings for a given project.
	/// </summary>
	public class TermRenderings : PersistedProjectFile
	{
		public const string legacyTermRenderingsFileName = @"BiblicalTerms{0}.xml";	// {0} == optional project/system name
		public const string legacyAuxiliaryInfoFileName = "RenderingAuxiliaryInfo.xml";
		public const string legacyTermChangesFileName = "TermRenderingChanges.xml";
		public const string fileName = "TermRenderings.xml";

		#region Data members

		protected TermRenderingsList renderingsList;

		/// A facility for undoing/redoing changes to biblical terms.
		private readonly UndoRedoStack undoStack = new UndoRedoStack();

		#endregion		// Data members

		#region Construction

		/// <summary>
		/// Prevent observing classes from directly instantiating this.
		/// </summary>
		protected TermRenderings(ScrText scrText) : base(scrText, fileName)
		{
			// Loads renderingsList immediately, so every delegating member below can assume it is
			// non-null once construction finishes.
			Reload();
		}

		/// <summary>
		/// Gets or loads renderings for the specified scripture context.
		/// </summary>
		public static TermRenderings GetTermRenderings(ScrText scrText)
		{
			// Keys the cache on the settings project, so every request resolving to the same
			// SettingsScrText shares one TermRenderings instance and one undo stack.
			ScrText scrTextToUse = scrText.SettingsScrText;
			return FromCache(
				scrTextToUse,
				fileName,
				relPath => new TermRenderings(scrTextToUse));
		}

		/// <summary>
		/// Use this to update the renderings to a specified set.
		/// </summary>
		public void SetTermRenderings(TermRenderingsList termList)
		{
			// Swapping the list under the update lock keeps readers from seeing a half-finished
			// replacement; the undo stack is cleared afterwards because its entries refer to the
			// old list.
			using (UpdateLock(true))
			{
				renderingsList = termList;
			}
			undoStack.Clear();
		}

		#endregion			// Construction

		#region PersistedProjectFile overrides

		/// <summary>
		/// Overriden to read data from disk. Assumes that the _locker object is locked.
		/// </summary>
		protected override void ReadFromDisk()
		{
			// A missing or unreadable file yields an empty list rather than null, so the
			// delegating members never need a null check.
			renderingsList = ReadFile<TermRenderingsList>() ?? new TermRenderingsList();
			// The undo stack is cleared later on the UI thread, not here under the lock, so undo
			// entries that referred to the data before reload are dropped.
			ProgressUtils.InvokeLaterOnUIThread(delegate
				{
					undoStack.Clear();
				}
			);
		}

		/// <summary>
		/// Overriden to write data to disk. Derived classes implementing this should call
		/// SaveFile().  Assumes that the _locker object is locked.
		/// </summary>
		protected override void WriteToDisk()
		{
			SaveFile(renderingsList);
		}
		#endregion

		// Delegate relevant methods
		public bool HasRendering(string id)
		{
			return renderingsList.HasRendering(id);
		}

		public bool HasEntry(string id)
		{
			return renderingsList.HasEntry(id);
		}

		public TermRendering GetRendering(string id)
		{
			return renderingsList.GetRendering(id);
		}

		public void RemoveRendering(string id)
		{
			renderingsList.RemoveRendering(id);
		}

		/// <summary>
		/// When cloneRendering is false the list may keep the caller's object, so later edits to it
		/// may change the stored rendering.
		/// </summary>
		public TermRendering ReplaceOrCreateRendering(TermRendering newRenderingToUse, bool cloneRendering = false)
		{
			return renderingsList.ReplaceOrCreateRendering(newRenderingToUse, cloneRendering);
		}

		public bool SomeRenderingsPresent => renderingsList.Renderings.Any();

		#region Properties

		/// <summary>
		/// Gets the UndoRedoStack for this object
		/// </summary> 
		public UndoRedoStack UndoStack { get { return undoStack; } }

		public IEnumerable<TermRendering> Renderings => renderingsList.Renderings;

		#endregion
	}
}
