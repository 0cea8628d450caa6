/*
 * Immutable token that keeps the parsed double next to its input position and source text.
 * ToString returns the source text, so "1.50" prints as written rather than as 1.5.
 */
namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// A number literal with a decimal point or an exponent.
	/// </summary>
	public class DoubleToken : LexerToken
	{
		private readonly double myValue;
		private readonly InputPosition myPosition;
		private readonly string myOriginalString;

		public DoubleToken(double value, InputPosition position, string originalString)
		{
			myValue = value;
			myPosition = position;
			myOriginalString = originalString;
		}

		public double Value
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
