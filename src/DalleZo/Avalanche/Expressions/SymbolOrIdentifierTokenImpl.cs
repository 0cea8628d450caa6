namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// A word of the expression: a symbol name (quoted or not), a function or field name, or a
	/// keyword such as AND. Which it is depends on where the parser meets it, so one token serves
	/// as both.
	/// </summary>
	public class SymbolOrIdentifierTokenImpl : SymbolToken, IdentifierToken
	{
		private readonly string myValue;
		private readonly InputPosition myPosition;
		private readonly string myOriginalString;

		public SymbolOrIdentifierTokenImpl(string value, InputPosition position, string originalString)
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
