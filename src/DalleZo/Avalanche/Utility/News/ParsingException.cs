using System;

namespace DalleZo.Avalanche.Utility.News
{
	/// <summary>
	/// Thrown when a news search string, filter or story text has the wrong syntax.
	/// </summary>
	[Serializable]
	public class ParsingException : ApplicationException
	{
		public ParsingException(string message) : base(message)
		{
		}

		public ParsingException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
