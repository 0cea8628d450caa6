namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// One character read from an InputSource, or the end of the input.
	/// </summary>
	public struct ReadResult
	{
		public readonly char Char;
		public readonly bool IsEof;

		public ReadResult(char c, bool isEof)
		{
			Char = c;
			IsEof = isEof;
		}
	}
}
