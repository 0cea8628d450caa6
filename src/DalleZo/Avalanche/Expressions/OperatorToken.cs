/*
 * Immutable comparison-operator token. Value and the source text are stored separately, and
 * ToString returns the source text, so an operator prints as it appeared in the input.
 */
namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// A comparison operator: "=", "&lt;", "&gt;", "&lt;=" or "&gt;=".
	/// </summary>
	public class OperatorToken : LexerToken
	{
		private readonly string myValue;
		private readonly InputPosition myPosition;
		private readonly string myOriginalString;

		public OperatorToken(string value, InputPosition position, string originalString)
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
