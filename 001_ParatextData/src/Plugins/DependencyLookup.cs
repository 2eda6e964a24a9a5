using System;
using System.Collections.Generic;
using Paratext.Data.ProjectComments;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// Finds the object of a given service type that belongs to a project.
	/// </summary>
	public static class DependencyLookup
	{
		private static readonly Dictionary<Type, Func<ScrText, object>> factories = new Dictionary<Type, Func<ScrText, object>>
		{
			{ typeof(ICommentManager), CommentManager.Get }
		};

		/// <summary>
		/// Gets the object of type T for the project.
		/// </summary>
		public static T Get<T>(ScrText scrText)
		{
			return (T)factories[typeof(T)](scrText);
		}
	}
}
