using System;
using PtxUtils;
using System.Xml.Serialization;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// Specifies what sort of editing (typically) is required when a user does a task.
	/// </summary>
	public sealed class EditingRequiredItem
	{
		/// <summary>Gets or sets project name (if any)</summary>
		[XmlAttribute("proj")]
		public string Project;

		/// <summary>Gets or sets the type</summary>
		[XmlAttribute("type")]
		public string InternalType
		{
			// The attribute form is the type's string, and setting it rebuilds the typed value, so
			// the XML holds a readable name.
			get { return Type.ToString(); }
			set { Type = new Enum<EditingRequiredType>(value); }
		}

		/// <summary>Gets or sets the type</summary>
		[XmlIgnore]
		public Enum<EditingRequiredType> Type;

		// Parameterless constructor for XML serialization.
		private EditingRequiredItem()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EditingRequiredItem"/> class.
		/// </summary>
		/// <param name="type">Type.</param>
		/// <param name="project">Project.</param>
		public EditingRequiredItem(Enum<EditingRequiredType> type, string project = null)
		{
			Type = type;
			Project = project;
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <returns><c>true</c> if the specified <see cref="object"/> is equal to the current
		/// <see cref="object"/>; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			// Equality uses project and type only; GetHashCode below is built from the same two
			// values, which keeps them consistent.
			var rhs = obj as EditingRequiredItem;
			return rhs != null && rhs.Project == Project && rhs.Type == Type;
		}

		/// <summary>
		/// Serves as a hash function for a <see cref="T:System.Object"/> object.
		/// </summary>
		public override int GetHashCode()
		{
			// A null project adds nothing to the hash, matching equality, where two null projects
			// are equal.
			return Type.GetHashCode() ^ (Project == null ? 0 : Project.GetHashCode());
		}
	}
}
