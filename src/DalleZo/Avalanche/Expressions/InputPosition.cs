namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// Where a token starts in the expression text: the line and the column (the index of its
	/// first character, the leading '=' included).
	/// </summary>
	public class InputPosition
	{
		private readonly int myLine;
		private readonly int myColumn;

		public InputPosition(int line, int column)
		{
			myLine = line;
			myColumn = column;
		}

		public int Line
		{get{return myLine;}}

		public int Column
		{get{return myColumn;}}

		public override string ToString()
		{
			return myLine + ":" + myColumn;
		}
	}
}
