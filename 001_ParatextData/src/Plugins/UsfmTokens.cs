using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Paratext.PluginInterfaces;

namespace Paratext.Data.Plugins
{
	/// <summary>An abstract base class for USFM tokens (see <see cref="IUSFMToken"/>.</summary>
	internal abstract class UsfmTokenBase : IUSFMToken
	{
		[SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "StateFlags still under development.")]
		[SuppressMessage("ReSharper", "IdentifierTypo", Justification = "Preexisting names within already deployed code.")]
		[System.Flags]
		private enum StateFlags
		{
			// ReSharper disable InconsistentNaming
			Special                = 1,
			/// <summary>
			/// Each state is one distinct bit, so any combination of them fits in one StateFlags
			/// value.
			/// </summary>
			Figure                 = 2,
			FootnoteOrCrossReference = 4,
			Scripture              = 8,
			Metadata               = 16,
			PublishableVernacular  = 32
			// ReSharper restore InconsistentNaming
		}

		/// <summary>
		/// State is copied into flags at construction, so the token keeps the parser state as it
		/// was when the token was read, even after the parser moves on.
		/// </summary>
		private readonly StateFlags flags;
		/// <summary>The underlying Paratext UsfmToken.</summary>
		protected readonly UsfmToken token;

		/// <summary>Initializes a new instance of the <see cref="UsfmTokenBase" /> class.</summary>
		[SuppressMessage("ReSharper", "FlagArgument", Justification = "The value is not archived.")]
		protected UsfmTokenBase(UsfmToken token, UsfmParserState state)
		{
			this.token = token;
			VerseRef = PluginUtils.Convert(state.VerseRef);
			VerseOffset = state.VerseOffset;
			flags = 0;
			// A flag that does not apply ORs in zero, leaving flags unchanged.
			flags |= state.IsSpecialText ? StateFlags.Special : 0;
			flags |= state.IsFigure ? StateFlags.Figure : 0;
			flags |= state.NoteTag != null ? StateFlags.FootnoteOrCrossReference : 0;
			// Metadata and PublishableVernacular are exclusive here: a token that is not
			// publishable never gets the vernacular flag, whatever IsPublishableVernacular says.
			if (!state.IsPublishable)
				flags |= StateFlags.Metadata;
			else
				flags |= state.IsPublishableVernacular ? StateFlags.PublishableVernacular : 0;
			// Scripture is set independently of the publishable branch, so it can be combined with
			// Metadata.
			flags |= state.IsVerseText ? StateFlags.Scripture : 0;
		}

		/// <summary>The underlying Paratext UsfmToken.</summary>
		public UsfmToken Token => token;

		/// <summary>Gets the verse reference for the start of the token.</summary>
		public IVerseRef VerseRef { get; }

		/// <summary>Gets the offset into the verse text to the token.</summary>
		public int VerseOffset { get; }

		/// <summary>Gets a value indicating whether this token is special.</summary>
		public bool IsSpecial => flags.HasFlag(StateFlags.Special);

		/// <summary>Gets a value indicating whether this token is a figure.</summary>
		public bool IsFigure => flags.HasFlag(StateFlags.Figure);

		/// <summary>Gets a value indicating whether this token is within a footnote or a cross reference.</summary>
		public bool IsFootnoteOrCrossReference => flags.HasFlag(StateFlags.FootnoteOrCrossReference);

		/// <summary>Gets a value indicating whether this token is scripture.</summary>
		public bool IsScripture => flags.HasFlag(StateFlags.Scripture);

		/// <summary>Gets a value indicating whether this token is metadata.</summary>
		public bool IsMetadata => flags.HasFlag(StateFlags.Metadata);

		/// <summary>Gets a value indicating whether this token is publishable vernacular.</summary>
		public bool IsPublishableVernacular => flags.HasFlag(StateFlags.PublishableVernacular);

		/// <summary>Returns a <see cref="string" /> that represents this instance.</summary>
		public override string ToString() => token.ToUsfm(true, true);
	}

	/// <summary>Represents a USFM marker.</summary>
	internal sealed class UsfmMarkerToken : UsfmTokenBase, IUSFMMarkerToken
	{
		/// <summary>Initializes a new instance of the <see cref="UsfmMarkerToken" /> class.</summary>
		public UsfmMarkerToken(UsfmToken token, UsfmParserState state) : base(token, state)
		{
		}

		/// <summary>Gets the type of marker.</summary>
		public MarkerType Type => token.Type.Convert();

		/// <summary>Gets the marker for this token (null if a text token).</summary>
		public string Marker => token.Marker;

		/// <summary>Gets a value indicating whether this marker has attributes.</summary>
		public IEnumerable<IUSFMAttribute> Attributes =>
			token.Attributes?.Select(a => new USFMAttribute(a)) ?? Enumerable.Empty<IUSFMAttribute>();

		/// <summary>
		/// Gets the data attached to a character style like a footnote or a translator's note.
		/// </summary>
		public string Data => token.HasData ? token.Data : null;

		/// <summary>
		/// Gets the string in the text corresponding to the paragraph or character style end
		/// tag, or the word "Milestone" if this is a milestone token. Returns empty string if the
		/// token is a paragraph style (has no end marker) or if the token is a tag that can
		/// optionally have an end marker but does not in this case.
		/// </summary>
		public string EndMarker => token.Type != UsfmTokenType.Paragraph ? token.EndMarker : null;
	}

	/// <summary>Represents a text token.</summary>
	internal sealed class UsfmTextToken : UsfmTokenBase, IUSFMTextToken
	{
		/// <summary>Initializes a new instance of the <see cref="UsfmTextToken" /> class.</summary>
		public UsfmTextToken(UsfmToken token, UsfmParserState state) : base(token, state)
		{
		}

		/// <summary>Gets the text string (null if a marker token).</summary>
		public string Text => token.Text;
	}

	/// <summary>Represents an attribute token (an opening marker that has attributes).</summary>
	internal sealed class UsfmAttributeToken : UsfmTokenBase, IUSFMAttributeToken
	{
		/// <summary>Initializes a new instance of the <see cref="UsfmAttributeToken" /> class.</summary>
		public UsfmAttributeToken(UsfmToken token, UsfmParserState state) : base(token, state)
		{
		}

		/// <summary>Gets a value indicating whether this marker has attributes.</summary>
		public IEnumerable<IUSFMAttribute> Attributes =>
			token.Attributes.Select(a => new USFMAttribute(a));
	}

	/// <summary>An attribute on an opening marker.</summary>
	internal sealed class USFMAttribute : IUSFMAttribute
	{
		/// <summary>
		/// Each USFMAttribute wraps one NamedAttribute; the marker and attribute token classes
		/// create a new one on every enumeration of Attributes.
		/// </summary>
		private readonly NamedAttribute attribute;

		/// <summary>Initializes a new instance of the <see cref="USFMAttribute" /> class.</summary>
		public USFMAttribute(NamedAttribute attribute)
		{
			this.attribute = attribute;
		}

		/// <summary>Gets the name of the attribute.</summary>
		public string Name => attribute.Name.InternalValue;

		/// <summary>Gets the value of the attribute.</summary>
		public string Value => attribute.Value;

		/// <summary>Gets the offset into the marker string to the attribute.</summary>
		public int Offset => attribute.Offset;
	}
}
