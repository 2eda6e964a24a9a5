namespace Paratext.Data.Terms
{
	/// <summary>
	/// Counts the found, denied and missing renderings of biblical terms
	/// </summary>
	public sealed class RenderingCounts
	{
		/// <summary>The number of the renderings found</summary>
		public int Found;
		/// <summary>The number of the renderings denied</summary>
		public int Denied;
		/// <summary>The number of the renderings missing</summary>
		public int Missing;
		/// <summary>True when the underlying text exists for at least one biblical term</summary>
		public bool AtLeastOneBook;

		/// <summary>
		/// Gets the biblical term rendering status
		/// </summary>
		public BiblicalTermStatus Status
		{
			get
			{
				// No matching text so the term renderings are irrelevant.
				if (!AtLeastOneBook)
					return BiblicalTermStatus.SomeMissing;

				return SimpleStatus;
			}
		}

		/// <summary>
		/// Gets the simple status without the some/none text check.
		/// </summary>
		public BiblicalTermStatus SimpleStatus
		{
			get
			{
				// Missing outranks Denied. For example, Found=5, Denied=1, Missing=0 gives
				// AllFoundOrDenied, and any Missing above 0 gives SomeMissing.
				if (Missing > 0)
					return BiblicalTermStatus.SomeMissing;

				// Missing renderings have maximum priority, Denials second
				return Denied > 0 ? BiblicalTermStatus.AllFoundOrDenied : BiblicalTermStatus.AllFound;
			}
		}

		/// <summary>
		/// Gets the total number of Biblical Terms
		/// </summary>
		public int Total => Found + Denied + Missing;

		/// <summary>
		/// Updates the counts based on the passed in data.  Handles booleans.
		/// </summary>
		/// <param name="foundText"></param>
		/// <param name="renderingFound"></param>
		/// <param name="renderingDenied"></param>
		public void Update(bool foundText, bool renderingFound, bool renderingDenied)
		{
			// Once we found at least one book all stays true.
			AtLeastOneBook |= foundText;

			// Found wins when both flags are true. Each call raises exactly one counter, so Total
			// equals the number of Update calls.
			if (renderingFound)
				++Found;
			else if (renderingDenied)
				++Denied;
			else
				++Missing;
		}
	}
}
