namespace org.relaxng.datatype
{
	/// <summary>
	/// A datatype of a RELAX NG grammar: tells whether a literal is a valid value of it.
	/// </summary>
	public interface Datatype
	{
		bool IsValid(string literal, ValidationContext context);
	}
}
