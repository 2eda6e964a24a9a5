using System.IO;

namespace Paratext.Data.DBLServices
{
	/// <summary>
	/// Gives a RELAX NG schema.
	/// </summary>
	public interface IRelaxNgSchemaProvider
	{
		/// <summary>
		/// A new stream of the schema's text, read from the start; the caller disposes it.
		/// </summary>
		Stream SchemaRng { get; }
	}
}
