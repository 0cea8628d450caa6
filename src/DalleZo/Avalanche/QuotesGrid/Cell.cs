/*
 * Declares the quotes grid's enumerations; EChangeType supplies the change kinds that the
 * DataChanged callback reports for a cell.
 */
using DalleZo.Avalanche.Expressions;
using Utility=DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.QuotesGrid{
	public enum PriceDirection {Down, Zero, Up};
	public enum EColorChange {None, WholeCell, Symbol, Last};
	public enum EHighLowChange { None, WholeCell, HighLow }
	public enum EChangeType { StatusChanged, NameChanged, FormatChanged, FlashingChanged, NewHLChanged, ValuesChanged, Invalidate, InvalidateAll };
}
