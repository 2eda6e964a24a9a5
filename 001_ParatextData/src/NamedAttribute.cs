/*
 * Holds an immutable attribute name, value and offset; the string constructor wraps the name in
 * Enum<AttributeName>, and ToString renders name="value".
 */
using PtxUtils;

namespace Paratext.Data
{
	public sealed class NamedAttribute
	{
		public NamedAttribute(Enum<AttributeName> name, string value, int offset = 0)
		{
			Name = name;
			Value = value;
			Offset = offset;
		}

		public NamedAttribute(string name, string value, int offset = 0) : this(new Enum<AttributeName>(name), value, offset)
		{
		}

		public Enum<AttributeName> Name { get; }
		public string Value { get; }
		public int Offset { get; }

		public override string ToString()
		{
			return Name.InternalValue + "=\"" + Value + "\"";
		}
	}
}
