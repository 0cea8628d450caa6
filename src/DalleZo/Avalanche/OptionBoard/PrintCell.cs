/*
 * Value type bundling a printed cell's text, its matching-row flag and its print colour.
 */
namespace DalleZo.Avalanche.OptionBoard
{
	/// <summary>
	/// Defines print column data.
	/// </summary>
	public struct PrintCell
	{
		public string Text;
		public bool IsMatching;
		public EPrintColor Color;

		public PrintCell(string text, bool isMatching, EPrintColor color)
		{
			Text = text;
			IsMatching = isMatching;
			Color = color;
		}
	}
}
