using System;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.StripCalculator
{
/// <summary>
/// Grid Matrix provider for StripCalculator Docker
/// Access data held in FuturesDownloader
/// </summary>
internal class StripCalculator : IDisposable
{
	#region Variables
	private StructureChangedDelegate			myStructureChangedEvent			= null;
	private CellChangedDelegate					myCellChangedEvent				= null;
	private StripCalculatorDelegate				myStatusChangedEvent			= null;
	//
	private FuturesDownloader					myDownloader					= null;
	private FuturesHolder[]						myData							= null;
	//
	private int									myStripCount					= 1;
	#endregion

	#region Construction/destruction
	/// <summary>
	/// Constructor by root name and strip count
	/// </summary>
	/// <param name="root">Name of root symbol</param>
	/// <param name="stripCount">Initial count of strip columns</param>
	public StripCalculator(Kit kit, string root, int stripCount)
	{
		myData = null;
		myStripCount = stripCount;

		initDownloader(kit, root);
	}
	/// <summary>
	/// Destructor
	/// </summary>
	public void Dispose()
	{
		Deinit();
	}

	/// <summary>
	/// Re-initialization by root name and strip count
	/// </summary>
	/// <param name="root">Name of root symbol</param>
	/// <param name="stripCount">Count of strip colums</param>
	public void Init(Kit kit, string root, int stripCount)
	{
		//
		// Root changed, reinit FuturesData
		//
		if (root != Root)
		{
			// The old holders must be unsubscribed before the downloader is replaced. Otherwise
			// their events would keep firing into this grid with stale indices.
			deinitData();
			myStripCount = stripCount;

			initDownloader(kit, root);

			FireStructureChanged();
		}
		//
		//  Strip count changed
		//
		else if (stripCount != StripCount)
		{
			// Same root, so the existing data is kept and only the column layout changes.
			myStripCount = stripCount;
			FireStructureChanged();
		}
	}
	/// <summary>
	/// Common finalization
	/// </summary>
	private void Deinit()
	{
		// Data goes first so that the holder events are detached before the downloader that owns
		// them is disposed.
		deinitData();
		deinitDownloader();
	}
	#endregion

	#region Information methods
	/// <summary>
	/// Is data received already?
	/// </summary>
	public bool IsDataReady				{ get { return myData != null; } }

	/// <summary>
	/// Count of rows in grid. 0 if data is not ready
	/// </summary>
	public int RowCount
	{
		get
		{
			if (!IsDataReady)
				return 0;

			return myData.Length;
		}
	}

	/// <summary>
	/// Count of columns in grid
	/// </summary>
	public int ColumnCount				{ get { return 4 + myStripCount; } }

	/// <summary>
	/// Count of strip columns
	/// </summary>
	public int StripCount
	{
		get	{ return myStripCount; }
		set
		{
			if (myStripCount == value)
				return;

			myStripCount = value;
			FireStructureChanged();
		}
	}

	/// <summary>
	/// Root symbol
	/// </summary>
    public string Root { get { return myDownloader == null ? "" : myDownloader.Root; } set { Init(myDownloader.Kit, value, myStripCount); } }

	/// <summary>
	/// Header text of specified column
	/// </summary>
	/// <param name="colIndex">Column index</param>
	public string GetColumnHeaderText(int colIndex)
	{
		int stripColIndex;

		switch (colIndex)
		{
			case 0:
				{
					return Root;
				}
			case 1:
				{
					return "Last";
				}
			case 2:
				{
					return "Change";
				}
			case 3:
				{
					return "Strip";
				}
			default:
				{
					// While data exists, a strip column is titled after the month it starts on.
					// Past the last month, or before data arrives, it falls back to "Strip n",
					// counting from 1.
					stripColIndex = colIndex - 4;
					if (IsDataReady && (stripColIndex < myData.Length))
						return myData[stripColIndex].FormattedMY;

					return "Strip " + (stripColIndex + 1).ToString();
				}
		}
	}
	/// <summary>
	/// Horizontal alignment of specified column
	/// </summary>
	/// <param name="colIndex">Column index</param>
	public EHorAlign GetColumnAlignment(int colIndex)
	{
		if (colIndex == 0)
			return EHorAlign.Left;

		return EHorAlign.Right;
	}
	/// <summary>
	/// Does specified column have status hint?
	/// </summary>
	/// <param name="colIndex">Column index</param>
	public bool GetColumnHasStatusHint(int colIndex)
	{
		switch (colIndex)
		{
			case 0:
				{
					return false;
				}
			case 1:
				{
					return true;
				}
			case 2:
				{
					return false;
				}
			case 3:
				{
					return false;
				}
			default:
				{
					return true;
				}
		}
	}
	/// <summary>
	/// Value of specified cell
	/// </summary>
	/// <param name="rowIndex">Row index</param>
	/// <param name="colIndex">Column index</param>
	public StripCellValue GetCellValue(int rowIndex, int colIndex)
	{
		// Если данных еще нет.
		if (!IsDataReady)
			return StripCellValue.Empty;

		// Если запрашиваемая строка за пределами диапазона
		if (rowIndex >= RowCount)
			return StripCellValue.Empty;

		FuturesHolder holder = myData[rowIndex];
		EStripCalcStatus status;

		// The checks run in order, so a ready holder reports Ok even if it also shows downloading
		// or error, and a holder in no known state becomes Warning.
		if (holder.IsReady)
			status = EStripCalcStatus.Ok;
		else if (holder.IsDownloading)
			status = EStripCalcStatus.Downloading;
		else if (holder.IsError)
			status = EStripCalcStatus.Error;
		else
			status = EStripCalcStatus.Warning;

		string statusText = holder.StatusText;
		bool isFlashing = holder.IsFlashing;
		int flashingDir = holder.FlashingDirection;
		EHorAlign horAlign = GetColumnAlignment(colIndex);
		bool hasStatusHint = GetColumnHasStatusHint(colIndex);
		double changeValue = holder.ChangeAsDouble;

		switch (colIndex)
		{
			case 0:
				return new StripCellValue(holder.FormattedMY, status, statusText, isFlashing, flashingDir, horAlign, hasStatusHint, changeValue);
			case 1:
				return new StripCellValue(holder.FormattedLast, status, statusText, isFlashing, flashingDir, horAlign, hasStatusHint, changeValue);
			case 2:
				return new StripCellValue(holder.FormattedChange, status, statusText, isFlashing, flashingDir, horAlign, hasStatusHint, changeValue);
			case 3:
				return new StripCellValue(holder.FormattedStrip, status, statusText, isFlashing, flashingDir, horAlign, hasStatusHint, changeValue);
			default:
				return calcStrip(rowIndex, colIndex - 4, isFlashing, flashingDir, horAlign, hasStatusHint, changeValue);
		}
	}
	/// <summary>
	/// DDE link formula of specified cell
	/// </summary>
	/// <param name="rowIndex">Row index</param>
	/// <param name="colIndex">Column index</param>
	public string GetCellDDELink(int rowIndex, int colIndex)
	{
		// Unlike GetCellFormula, there is no range check here, so rowIndex must be a valid row and
		// the data must already be loaded.
		FuturesHolder holder = myData[rowIndex];

		switch (colIndex)
		{
			case 0:
				return ValueLinkSource.GetConstantValueLinkString(holder.FormattedMY);
			case 1:
				return ValueLinkSource.GetRecordFieldLinkString(holder.Symbol, RecordSuite.StandardRecordFields.LAST.Name, null, null);
			case 2:
				return ValueLinkSource.GetRecordFieldLinkString(holder.Symbol, RecordSuite.StandardRecordFields.NET_CHANGE.Name, null, null);
			case 3:
				return ValueLinkSource.GetConstantValueLinkString(holder.FormattedStrip);
		}

		// Strip columns pass stripFormula's result through, which can be null when the strip runs
		// past the last month.
		return ValueLinkSource.GetRecordExpressionValueLinkString(stripFormula(rowIndex, colIndex - 4));
	}
	/// <summary>
	/// Formula of specified cell
	/// </summary>
	/// <param name="rowIndex">Row index</param>
	/// <param name="colIndex">Column index</param>
	public string GetCellFormula(int rowIndex, int colIndex)
	{
		if (rowIndex < 0 || rowIndex >= myData.Length)
			return null;

		FuturesHolder holder = myData[rowIndex];

		switch (colIndex)
		{
			case 0:
				return holder.Symbol;
			case 1:
				return holder.Symbol;
			case 2:
				// The Change column gets an explicit field formula, while the month and Last
				// columns return just the bare symbol.
				return "=" + holder.Symbol + "." + RecordSuite.StandardRecordFields.NET_CHANGE.Name;
			case 3:
				return "";
		}

		return stripFormula(rowIndex, colIndex - 4);
	}

	#endregion

	#region Events

	public event StructureChangedDelegate StructureChanged			{ add { myStructureChangedEvent += value; }				remove { myStructureChangedEvent -= value; } }
	public event CellChangedDelegate      CellChanged				{ add { myCellChangedEvent      += value; }				remove { myCellChangedEvent      -= value; } }
	public event StripCalculatorDelegate  StatusChanged				{ add { myStatusChangedEvent    += value; }				remove { myStatusChangedEvent    -= value; } }
	#endregion Events

	#region Downloader-related methods
	/// <summary>
	/// Is ready to be inited by dialog? Accoring to GMP ver 7.0.0, after docker has inited itself, user should check if it's OK to init docker by condition IsReady
	/// </summary>
	public bool IsReady								{ get { return myDownloader.IsReady; } }
	/// <summary>
	/// Does error occured?
	/// </summary>
	public bool IsError								{ get { return myDownloader.IsError; } }
	/// <summary>
	/// Downloader error text (string.Empty if downloading successful)
	/// </summary>
	public string ErrorText							{ get { return myDownloader.ErrorText; } }
	#endregion

	#region Calculation methods
	/// <summary>
	/// Calculate average price for strip
	/// </summary>
	private StripCellValue calcStrip(int stripRowIndex, int stripColIndex, bool isFlashing, int flashingDirection, EHorAlign horAlign, bool hasStatusHint, double netChange)
	{
		// Row index r is the strip width minus one and column index c is the first month, so a
		// cell averages months c through c+r. For example, row 2 in strip column 1 averages months
		// 1, 2 and 3.
		int stripWidth = stripRowIndex + 1;
		int startingIndex = stripColIndex;
		int availableFuturesCount = 0;

		double priceSum = 0.0d;
		// Прорезаемся через значения
		for (int curIndex = Math.Min(startingIndex + stripWidth, myData.Length), i = startingIndex; i < curIndex; i++)
		{
			FuturesHolder holder = myData[i];
			// Для каждого пришло значение Last, то его добавляем к сумме цен
			if (holder.IsLastDefined)
			{
				availableFuturesCount++;
				priceSum += holder.LastAsDouble;
			}
		}

		// Ни одного контракта не пришло.
		if (availableFuturesCount == 0)
			return new StripCellValue("-", EStripCalcStatus.Warning, "No Data", isFlashing, flashingDirection, horAlign, hasStatusHint, netChange);

		// Подсчитываем и форматируем среднюю цену
		string priceText = myData[0].FormatDoubleAsPrice(priceSum / availableFuturesCount);

		// Для этого значения все прошло успешно
		if (availableFuturesCount == stripWidth)
			return new StripCellValue(priceText, EStripCalcStatus.Ok, "Ok", isFlashing, flashingDirection, horAlign, hasStatusHint, netChange);

		// Мы получили не все значения. Ошибок вроде нет, но ячейка выделяется предупреждением.

		EStripCalcStatus status = EStripCalcStatus.Warning;
		// For example, 2 of 3 months with a Last price gives "Approximated with 2 (instead of 3)
		// values".
		string statusText = "Approximated with " + availableFuturesCount.ToString() + 
							" (instead of " + stripWidth.ToString() + ") value" + (availableFuturesCount > 1 ? "s" : "");

		return new StripCellValue(priceText, status, statusText, isFlashing, flashingDirection, horAlign, hasStatusHint, 
					netChange);
	}
	/// <summary>
	/// Check if given strip value depends on certain data index
	/// </summary>
	/// <param name="stripRowIndex">Strip cell's row index</param>
	/// <param name="stripColIndex">Strip cell's column index</param>
	/// <param name="dataIndex">Data index to check dependancy</param>
	private bool stripDependsOn(int stripRowIndex, int stripColIndex, int dataIndex)
	{
		// This uses the same range as calcStrip, months stripColIndex through stripColIndex +
		// stripRowIndex. If one changes, the other must change with it or cells will go stale.
		return stripColIndex <= dataIndex && dataIndex <= stripRowIndex + stripColIndex;
	}
	/// <summary>
	/// Calculate formula to stript average price
	/// </summary>
	/// <param name="stripRowIndex">Strip cell's row index</param>
	/// <param name="stripColIndex">Strip cell's column index</param>
	/// <returns>Formula string or null if unable to get formula</returns>
	private string stripFormula(int stripRowIndex, int stripColIndex)
	{
		int stripWidth = stripRowIndex + 1;
		int startingIndex = stripColIndex;
		// curIndex is one past the last month of the strip. This returns null rather than
		// clamping, so a formula never averages fewer symbols than its divisor says.
		int curIndex = startingIndex + stripWidth;
		// формулу можно вычислить только если все элементы строки загружены
		if (myData.Length < curIndex)
			return null;

		System.Text.StringBuilder sb = new System.Text.StringBuilder();

		sb.Append("=(");

		for (int i = startingIndex; i < curIndex; i++)
		{
			FuturesHolder holder = myData[i];
			if (i > startingIndex)
				sb.Append("+");
			sb.Append(holder.Symbol);
		}

		// The divisor is the full strip width, which is valid only because the length check above
		// guarantees every month exists.
		sb.Append(")/" + stripWidth.ToString());

		return sb.ToString();
	}
	#endregion

	#region Event firing
	private void FireStructureChanged()
	{
		if (myStructureChangedEvent != null)
			myStructureChangedEvent();
	}
	private void FireCellChanged(int rowIndex, int colIndex)
	{
		if (myCellChangedEvent != null)
			myCellChangedEvent(rowIndex, colIndex);
	}
	private void FireStatusChanged()
	{
		if (myStatusChangedEvent != null)
			myStatusChangedEvent();
	}
	#endregion Event firing

	#region Helper methods
	/// <summary>
	/// Common initialization
	/// </summary>
	/// <param name="root">Root symbol name</param>
	private void initDownloader(Kit kit, string root)
	{
		deinitDownloader();

		myDownloader = new FuturesDownloader(kit, root);
		myDownloader.StatusChanged += new FuturesDownloaderDelegate(myDownloader_StatusChanged);

		// This is called once by hand because the downloader may already be ready when it is
		// built, and then no StatusChanged event would arrive to load the data.
		myDownloader_StatusChanged(myDownloader);
	}

	/// <summary>
	/// Common deinit
	/// </summary>
	private void deinitDownloader()
	{
		if (myDownloader != null)
		{
			myDownloader.Dispose();
			myDownloader = null;
		}
	}
	/// <summary>
	/// Called when data is received. Subscribes to all data holders, fires structure changed event
	/// </summary>
	private void initData()
	{
		// The myData == null guard makes repeated status events subscribe the holders only once.
		// Without it, every later status change would add duplicate handlers.
		if (myDownloader.IsReady && myData == null)
		{
			myData = myDownloader.Data;
			foreach (FuturesHolder holder in myData)
			{
				holder.StatusChanged += new FuturesHolderEvent(cur_StatusChanged);
				holder.LastChanged += new FuturesHolderEvent(cur_LastChanged);
				holder.FlashingChanged += new FuturesHolderEvent(cur_FlashingChanged);
			}

			// This fires only once the data arrives, so the view can rebuild rows that were
			// reported as zero while the data was not ready.
			FireStructureChanged();
		}
	}
	/// <summary>
	/// Common deinit
	/// </summary>
	private void deinitData()
	{
		if (myData != null)
		{
			foreach (FuturesHolder cur in myData)
			{
				// This unsubscribes with new delegate instances, which works because delegates to
				// the same method on the same target compare equal.
				cur.StatusChanged -= new FuturesHolderEvent(cur_StatusChanged);
				cur.LastChanged -= new FuturesHolderEvent(cur_LastChanged);
				cur.FlashingChanged -= new FuturesHolderEvent(cur_FlashingChanged);
			}
			myData = null;
		}
	}
	#endregion

	#region Event handlers
	/// <summary>
	/// FuturesDownloader status changed event handler
	/// </summary>
	/// <param name="source"></param>
	private void myDownloader_StatusChanged(FuturesDownloader source)
	{
		initData();
		FireStatusChanged();
	}
	#endregion

	#region Status
	/// <summary>
	/// Status text for status bar
	/// </summary>
	public string StatusText
	{
		get
		{
			if (myDownloader.IsError)
				return myDownloader.ErrorText;
			if (!myDownloader.IsReady)
				return "Downloading";
			if ((myData == null) || (myData.Length == 0))
				return "No Data";
			return "Ok";
		}
	}

	#endregion Status

	#region Fire data changed
	/// <summary>
	/// Fires CellChagned for last column and strip columns which depend on data cell with specified index
	/// </summary>
	/// <param name="dataIndex">Data cell's column index</param>
	private void fireDataChanged(int dataIndex)
	{
		// Only the Last and Change columns are refreshed directly. The month and Strip columns
		// stay as they are, and strip columns are refreshed only when their range covers
		// dataIndex.
		FireCellChanged(dataIndex, 1);
		FireCellChanged(dataIndex, 2);

		// This scans every row and strip column, so the work grows as RowCount × StripCount on
		// each price tick.
		for (int r = 0; r < RowCount; r++)
		{
			for (int c = 4; c < ColumnCount; c++)
			{
				if (stripDependsOn(r, c - 4, dataIndex))
					FireCellChanged(r, c);
			}
		}
	}
	/// <summary>
	/// FuturesHolder.StatusChanged event handler
	/// </summary>
	/// <param name="source">Event source - FuturesHolder for particular month-year</param>
	private void cur_StatusChanged(FuturesHolder source)
	{
		fireDataChanged(source.Index);
	}
	/// <summary>
	/// FuturesHolder.LastChanged event handler
	/// </summary>
	/// <param name="source">Event source - FuturesHolder for particular month-year</param>
	private void cur_LastChanged(FuturesHolder source)
	{
		fireDataChanged(source.Index);
	}
	/// <summary>
	/// FuturesHolder.FlashingChanged event handler
	/// </summary>
	/// <param name="source">Event source - FuturesHolder for particular month-year</param>
	private void cur_FlashingChanged(FuturesHolder source)
	{
		fireDataChanged(source.Index);
	}

	#endregion Fire data changed
}

}
