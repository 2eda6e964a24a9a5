/*
 * Adapts a Paratext Term to the plugin IBiblicalTerm interface, using the term's Id as its lemma,
 * its equality key and its string form. Occurrences converts the term's references to plugin verse
 * refs on every read. Gloss prefers a localized gloss and falls back to the term's local gloss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Terms;
using Paratext.PluginInterfaces;
using PtxUtils;
using NetLoc;

namespace Paratext.Data.Plugins
{
	/// <summary>Wraps a Biblical Term <see cref="Term"/> in the <see cref="IBiblicalTerm"/> interface.</summary>
	internal sealed class BiblicalTermWrapper : IBiblicalTerm, IEquatable<IBiblicalTerm>
	{
		/// <summary>Initializes a new instance of the <see cref="BiblicalTermWrapper"/> class.</summary>
		public BiblicalTermWrapper(Term term)
		{
			Term = term ?? throw new ArgumentNullException("term");
		}

		/// <summary>The Paratext.Data Term</summary>
		public Term Term { get; }

		/// <inheritdoc />
		public string Lemma => Term.Id;

		/// <inheritdoc />
		public IReadOnlyList<IVerseRef> Occurrences => Term.References.Select(r => PluginUtils.Convert(r.VerseRef)).ToList();

		/// <inheritdoc />
		public string Gloss(string locale = null)
		{
			TermLocalizations locs;
			try
			{
				// A null locale means the localizer's default language. The default language is
				// also passed as the second argument, and an ArgumentException reaches plugins as
				// a ParatextPluginException.
				locs = TermLocalizations.GetTermLocalizations(locale ?? Localizer.Default.LanguageId, Localizer.Default.LanguageId);
			}
			catch (ArgumentException e)
			{
				throw new ParatextPluginException(e);
			}
			var tloc = locs.GetTermLocalization(Term.Id);
			// If the localization for this term has a null or empty gloss, Term.LocalGloss is
			// returned instead.
			if (!string.IsNullOrEmpty(tloc.Gloss))
				return tloc.Gloss;
			return Term.LocalGloss;
		}

		/// <inheritdoc />
		public bool Equals(IBiblicalTerm other) => (other != null ? PluginUtils.Convert(other).Id : null) == Term.Id;

		/// <inheritdoc />
		public override string ToString()
		{
			return Term.Id;
		}
	}
}
