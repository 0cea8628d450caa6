namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// The end of the input; the lexer keeps returning it once reached.
	/// </summary>
	public class EofToken : LexerToken
	{
		private readonly InputPosition myPosition;

		public EofToken(InputPosition position)
		{
			myPosition = position;
		}

		public InputPosition Position
		{get{return myPosition;}}

		public string OriginalString
		{get{return "";}}
	}
}
