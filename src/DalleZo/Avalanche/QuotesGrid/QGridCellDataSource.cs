/*
 * Wraps one quotes-grid cell: it turns the cell's symbol text into a live record source, holds the
 * record, format and name objects that source yields, and tells the owning QGridDataSource which
 * kind of change to redraw. Initialize does the setup and needs row, column and parent to be known
 * first; the parent constructor calls it itself, while the other constructors and deserialization
 * leave that to the caller. Field updates arrive in OnFieldsChanged, which keeps previous
 * last/high/low values, sets flash and new-high/low flags that timer ticks later clear, and
 * throttles notifications to the parent. Dispose releases the references taken on the shared
 * objects.
 */
using System;
using System.Windows.Forms; 
using System.Runtime.Serialization;
using System.Collections;
using DalleZo.Utility;
using DalleZo.Avalanche.SymbolSubstitutionSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.RecordFunctions;
using DalleZo.Avalanche.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.ExpressionFunctions;

namespace DalleZo.Avalanche.QuotesGrid
{
    [Serializable]
	public class QGridCellDataSource : IDisposable, ISerializable, StatusSource
	{
		/// <summary>
		/// Both stay -1 until set by a constructor or the Row/Column setters; Initialize requires
		/// them to be non-negative.
		/// </summary>
		private int myRow = -1;
		private int myColumn = -1;
		private string mySymbolName;

		private QGridDataSource myParent;

		private RecordDataSource myRecordSource;
		private Record myRecord;
		private LiveFormatDef myFormatDef;
		private ErgonomicName myErgonomicName;

		private CompositeStatus myStatus;

		/// <summary>
		/// mySavedLast holds the latest LAST seen in OnFieldsChanged and myPrevLast the one before
		/// it; LastChange compares the record's current LAST against myPrevLast.
		/// </summary>
		private Price myPrevLast = Price.UNDEFINED;
		private Price mySavedLast = Price.UNDEFINED;
		/// <summary>
		/// These start as NaN, so the first HIGH or LOW update never counts as a new high or low,
		/// because any comparison with NaN is false.
		/// </summary>
		private double myPrevHigh = Double.NaN;
		private double myPrevLow = Double.NaN;

        #region Timers
		/// <summary>
		/// Durations given to CommonTimer: how long a last-price flash lasts, how long a new high
		/// or low stays marked, and the throttle window between notifications to the parent.
		/// </summary>
		private const int FLASHING_TIME = 250;
		private const int NEW_HIGH_LOW_TIME = 5000;
		private const int THROTTLING_TIME = 100;

		private CommonTimer myFlashTimer;
		private CommonTimer myNewHighTimer;
		private CommonTimer myNewLowTimer;
		private CommonTimer myThrottleTimer;
        #endregion

		private bool myFlashing = false;
		private bool myIsNewHigh = false;
		private bool myIsNewLow = false;

		/// <summary>
		/// Set when a field change arrives inside the throttle window; OnThrottleTimerTick then
		/// sends the delayed notification.
		/// </summary>
		private bool myThrottledEventWaiting = false;

		/// <summary>
		/// Chains to the row/column constructor for the symbol trimming, then needs a parent before
		/// Initialize can build the record source.
		/// </summary>
		public QGridCellDataSource(QGridDataSource parent, int row, int column, string symbol)
			: this(row, column, symbol)
		{
			Param.NotNull(parent);
			myParent = parent;
			Initialize();
		}

		public QGridCellDataSource(int row, int column, string symbol)
		{
			Param.Check(symbol != null);
			myRow = row;
			myColumn = column;
			mySymbolName = symbol.Trim();
			// A blank symbol becomes a single space, so the stored name is never empty.
			if (mySymbolName == "") mySymbolName = " ";
		}

		/// <summary>
		/// Leaves row and column at -1, so Row and Column must be set before Initialize.
		/// </summary>
		public QGridCellDataSource(string symbol)
		{
			Param.Check(symbol != null);
			mySymbolName = symbol.Trim();
			if (mySymbolName == "") mySymbolName = " ";
		}

		/// <summary>
		/// Restores only the symbol and position written by GetObjectData; Parent must be assigned
		/// and Initialize called before the cell shows any data.
		/// </summary>
		public QGridCellDataSource(SerializationInfo info, StreamingContext context)
		{
			mySymbolName = info.GetString("Symbol");
			myRow = info.GetInt32("R");
			myColumn = info.GetInt32("C");
		}

		private void setSymbolName(string symbolName)
		{
			Param.NotNull(symbolName);
			mySymbolName = symbolName.Trim();
			if (mySymbolName == "") mySymbolName = " ";
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Symbol", mySymbolName);
			info.AddValue("R", myRow);
			info.AddValue("C", myColumn);
		}

		/// <summary>
		/// Any created source other than a SymbolBoundRecordDataSource counts as an expression; a
		/// cell whose Initialize failed is neither an expression nor a symbol.
		/// </summary>
		public bool IsExpression
		{
			get
			{
				return (myRecordSource != null) && !(myRecordSource is SymbolBoundRecordDataSource);
			}
		}

		/// <summary>
		/// Only symbol-bound sources are checked, by reading the record's TYPE field.
		/// </summary>
		public bool IsFuture
		{
			get
			{
				if ((myRecordSource == null) || (myRecord == null)) return false;
				if (!(myRecordSource is SymbolBoundRecordDataSource)) return false;

				InstrumentType type = (InstrumentType)myRecord.ReadField(StandardRecordFields.TYPE);
				return type == InstrumentType.FUTURE;
			}
		}

		public bool IsValid()
		{
			return !(myRecordSource == null);
		}

		/// <summary>
		/// Picks the first case that applies: the expanded expression text, "name: status" when
		/// status isn't Ok, the expiration for futures and future options, a season-average
		/// source's own text, and finally the ergonomic name. A future with no defined expiration
		/// yields "name: Expiration: ".
		/// </summary>
		public string GetCellToolTip()
		{
			if ((myRecord == null) || (myRecordSource == null)) 
				return "";

			if ((Boolean)myRecord.ReadField(SSRecordFields.IsExpandedExpression))
				return (string)myRecord.ReadField(SSRecordFields.ExpandedExpression);

			if (this.StatusCode != StatusCode.Ok)
				return ErgonomicName + ": " + this.StatusDescription.ToString();

			if (!IsExpression)
			{
				InstrumentType type = (InstrumentType)myRecord.ReadField(StandardRecordFields.TYPE);
				if ((type == InstrumentType.FUTURE) || (type == InstrumentType.FUTUREOPTION))
				{
					Date expiration = (Date)myRecord.ReadField(StandardRecordFields.EXPIRATION);
					return ErgonomicName + ": Expiration: " + (Value.IsDefined(expiration) ? expiration.ToString() : "");
				}
			}

			if ((myRecordSource != null) && (myRecordSource is SeasonAverageRecordDataSource))
			{
				return ((SeasonAverageRecordDataSource)myRecordSource).ToolTipText;
			}

			return ErgonomicName;
		}

		/// <summary>
		/// Each held object that exists gets one more reference and is appended to undoRefCounts,
		/// so the caller has the list of references it took.
		/// </summary>
		internal void IncrementRefCounts(ArrayList undoRefCounts)
		{
			if (myRecordSource != null)
			{
				myRecordSource.IncrementRefCount();
				undoRefCounts.Add(myRecordSource);
			}
			if (myRecord != null)
			{
				myRecord.IncrementRefCount();
				undoRefCounts.Add(myRecord);
			}
			if (myErgonomicName != null)
			{
				myErgonomicName.IncrementRefCount();
				undoRefCounts.Add(myErgonomicName);
			}
			if (myFormatDef != null)
			{
				myFormatDef.IncrementRefCount();
				undoRefCounts.Add(myFormatDef);
			}
		}

		internal int Row
		{
			get { return myRow; }
			set { myRow = value; }
		}

		internal int Column
		{
			get { return myColumn; }
			set { myColumn = value; }
		}

		internal QGridDataSource Parent
		{
			get { return myParent; }
			set { myParent = value; }
		}

		/// <summary>
		/// Converts the symbol text through ExpressionConverter, stores the converted text back as
		/// the symbol, and builds the record source; any exception leaves the cell without a
		/// source, so IsValid is false and StatusCode reports Error.
		/// </summary>
		public void Initialize()
		{
			Param.Check(mySymbolName != null);
			Param.Check(myRow >= 0);
			Param.Check(myColumn >= 0);
			Param.NotNull(myParent);

			try
			{
				string expr = ExpressionConverter.UpdateExpression(mySymbolName, myParent.Kit);
                mySymbolName = expr;
				myRecordSource = RecordExpressionCreator.Create(expr, myParent.Kit, 
					myParent.FunctionCollection, true);
			}
			catch 
			{
				myRecordSource = null;
				return;
			}

			myRecord = myRecordSource.GetRecord();
			myFormatDef = myRecordSource.GetFormatDef();
			myErgonomicName = myRecordSource.GetErgonomicName();

			// The composite combines the record, format and name statuses; its change event drives
			// OnStatusChanged.
			myStatus = new CompositeStatus();
			myStatus.Add(myRecord, myFormatDef, myErgonomicName);

			myRecord.FieldsChangedEvent += new FieldsChangedDelegate(OnFieldsChanged);
			myFormatDef.FormatDefChanged += new FormatDefChanged(OnFormatDefChanged);
			myErgonomicName.ErgonomicNameChanged += new ErgonomicNameChanged(OnErgonomicNameChanged);
			myStatus.StatusChangedEvent += new StatusChanged(OnStatusChanged);

			// Each timer has Circular turned off and is started through Restart in
			// OnFieldsChanged; its tick clears the flag set there.
			myFlashTimer = new CommonTimer(FLASHING_TIME, new EventHandler(OnFlashTimerTick));
			myFlashTimer.Circular = false;
			myNewHighTimer = new CommonTimer(NEW_HIGH_LOW_TIME, new EventHandler(OnNewHighTimerTick));
			myNewHighTimer.Circular = false;
			myNewLowTimer = new CommonTimer(NEW_HIGH_LOW_TIME, new EventHandler(OnNewLowTimerTick));
			myNewLowTimer.Circular = false;
			myThrottleTimer = new CommonTimer(THROTTLING_TIME, new EventHandler(OnThrottleTimerTick));
			myThrottleTimer.Circular = false;

		}

		public StatusDescription StatusDescription
		{
			get 
			{ 
				if (myRecord != null)
					return myRecord.StatusDescription;
				else
					return new SimpleStatusDescription("Invalid Symbol");
			}
		}

		/// <summary>
		/// Without a composite status (failed Initialize, not yet initialized, or a clone) the cell
		/// reports Error.
		/// </summary>
		public StatusCode StatusCode
		{
			get 
			{ 
				if (myStatus == null)
					return StatusCode.Error;
				else
					return myStatus.StatusCode; 
			}
		}

		/// <summary>
		/// Stops the flash and new high/low timers, unhooks the handlers added in Initialize,
		/// removes the three objects from the composite only when all are present, and drops one
		/// reference on each shared object; fields are nulled so a repeated call does nothing more.
		/// </summary>
		public void Dispose()
		{
			if (myNewHighTimer != null)
			{
				myNewHighTimer.Stop();
				myNewHighTimer.Dispose();
				myNewHighTimer = null;
			}

			if (myNewLowTimer != null)
			{
				myNewLowTimer.Stop();
				myNewLowTimer.Dispose();
				myNewLowTimer = null;
			}

			if (myFlashTimer != null)
			{
				myFlashTimer.Stop();
				myFlashTimer.Dispose();
				myFlashTimer = null;
			}

			if (myStatus != null)
			{
				myStatus.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
				if ((myRecord != null) && (myFormatDef != null) && (myErgonomicName != null))
				{
					myStatus.Remove(myRecord, myFormatDef, myErgonomicName);
				}
				myStatus = null;
			}

			if (myErgonomicName != null)
			{
				myErgonomicName.ErgonomicNameChanged -= new ErgonomicNameChanged(OnErgonomicNameChanged);
				myErgonomicName.DecrementRefCount();
				myErgonomicName = null;
			}

			if (myFormatDef != null)
			{
				myFormatDef.FormatDefChanged -= new FormatDefChanged(OnFormatDefChanged);
				myFormatDef.DecrementRefCount();
				myFormatDef = null;
			}

			if (myRecord != null)
			{
				myRecord.FieldsChangedEvent -= new FieldsChangedDelegate(OnFieldsChanged);
				myRecord.DecrementRefCount();
				myRecord = null;
			}

			if (myRecordSource != null)
			{
				myRecordSource.DecrementRefCount();
				myRecordSource = null;
			}
		}

		/// <summary>
		/// The clone shares the same record, source, format and name objects, taking one reference
		/// on each, but has no parent, status, timers or event handlers, so its StatusCode reads
		/// Error.
		/// </summary>
		public QGridCellDataSource Clone()
		{
			QGridCellDataSource clone = new QGridCellDataSource(myRow, myColumn, mySymbolName);
			clone.myRecord = myRecord;
			if (myRecord != null) myRecord.IncrementRefCount();
			clone.myRecordSource = myRecordSource;
			if (myRecordSource != null) myRecordSource.IncrementRefCount();
			clone.myFormatDef = myFormatDef;
			if (myFormatDef != null) myFormatDef.IncrementRefCount();
			clone.myErgonomicName = myErgonomicName;
			if (myErgonomicName != null) myErgonomicName.IncrementRefCount();

			return clone;
		}

		public string SymbolName
		{
			get { return mySymbolName; }
		}

		/// <summary>
		/// Takes a reference on behalf of the caller, who then owns it and releases it with
		/// DecrementRefCount; expects IsValid() to be true.
		/// </summary>
		public RecordDataSource GetRecordDataSource()
		{
			myRecordSource.IncrementRefCount();
			return myRecordSource;
		}

		/// <summary>
		/// Shows the expanded expression when the parent asks for expanded names and the record
		/// holds one, otherwise the ergonomic short name once its status is Ok, and falls back to
		/// the trimmed symbol text.
		/// </summary>
		public string ErgonomicName
		{
			get 
			{ 
				if ((myRecord != null) && (myParent != null) && myParent.ShowExpandedSymbolNames && 
					(Boolean)myRecord.ReadField(SSRecordFields.IsExpandedExpression)) 
					return  (string)myRecord.ReadField(SSRecordFields.ExpandedExpression);
                
				if ((myErgonomicName != null) && (myErgonomicName.StatusCode == StatusCode.Ok))
					return myErgonomicName.ShortName;

				return mySymbolName;
			}
		}

		/// <summary>
		/// Open, High, Low, Last and Delta read fields straight from the record and are
		/// Price.UNDEFINED before a record exists.
		/// </summary>
		public Price Open
		{
			get 
			{
				if (myRecord != null)
					return (Price)myRecord.ReadField(StandardRecordFields.OPEN);
				return Price.UNDEFINED;
			}
		}

		public Price High
		{
			get 
			{
				if (myRecord != null)
					return (Price)myRecord.ReadField(StandardRecordFields.HIGH);
				return Price.UNDEFINED;
			}
		}

		public Price Low
		{
			get 
			{
				if (myRecord != null)
					return (Price)myRecord.ReadField(StandardRecordFields.LOW);
				return Price.UNDEFINED;
			}
		}

		public Price Last
		{
			get 
			{
				if (myRecord != null)
					return (Price)myRecord.ReadField(StandardRecordFields.LAST);
				return Price.UNDEFINED;
			}
		}

		public Price Delta
		{
			get 
			{
				if (myRecord != null)
					return (Price)myRecord.ReadField(StandardRecordFields.NET_CHANGE);
				return Price.UNDEFINED;
			}
		}

		/// <summary>
		/// Compares the record's current LAST with myPrevLast: previous 10.5 and current 10.75 give
		/// Up, while equal values or an undefined side give Zero.
		/// </summary>
		public PriceDirection LastChange
		{
			get 
			{
				if (myRecord == null)
					return PriceDirection.Zero;

				Price x = (Price)myRecord.ReadField(StandardRecordFields.LAST);
				Price y = myPrevLast;
				if ((x == Price.UNDEFINED) || (y == Price.UNDEFINED))
					return PriceDirection.Zero;

				double xx = (double)x;
				double yy = (double)y;

				if (xx == yy)
					return PriceDirection.Zero;
				else if (xx > yy)
					return PriceDirection.Up;
				else
					return PriceDirection.Down;
			}
		}

		/// <summary>
		/// A new high takes precedence when both flags are set.
		/// </summary>
		public PriceDirection NewHLDirection
		{
			get 
			{
				if (myIsNewHigh)
					return PriceDirection.Up;
				if (myIsNewLow)
					return PriceDirection.Down;
				return PriceDirection.Zero;
			}
		}

		public bool Flashing
		{
			get { return myFlashing; }
		}

		public bool IsNewHigh
		{
			get { return myIsNewHigh; }
		}

		public bool IsNewLow
		{
			get { return myIsNewLow; }
		}

		/// <summary>
		/// The Str properties format the matching Price with the live format definition and return
		/// an empty string when there is none.
		/// </summary>
		public string StrOpen
		{
			get
			{
				if (myFormatDef == null)
					return "";
                return myFormatDef.FormatDef.Format(Open);
			}
		}

		public string StrHigh
		{
			get
			{
				if (myFormatDef == null)
					return "";
                return myFormatDef.FormatDef.Format(High);
			}
		}

		public string StrLow
		{
			get
			{
				if (myFormatDef == null)
					return "";
                return myFormatDef.FormatDef.Format(Low);
			}
		}

		public string StrLast
		{
			get
			{
				if (myFormatDef == null)
					return "";
                return myFormatDef.FormatDef.Format(Last);
			}
		}

		/// <summary>
		/// Builds "s" for a settlement price and "f" for a fast market, so both together give "sf";
		/// fields that aren't booleans add nothing.
		/// </summary>
		public string StrLastPrefix
		{
			get 
			{
				string res = "";
				if (myRecord == null) return "";
				if (!Value.IsDefined(Last)) return "";

				object btmp = myRecord.ReadField(StandardRecordFields.IS_SETTLE);
				object ftmp = myRecord.ReadField(StandardRecordFields.IS_FAST_MARKET);
		
				if ((btmp is bool) && (((bool)btmp) == true))
					res += "s";

				if ((ftmp is bool) && (((bool)ftmp) == true))
					res += "f";

				return res;
			}
		}

		public string StrDelta
		{
			get 
			{ 
				if (myFormatDef == null)
					return "";
				return myFormatDef.FormatDef.Format(Delta);
			}
		}

		public event StatusChanged StatusChangedEvent;

		/// <summary>
		/// Ends the flash; a pending throttled change is cleared too, since this notification
		/// already reaches the parent.
		/// </summary>
		private void OnFlashTimerTick(object sender, EventArgs e)
		{
			myFlashing = false;
			myThrottledEventWaiting = false;
			if (myParent != null)
				myParent.OnDataChanged(myRow, myColumn, EChangeType.FlashingChanged);
		}

		private void OnNewHighTimerTick(object sender, EventArgs e)
		{
			myIsNewHigh = false;
			myThrottledEventWaiting = false;
			if (myParent != null)
				myParent.OnDataChanged(myRow, myColumn, EChangeType.NewHLChanged);
		}

		private void OnNewLowTimerTick(object sender, EventArgs e)
		{
			myIsNewLow = false;
			myThrottledEventWaiting = false;
			if (myParent != null)
				myParent.OnDataChanged(myRow, myColumn, EChangeType.NewHLChanged);
		}

		/// <summary>
		/// Sends the change held back during the throttle window as a single NewHLChanged
		/// notification.
		/// </summary>
		private void OnThrottleTimerTick(object sender, EventArgs e)
		{
			if (myThrottledEventWaiting && (myParent != null))
				myParent.OnDataChanged(myRow, myColumn, EChangeType.NewHLChanged);
		}

		/// <summary>
		/// Status changes bypass throttling: the parent is told at once and the event is passed on
		/// to this cell's own StatusChangedEvent listeners.
		/// </summary>
		private void OnStatusChanged(StatusSource source)
		{
			myThrottledEventWaiting = false;
			if (myParent != null)
				myParent.OnDataChanged(myRow, myColumn, EChangeType.StatusChanged);
			if (StatusChangedEvent != null)
				StatusChangedEvent(this);
		}

		/// <summary>
		/// Nothing is tracked while the cell has no parent, so previous last/high/low values only
		/// advance once one is set.
		/// </summary>
		private void OnFieldsChanged(Record record, RecordField[] changedFields)
		{
			if (myParent != null)
			{
				bool lastChanged = false;
				bool highChanged = false;
				bool lowChanged = false;

				foreach(RecordField field in changedFields)
				{
					if (field == StandardRecordFields.LAST)
					{
						// The first defined LAST only primes the pair; from the second one on,
						// every LAST update flags a flash, even when the price is unchanged, so
						// 10.5 followed by 10.5 still flashes.
						myPrevLast = mySavedLast;
						mySavedLast = (Price)myRecord.ReadField(StandardRecordFields.LAST);

						if ((mySavedLast != Price.UNDEFINED) && (myPrevLast != Price.UNDEFINED))
						{
							lastChanged = true;
						}
					}	
					else if (field == StandardRecordFields.HIGH)
					{
						// With myPrevHigh at 101, a HIGH of 102 flags a new high and becomes the
						// new reference; NaN values are never stored.
						double val = (double)(Price)myRecord.ReadField(StandardRecordFields.HIGH);
						if (val > myPrevHigh)
						{
							highChanged = true;
						}
						if (!double.IsNaN(val)) myPrevHigh = val;
					}
					else if (field == StandardRecordFields.LOW)
					{
						double val = (double)(Price)myRecord.ReadField(StandardRecordFields.LOW);
						if (val < myPrevLow)
						{
							lowChanged = true;
						}
						if (!double.IsNaN(val)) myPrevLow = val;
					}
				}

				// Inside the throttle window the flags computed above are dropped and only a
				// delayed NewHLChanged follows, though the previous values were already updated.
				if (myThrottleTimer.Enabled)
				{
					myThrottledEventWaiting = true;
					return;
				}

				myThrottleTimer.Restart();
				myThrottledEventWaiting = false;

				// At most one notification is sent per batch, preferring FlashingChanged, then
				// NewHLChanged, then ValuesChanged, while every flag raised in the batch is still
				// set and its timer restarted.
				bool eventRaised = false;
					
				if (lastChanged) 
				{
					myFlashing = true;
					myFlashTimer.Restart();
					myParent.OnDataChanged(myRow, myColumn, EChangeType.FlashingChanged);
					eventRaised = true;
				}

				if (highChanged) 
				{
					myIsNewHigh = true;
					myNewHighTimer.Restart();
					if (!eventRaised)
					{
						myParent.OnDataChanged(myRow, myColumn, EChangeType.NewHLChanged);
						eventRaised = true;
					}
				}

				if (lowChanged) 
				{
					myIsNewLow = true;
					myNewLowTimer.Restart();
					if (!eventRaised)
					{
						myParent.OnDataChanged(myRow, myColumn, EChangeType.NewHLChanged);
						eventRaised = true;
					}
				}

				if (!eventRaised)
				{
					myParent.OnDataChanged(myRow, myColumn, EChangeType.ValuesChanged);
				}
			}
		}

		/// <summary>
		/// Format and name changes go straight to the parent without throttling.
		/// </summary>
		private void OnFormatDefChanged(LiveFormatDef d)
		{
			if (myParent != null)
				myParent.OnDataChanged(myRow, myColumn, EChangeType.FormatChanged);
		}

		private void OnErgonomicNameChanged(ErgonomicName n)
		{
			if (myParent != null)
				myParent.OnDataChanged(myRow, myColumn, EChangeType.NameChanged);
		}
	}
}
