/*
 * Immutable integer literal token that keeps its parsed value, input position and source text.
 * ToString gives back the literal exactly as it appeared in the input.
 */
namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// An integer literal.
	/// </summary>
	public class IntToken : LexerToken
	{
		private readonly int myValue;
		private readonly InputPosition myPosition;
		private readonly string myOriginalString;

		public IntToken(int value, InputPosition position, string originalString)
		{
			myValue = value;
			myPosition = position;
			myOriginalString = originalString;
		}

		public int Value
		{get{return myValue;}}

		public InputPosition Position
		{get{return myPosition;}}

		public string OriginalString
		{get{return myOriginalString;}}

		public override string ToString()
		{
			return myOriginalString;
		}
	}
}
