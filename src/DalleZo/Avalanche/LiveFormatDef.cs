using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// The price format of a symbol, which may arrive later from the data feed or change while
	/// the symbol is shown.
	/// </summary>
	public interface LiveFormatDef : StatusSource, RefCounted
	{
		FormatDefinition FormatDef { get; }

		/// <summary>
		/// True when the format is a single capture and not kept up to date.
		/// </summary>
		bool IsSnapshot { get; set; }

		/// <summary>
		/// Asks a live source to fetch its format again.
		/// </summary>
		void Refresh();

		event FormatDefChanged FormatDefChanged;
	}
}
