/*
 * Shared delegate signatures and enums for the market depth views: callbacks for key presses,
 * quote and symbol data-source changes and row updates, plus selectors for fields and colour and
 * high/low changes.
 */
using System.Windows.Forms;

namespace DalleZo.Avalanche.MarketDepth
{
	public delegate void AlNumPressed(char key);

	public delegate void CtrlPagePressed(bool PageUp);

	public enum EColorChange
	{
		None,
		WholeRow,
		Symbol,
		Last
	}

	public enum EHighLowChange
	{
		None,
		WholeRow,
		HighLow
	}

	public delegate void Level1QuoteFieldsChangedType(MDLevel1QuoteDataSource dataSource);

	public delegate void Level1QuoteNameChangedType(MDLevel1QuoteDataSource dataSource);

	public delegate void MDRowsUpdatedType(MDRow[] bids, MDRow[] asks, long maxSize);

	public enum MDTFields
	{
		EMDFNone,
		EMDFMM,
		EMDFPrice,
		EMDFSize,
		EMDFTime
	}

	public delegate MenuItem[] PopupMenuItemsDelegateType();

	/// <summary>
	/// The declared order gives Down 0, Zero 1 and Up 2, which is not the same order as
	/// EPrintColor.
	/// </summary>
	public enum PriceDirection
	{
		Down,
		Zero,
		Up
	}

	public delegate void SymbolFieldsChangedType(SymbolDataSource dataSource);

	public delegate void SymbolNameChangedType(SymbolDataSource dataSource);
}
