namespace Paratext.Data.ProjectSettingsAccess
{
	/// <summary>
	/// Holds a continuer mark and its alternative.
	/// </summary>
	public readonly struct ContinuerMarks
	{
		/// <summary>
		/// Gets the continuer literal which may be longer than one character.
		/// </summary>
		public readonly string Continuer;

		/// <summary>
		/// Gets the alternative continuer literal which may be longer than one character.
		/// </summary>
		public readonly string AltContinuer;

		/// <summary>
		/// Construct continuer marks from a string.
		/// </summary>
		/// <param name="continuerWithOptionalAlt">The string containing continuer stuff.</param>
		/// <param name="defaultContinuer">An optional default continuer if the first item in the string
		/// is blank.  (If the user goes to the trouble of typing | he very likely has made the decision
		/// that he doesn't want the default continuer.)</param>
		public ContinuerMarks(string continuerWithOptionalAlt, string defaultContinuer = "")
		{
			// The default only replaces a blank primary typed without a '|'; an explicit "|x" keeps
			// both as typed.
			bool hasAlt = QuoteMarks.SeparateAlt(continuerWithOptionalAlt, out Continuer, out AltContinuer);
			if (Continuer.Length == 0 && !hasAlt)
				Continuer = defaultContinuer;
			// Without a '|' the alt mirrors the primary, so ToString prints the single value and
			// round-trips.
			if (!hasAlt)
				AltContinuer = Continuer;
		}

		/// <summary>
		/// Gets a value indicating whether the marks are set.
		/// </summary>
		public bool IsEmpty => Continuer.Length == 0;

		/// <summary>
		/// Gets a value indicating whether quote marks have long quotes.
		/// </summary>
		public bool HasLongContinuer => Continuer.Length > 1 ||
			AltContinuer.Length > 1;

		/// <summary>
		/// Gets the one of the two continuers literals depending on whether an alternative is asked for.
		/// </summary>
		/// <param name="alternate">Indicates whether the alternative continuer is requested.</param>
		/// <returns>The continuer literal.</returns>
		public string Get(bool alternate) => alternate
			? AltContinuer
			: Continuer;

		/// <summary>
		/// ToString returns a form almost exactly the same as the "primary and secondary continuer marks"
		/// screen accepts, that is, a string like continuer|altcontinuer
		/// </summary>
		public override string ToString() => Continuer == AltContinuer
			? Continuer
			: Continuer + "|" + AltContinuer;
	}
}
