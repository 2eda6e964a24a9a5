using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Paratext.Data.Terms;
using Paratext.PluginInterfaces;
using SIL.Keyboarding;
using SIL.Scripture;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// A project as plug-ins see it (<see cref="IParatextProject"/>), over a <see cref="ScrText"/>.
	/// There is one wrapper per project, made by <see cref="GetOrCreate"/>.
	/// </summary>
	internal sealed class ProjectWrapper : IParatextProject
	{
		#region Keyboard proxy
		/// <summary>
		/// A project's keyboard as plug-ins see it (<see cref="IKeyboard"/>).
		/// </summary>
		internal sealed class KeyboardProxy : IKeyboard
		{
			/// <summary>Creates a proxy of the keyboard.</summary>
			public KeyboardProxy(IKeyboardDefinition keyboard)
			{
				Keyboard = keyboard;
			}

			/// <summary>The keyboard.</summary>
			public IKeyboardDefinition Keyboard { get; }

			/// <summary>Switches to the keyboard.</summary>
			public void Activate()
			{
				keyboardHelper.Activate(Keyboard);
			}

			/// <summary>Equal to a proxy of the keyboard with the same Id.</summary>
			public bool Equals(IKeyboard other)
			{
				return other is KeyboardProxy proxy && proxy.Keyboard.Id == Keyboard.Id;
			}
		}
		#endregion

		#region Data members
		private static readonly ConditionalWeakTable<ScrText, ProjectWrapper> wrappers = new ConditionalWeakTable<ScrText, ProjectWrapper>();
		private static IKeyboardHelper keyboardHelper;
		#endregion

		#region Construction
		/// <summary>
		/// Sets the host application's helpers and factories; called once by
		/// <see cref="PluginUtils.InitializePluginSystem"/>.
		/// </summary>
		public static void Initialize(IKeyboardHelper keyboardHelper, Func<ScrText, ICommentManager> commentManagerFactory,
			Func<ScrText, IRenderingsGuesser> renderingsGuesserFactory, Func<ScrStylesheet, List<IMarkerInfo>> markerInfoFactory)
		{
			ProjectWrapper.keyboardHelper = keyboardHelper;
			CommentManagerFactory = commentManagerFactory;
			RenderingsGuesserFactory = renderingsGuesserFactory;
			MarkerInfoFactory = markerInfoFactory;
		}

		/// <summary>
		/// The wrapper of the project: made on first use, the same one afterwards (while the project lives).
		/// </summary>
		public static ProjectWrapper GetOrCreate(ScrText scrText)
		{
			return wrappers.GetValue(scrText, s => new ProjectWrapper(s));
		}

		private ProjectWrapper(ScrText scrText)
		{
			ScrText = scrText;
			IKeyboardDefinition keyboard = keyboardHelper?.GetKeyboard(scrText);
			if (keyboard != null)
				Keyboard = new KeyboardProxy(keyboard);
		}
		#endregion

		#region Properties
		/// <summary>The host application's comment manager of a project; null to use the library's.</summary>
		internal static Func<ScrText, ICommentManager> CommentManagerFactory { get; private set; }

		/// <summary>The host application's renderings guesser of a project; null to use the library's.</summary>
		internal static Func<ScrText, IRenderingsGuesser> RenderingsGuesserFactory { get; private set; }

		/// <summary>The host application's marker information of a stylesheet; null to use the library's.</summary>
		internal static Func<ScrStylesheet, List<IMarkerInfo>> MarkerInfoFactory { get; private set; }

		/// <summary>The project.</summary>
		public ScrText ScrText { get; }

		/// <summary>The keyboard of the project; null when none is set.</summary>
		public IKeyboard Keyboard { get; }
		#endregion

		#region IReadOnlyProject
		/// <inheritdoc />
		public string GetUSFM(int bookNum, int chapterNum)
		{
			return ScrText.GetText(new VerseRef(bookNum, chapterNum, 0, ScrText.Settings.Versification), true, true);
		}

		/// <inheritdoc />
		public IBiblicalTermRenderings GetBiblicalTermRenderings(IBiblicalTerm term, bool fallbackToGuesses)
		{
			Term libTerm = term.Convert();
			TermRendering rendering = TermRenderings.GetTermRenderings(ScrText).GetRendering(libTerm.Id);
			if (rendering != null && rendering.HasRenderingsDefined)
				return new BiblicalTermRenderings(libTerm.Lemma, rendering.Guess, rendering.RenderingsEntries.ToList());
			List<string> guesses = fallbackToGuesses ? RenderingsGuesserFactory?.Invoke(ScrText)?.GetGuessesForTerm(libTerm) : null;
			return new BiblicalTermRenderings(libTerm.Lemma, true, guesses ?? new List<string>());
		}
		#endregion

		#region IProject
		/// <inheritdoc />
		public IWriteLock RequestWriteLock(IPluginObject obj, Action<IWriteLock> releaseRequested, int bookNum, int chapterNum)
		{
			return WriteLockWrapper.ObtainLock(obj, WriteScope.ProjectText(ScrText, bookNum, chapterNum), releaseRequested);
		}

		/// <inheritdoc />
		public void PutUSFM(IWriteLock writeLock, string usfm, int bookNum, int chapterNum)
		{
			ScrText.PutText(bookNum, chapterNum, true, usfm, writeLock.Convert().Lock);
		}
		#endregion
	}
}
