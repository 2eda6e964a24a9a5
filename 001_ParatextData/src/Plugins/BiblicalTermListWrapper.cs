/*
 * Wraps one biblical terms list, identified by its info object, behind the plugin
 * IBiblicalTermList interface. The constructor loads the terms once. TermsList can be null when
 * loading fails, and enumeration then yields nothing; otherwise it yields each term wrapped as a
 * BiblicalTermWrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Terms;
using Paratext.PluginInterfaces;
using PtxUtils;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// Wrapper providing list of biblical terms matching the user's request
	/// </summary>
	internal class BiblicalTermListWrapper : IBiblicalTermList
	{
		/// <summary>Create a BiblicalTermListWrapper</summary>
		public BiblicalTermListWrapper(BiblicalTermsInfo btInfo)
		{
			this.btInfo = btInfo ?? throw new ArgumentNullException("btInfo");
			// Loading goes through IgnoreErrors so that a missing project does not throw here. A
			// null TermsList is then handled by IsAvailable and GetEnumerator.
			TermsList = ErrorUtils.IgnoreErrors("Could be a missing project",
				() => BiblicalTerms.GetBiblicalTerms(btInfo));
		}

		/// <summary>The found terms</summary>
		public BiblicalTerms TermsList { get; }
		/// <summary>Are there any terms?</summary>
		public bool IsAvailable => TermsList != null;
		/// <summary>The localized name</summary>
		public string LocalizedName => btInfo.Display;

		private readonly BiblicalTermsInfo btInfo;

		public bool Equals(IBiblicalTermList other)
		{
			if (!(other is BiblicalTermListWrapper otherWrapper))
				return false;
			// Equality depends only on the info object, not on the loaded terms.
			return btInfo.Equals(otherWrapper.btInfo);
		}

		/// <summary>
		/// Each enumeration builds fresh wrappers, and a null TermsList gives an empty sequence.
		/// </summary>
		public IEnumerator<IBiblicalTerm> GetEnumerator() =>
			TermsList?.Terms.Select(t => new BiblicalTermWrapper(t)).GetEnumerator()
			?? Enumerable.Empty<IBiblicalTerm>().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
