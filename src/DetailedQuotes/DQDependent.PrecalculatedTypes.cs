namespace DetailedQuotes
{
	#region Enums
	/// <summary>
	/// Numeric values are ordered Down &lt; Zero &lt; Up, so any code comparing or indexing by
	/// these values depends on keeping that order.
	/// </summary>
	public enum PriceDirection
	{
		///<summary>
		/// Low
		///</summary>
		Down			= 0,
		///<summary>
		/// Neutral. No deliberate usage.
		///</summary>
		Zero			= 1,
		///<summary>
		/// High
		///</summary>
		Up				= 2
	}

	/// <summary>
	/// Passed with SuggestedSizeChangedDelegate to say why a cell's preferred size changed.
	/// </summary>
	public enum SizeChangeReason
	{
		SymbolChanged,
		FontChanged,
		TextSizeChanged
	}

	/// <summary>
	/// Values are explicit, so renumbering changes any stored or compared values.
	/// </summary>
	public enum EColorChange
	{
		/// <summary>
		/// no color changed
		/// </summary>
		None = 0,
		/// <summary>
		/// whole cell color changing
		/// </summary>
		WholeCell = 1,
		/// <summary>
		/// symbol color changing
		/// </summary>
		Symbol = 2,
		/// <summary>
		/// last color changing
		/// </summary>
		Last = 3,
	}

	/// <summary>
	/// None is zero, so a default-initialized field means no highlight change.
	/// </summary>
	public enum EHighLowChange
	{
		/// <summary>
		/// no highligh changes
		/// </summary>
		None = 0,
		/// <summary>
		/// whole cell highlibht changing
		/// </summary>
		WholeCell = 1,
		/// <summary>
		/// Low/High highlight changing
		/// </summary>
		HighLow = 2,
	}

	public enum EChangeType
	{
		StatusChanged = 0,
		NameChanged = 1,
		FormatChanged = 2,
		FlashingChanged = 3,
		NewHLChanged = 4,
		ValuesChanged = 5,
		Invalidate = 6,
		InvalidateAll = 7,
	}
	#endregion Enums

	#region Delegates
	/// <summary>
	/// The size is only a suggestion; the receiver decides whether to apply it.
	/// </summary>
	public delegate void SuggestedSizeChangedDelegate(object sender, System.Drawing.Size suggestedSize, SizeChangeReason reason);
	public delegate void DataChanged(int index, EChangeType changeType);
	#endregion Delegates

}
