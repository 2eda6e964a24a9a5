using System;

namespace NetLoc
{
	/// <summary>
	/// A LocUpdater that runs an action whenever the localized text has to be refreshed.
	/// </summary>
	public sealed class SimpleLocUpdater : LocUpdater
	{
		private readonly Action<Localizer> update;

		/// <summary>
		/// Creates an updater that runs the given action.
		/// </summary>
		public SimpleLocUpdater(Action<Localizer> update)
		{
			this.update = update;
		}

		/// <summary>
		/// Runs the action; the updater stays registered.
		/// </summary>
		public bool Update(Localizer localizer)
		{
			update(localizer);
			return true;
		}

		/// <summary>
		/// This updater is not tied to one key.
		/// </summary>
		public LocKey LocKey => null;
	}
}
