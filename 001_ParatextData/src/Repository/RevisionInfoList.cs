using System;
using System.Collections.Generic;
using System.Linq;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// This class allows us to cheaply duplicate the revisionInfo hierarchy for
	/// various other data types.
	/// </summary>
	public class RevisionInfoList
	{
		readonly List<RevisionInfo> revisions = new List<RevisionInfo>();
		readonly Dictionary<string, RevisionInfo> mapById = new Dictionary<string, RevisionInfo>();

		/// <summary>
		/// Private so lists are only built through CreateList, which always links parents and
		/// children after adding.
		/// </summary>
		private RevisionInfoList()
		{
			// Hidden
		}
		/// <summary>
		/// Create a list of revision info, usually to represent a duplicate of the
		/// Notes Revision tree.
		/// </summary>
		public static RevisionInfoList CreateList(IEnumerable<RevisionInfo> revisions,
			ISet<string> excludedRevisionIds = null)
		{
			RevisionInfoList revList = new RevisionInfoList();
			// Excluded revisions are never added, so children pointing to them end up with
			// MissingParents true.
			foreach (RevisionInfo rev in revisions.Where(r => excludedRevisionIds == null || !excludedRevisionIds.Contains(r.RevisionId)))
			{
				revList.AddRevision(rev);
			}
			// Linking runs after all revisions are added, so a parent listed after its child is
			// still found.
			revList.SetReferences();
			return revList;
		}

		/// <summary>
		/// The list of all head revisions in this projects
		/// </summary>
		public IEnumerable<RevisionInfo> Heads
		{
			get { return revisions.Where(r => r.IsHeadRev); }
		}
		/// <summary>
		/// All the revisions that have exactly no parents (i.e. initial)
		/// </summary>
		public IEnumerable<RevisionInfo> Roots
		{
			get { return revisions.Where(r => r.IsRoot); }
		}
		/// <summary>
		/// All the revisions that are listed as Roots or whose parents are not
		/// in the list - these are all the seeds of our local graph.
		/// </summary>
		public IEnumerable<RevisionInfo> RootsOrMissingParents
		{
			get { return revisions.Where(r => r.IsRoot || r.MissingParents); }
		}
		/// <summary>
		/// All the revisions, no particular order.
		/// </summary>
		public IEnumerable<RevisionInfo> AllRevisions
		{
			get { return revisions; }
		}
		/// <summary>
		/// The number of revisions in the tree.
		/// </summary>
		public int RevisionCount
		{
			get { return revisions.Count; }
		}

		/// <summary>
		/// Get the RevisionInfo for a revision Id or null if no revision
		/// with that revision id exists.
		/// </summary>
		/// <param name="revisionId"></param>
		/// <returns>the identified revision or null</returns>
		public RevisionInfo FindById(string revisionId)
		{
			RevisionInfo rev;
			return (revisionId != null && mapById.TryGetValue(revisionId, out rev) ? rev : null);
		}

		internal void AddRevision(RevisionInfo revision)
		{
			revisions.Add(revision);
			// Add throws on a duplicate revision id, and the revision is then already in the list
			// but not in the map.
			mapById.Add(revision.RevisionId, revision);
		}

		internal void ResetReferences()
		{
			foreach (RevisionInfo rev in revisions)
			{
				// Clear out the list of children; we are about to set it up from scratch.
				rev.ClearChildren();
			}
			// Children must be cleared first, since SetReferences appends and would otherwise add
			// every child twice.
			SetReferences();
		}

		/// <summary>
		/// Set the references to parents and children of revisions.
		/// </summary>
		private void SetReferences()
		{
			foreach (RevisionInfo rev in revisions)
			{
				rev.Parent1 = FindById(rev.Parent1Id);
				rev.Parent2 = FindById(rev.Parent2Id);
				// A revision whose two parent ids are the same is added twice to that parent's
				// children.
				AddChildToParent(rev, rev.Parent1);
				AddChildToParent(rev, rev.Parent2);
			}
		}

		private void AddChildToParent(RevisionInfo revision, RevisionInfo parent)
		{
			if (parent != null)
				parent.AddChild(revision);
		}
	}
}
