using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// This class defines what we need to know about revisions for each kind of shared data.
	/// It allows duplication of the revision tree for a particular data type, so  we can
	/// add transient revisions to the tree to do change calculations.
	/// </summary>
	public class RevisionInfo
	{
		/// <summary>
		/// Forty zeros is the form a null parent id takes in this data; it is stored as null so it
		/// never counts as a missing parent.
		/// </summary>
		private static readonly Regex nullRevisionId = new Regex("^0{40}$", RegexOptions.Compiled);

		readonly int localRevNbr;
		readonly string revisionId;
		string parent1Id;
		RevisionInfo parent1;
		RevisionInfo parent2;
		readonly string parent2Id;
		readonly List<RevisionInfo> children = new List<RevisionInfo>();

		public RevisionInfo(int localRevNbr, string revisionId, string parent1Id, string parent2Id)
		{
			if (revisionId == null)
				throw new ArgumentNullException("revisionId");
			this.localRevNbr = localRevNbr;
			this.revisionId = revisionId;
			this.parent1Id = (parent1Id == null || nullRevisionId.IsMatch(parent1Id)) ? null : parent1Id;
			this.parent2Id = (parent2Id == null || nullRevisionId.IsMatch(parent2Id)) ? null : parent2Id;
		}

		/// <summary>
		/// Create one of these structures from a JSON revision.
		/// <pre>
		/// "{ 
		/// id: "3ce87160e6742e171ee599628459c17ec287383c",
		/// parents: ["16212f05b706f594dbec76fa6119402c35222e41","7ebbcd408c2911e2c864eca6e417c3dd236d8ab4"]
		/// }",
		/// </pre>
		/// </summary>
		public RevisionInfo(JToken revision)
		{
			// This constructor does not treat an all-zero parent id as null, unlike the other one,
			// and leaves localRevNbr at zero.
			revisionId = revision["id"].ToString();
			var parents = (JArray)revision["parents"];
			// A revision with no parents keeps both parent ids null and is a root once references
			// are set.
			if (parents.Count == 0)
				return;
			parent1Id = parents[0].ToString();
			if (parents.Count > 1)
				parent2Id = parents[1].ToString();
		}

		/// <summary>
		/// The local revision number of this revision. Generally local to a particular
		/// composite user and data type.
		/// </summary>
		public int LocalRevNbr
		{
			get { return localRevNbr; }
		}

		/// <summary>
		/// The hash identifier of this revision.
		/// </summary>
		public string RevisionId
		{
			get { return revisionId; }
		}

		/// <summary>
		/// Get the hash identifier of the first parent revision (may be null).
		/// </summary>
		public string Parent1Id
		{
			get { return parent1Id; }
		}

		/// <summary>
		/// Get the hash identifier of the second parent revision (may be null).
		/// </summary>
		public string Parent2Id
		{
			get { return parent2Id; }
		}

		/// <summary>
		/// Get or set the RevisionInfo pointed to by Parent1Id (may be null).
		/// </summary>
		public RevisionInfo Parent1
		{
			get { return parent1; }
			set { parent1 = value; }
		}

		/// <summary>
		/// Get or set the RevisionInfo pointed to by Parent2Id (may be null).
		/// </summary>
		public RevisionInfo Parent2
		{
			get { return parent2; }
			set { parent2 = value; }
		}

		/// <summary>
		/// Get the children of this node. These are the other nodes which are known
		/// to have this node as one of their parents.
		/// </summary>
		public IEnumerable<RevisionInfo> Children
		{
			get { return children; }
		}

		/// <summary>
		/// True if this is the root node of the tree containing it.
		/// </summary>
		public bool IsRoot
		{
			// Compares resolved references, not ids, so before SetReferences runs every revision
			// reports itself a root.
			get { return (Parent1 == null) && (Parent2 == null); }
		}

		/// <summary>
		/// True if one or more of the {Parent1Id, Parent2Id} identifiers
		/// refer to revisions that do not exist in the tree containing this node.
		/// </summary>
		public bool MissingParents
		{
			get { return (Parent1Id != null && Parent1 == null) || (Parent2Id != null && Parent2 == null); }
		}

		/// <summary>
		/// True if this node has no children (and so, is at the head of the revisions of this data).
		/// </summary>
		public bool IsHeadRev
		{
			// True until some child is linked, so before references are set every revision also
			// counts as a head.
			get { return children.Count == 0; }
		}

		/// <summary>
		/// Return a clone of this instance (for convenience in copying a whole
		/// RevisionInfo tree). Note that the cloned copy has no relation to the
		/// nodes in the original tree - i.e. parent1, parent2 and children are
		/// all null.
		/// </summary>
		/// <returns>a "cleaned" clone of this node</returns>
		public RevisionInfo Clone()
		{
			return new RevisionInfo(localRevNbr, revisionId, parent1Id, parent2Id);
		}

		/// <summary>
		/// Get a list of revision IDs from a list of revisions.
		/// </summary>
		public static string[] GetRevisionIds(List<RevisionInfo> revisions)
		{
			return revisions.Select(rev => rev.RevisionId).ToArray();
		}

		/// <summary>
		/// Clear out all the children (used when calculating a duplicate tree).
		/// </summary>
		internal void ClearChildren()
		{
			children.Clear();
		}

		/// <summary>
		/// Add the identified child.
		/// </summary>
		internal void AddChild(RevisionInfo childRev)
		{
			children.Add(childRev);
		}

		public override int GetHashCode()
		{
 			return revisionId.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var other = obj as RevisionInfo;
			// Equality and hashing use only the revision id, so a clone equals its original though
			// the two share no links.
			return other != null && other.revisionId == revisionId;
		}

		public override string ToString()
		{
			return String.Format("Revision {0} ({1}) - P1: {2}, P2: {3}", localRevNbr, revisionId, parent1Id, parent2Id);
		}
	}
}
