namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// A single character the lexer has no other token for, such as '(' or '+'.
	/// </summary>
	public class CharToken : LexerToken
	{
		private readonly char myValue;
		private readonly InputPosition myPosition;
		private readonly string myOriginalString;

		public CharToken(char value, InputPosition position, string originalString)
		{
			myValue = value;
			myPosition = position;
			myOriginalString = originalString;
		}

		public char Value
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
