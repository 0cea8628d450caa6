namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// A text literal in double quotes; Value holds the text without the quotes.
	/// </summary>
	public class StringValueToken : LexerToken
	{
		private readonly string myValue;
		private readonly InputPosition myPosition;
		private readonly string myOriginalString;

		public StringValueToken(string value, InputPosition position, string originalString)
		{
			myValue = value;
			myPosition = position;
			myOriginalString = originalString;
		}

		public string Value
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
