/*
 * Simulates live instruments for performance testing, each moving its prices at a fixed rate. One
 * shared PerformanceTestInstrumentSet keeps them in a hashtable keyed by symbol and runs a single
 * Windows Forms timer. Every 100 ms that timer passes the elapsed time to each instrument whose
 * reference count is above zero. An instrument turns the accumulated time into a number of
 * updates, moves last, bid, ask and change by one cent per update between a fixed low and high,
 * and raises FieldsChangedEvent. Lookups return the instrument itself as its record, format, name
 * and time-zone views, adding a reference each time.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using DalleZo.Avalanche;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite.PerformanceTest
{
	#region PerformanceTestInstrument
	public class PerformanceTestInstrument : Record, LiveFormatDef, ErgonomicName, TimeZoneOffset, RefCounted, StatusSource
	{
		public RecordField[] GetFields() {
			return MdsRecordFields.AsArray();
		}
		
		/// <summary>
		/// Fields the simulation does not produce fall through to the last branch. VOLUME reports
		/// the count of simulated updates so far, and HIGH and LOW are fixed bounds that never
		/// move.
		/// </summary>
		public object ReadField(RecordField field) {
			//Returns an Undefined-able Object that holds the value of the field supplied
			if (field == StandardRecordFields.SYMBOL) {
				return mySymbolName;
			} else if (field == StandardRecordFields.HIGH) {
				return new Price(myHigh);
			} else if (field == StandardRecordFields.LOW) {
				return new Price(myLow);
			} else if (field == StandardRecordFields.LAST) {
				return new Price(myLast);
			} else if (field == StandardRecordFields.BID) {
				return new Price(myBid);
			} else if (field == StandardRecordFields.ASK) {
				return new Price(myAsk);
			} else if (field == StandardRecordFields.NET_CHANGE) {
				return new Price(myChange);
			} else if (field == StandardRecordFields.LAST_TIME) {
				return myTime;
			} else if (field == StandardRecordFields.VOLUME) {
				return myUpdatesSoFar;
			} else {
				//For a boolean, return false instead of undefined
				if (field.FieldType == typeof(bool))
					return false;

				return Value.GetUndefinedFor(field.FieldType);
			}
		}
		
		public event FieldsChangedDelegate FieldsChangedEvent;
		
		public bool Initialized {
			get { return true; }
		}
		
		// *** Snapshot ***
		
		public bool IsSnapshot {
			get {
				return false;
			}
			set {
				//Do nothing, since we have no data-connection which could be in snapshot mode
			}
		}
		
		public void Refresh() {
			//We keep current values continuously up-to-date, so no refresh is necessary
		}
		
		// *** ErgonomicName ***
		
		public string ShortName {
			get {
				// Divides 1000 by the update period in milliseconds using integer division: period
				// 200 gives [5/sec], period 1 gives [1000/sec], and period 3 would show 333.
				return "[" + (1000 / myUpdatePeriodTicks).ToString() + "/sec] " + mySymbolName.ToString();
			}
		}
		
		public string LongName {
			get {
				return "[" + (1000/myUpdatePeriodTicks).ToString() + " updates per second] " + mySymbolName.ToString();
			}
		}
		
		public event ErgonomicNameChanged ErgonomicNameChanged;
		
		// *** LiveFormatDef ***

		public FormatDefinition FormatDef {
			get {
				return FormatDefinition.Create(PriceFormatType.Standard, 2, 1, 1, 0);
			}
		}
		
		public event FormatDefChanged FormatDefChanged;
		
		// *** TimeZoneOffset ***
		
		public TimeSpan GetOffsetFromUTC(DateTime t) {
			return new TimeSpan(0, 0, 0);
		}

		public event TimeZoneOffsetChanged TimeZoneOffsetChanged;
		
		// *** StatusSource ***

		public StatusCode StatusCode {
			get {
				return DalleZo.Avalanche.StatusCode.Ok;
			}
		}
		
		public StatusDescription StatusDescription {
			get {
				return new MyStatusDescription();
			}
		}

		public event StatusChanged StatusChangedEvent;
		
		private class MyStatusDescription : StatusDescription {
			public override string ToString() {
				return "Ok";
			}
		}		

		public void IncrementRefCount() {
			++myCurRefCount;
		}
		
		public void DecrementRefCount() {
			--myCurRefCount;
		}
		
		public int RefCount {
			get {
				return myCurRefCount;
			}
		}

		private void SuppressEventNotUsedWarnings() {
			StatusChangedEvent(this);
			TimeZoneOffsetChanged(this);
			FormatDefChanged(this);
			ErgonomicNameChanged(this);
		}		
		
		// *** Internals ***
		
		// Data values
		private double myHigh = 10.00;
		private double myLow = 9.00;
		private double myLast = 9.50;
		private double myBid = 9.49;
		private double myAsk = 9.51;
		private double myChange = 0.0;
		private DateTime myTime = DateTime.Now;
		/// <summary>
		/// Starts at one, so each instrument is ticked from creation even before any caller fetches
		/// it; each lookup then adds one more.
		/// </summary>
		private int myCurRefCount = 1;

		// Data simulation
		private bool myIsDirectionUp = true;
		private SymbolName mySymbolName;
		/// <summary>
		/// Milliseconds between updates, compared against the elapsed time passed to TimerTick.
		/// </summary>
		private int myUpdatePeriodTicks;
		private int myCurElapsedTicks = 0;
		private int myUpdatesSoFar = 0;

		internal PerformanceTestInstrument(SymbolName symbolName, int updatePeriodTicks) {
			mySymbolName = symbolName;
			myUpdatePeriodTicks = updatePeriodTicks;
		}
		
		internal void TimerTick(int elapsedTicks) {
			// Accumulates elapsed time and runs one update per full period, keeping the remainder
			// for the next tick. With period 20 and a 100 ms tick, count is 5 and the remainder 0.
			// With period 200, the first tick leaves 100 pending and the second fires one update,
			// and with period 1000 one update fires every tenth tick.
			myCurElapsedTicks += elapsedTicks;
			if (myCurElapsedTicks >= myUpdatePeriodTicks) {
				int count = myCurElapsedTicks / myUpdatePeriodTicks;
				myCurElapsedTicks = myCurElapsedTicks % myUpdatePeriodTicks;
				while (count-- > 0) {
					SimulateUpdate();
				}
			}
		}
		private void SimulateUpdateImpl() {
			MessageQueuePoster.Post(new VoidFunction(SimulateUpdateImpl));
		}	
		private void SimulateUpdate() {
			// Values advance only when FieldsChangedEvent has a subscriber, so an instrument
			// nobody listens to stays frozen and its update count does not grow;
			// StatusChangedEvent is raised first on every update regardless.
			if (StatusChangedEvent != null) {
				StatusChangedEvent(this);
			}
			if (FieldsChangedEvent != null) {
				UpdateValues();
				FieldsChangedEvent(this, ourChangedFields);
			}
		}
		
		private void UpdateValues() {
			// Reverses direction at a bound: rising from 9.50, about fifty updates reach the 10.00
			// high, then prices fall a cent per update toward 9.00. The tests use >= and <=
			// because repeated double additions of 0.01 rarely land exactly on a bound. Bid and
			// ask move with last, keeping their one-cent spread.
			if (myLast >= myHigh)
				myIsDirectionUp = false;
			else if (myLast <= myLow)
				myIsDirectionUp = true;
			
			double incr = myIsDirectionUp ? 0.01 : -0.01;
			
			myLast += incr;
			myBid += incr;
			myAsk += incr;
			myChange += incr;
			myTime = DateTime.Now;
			++myUpdatesSoFar;
		}

		private static RecordField[] ourAllFields = new RecordField[] {
	StandardRecordFields.HIGH,
	StandardRecordFields.LOW,
	StandardRecordFields.LAST,
	StandardRecordFields.BID,
	StandardRecordFields.ASK,
	StandardRecordFields.NET_CHANGE,
	StandardRecordFields.LAST_TIME,
	StandardRecordFields.VOLUME
};
		/// <summary>
		/// Passed with every FieldsChangedEvent; HIGH, LOW and SYMBOL are absent because
		/// UpdateValues never changes them.
		/// </summary>
		private static RecordField[] ourChangedFields = new RecordField[] {
	StandardRecordFields.LAST,
	StandardRecordFields.BID,
	StandardRecordFields.ASK,
	StandardRecordFields.NET_CHANGE,
	StandardRecordFields.LAST_TIME,
	StandardRecordFields.VOLUME
};
	}
	#endregion

	#region PerformanceTestInstrumentSet
	public class PerformanceTestInstrumentSet {
		public static PerformanceTestInstrumentSet Instance {
			get {
				if (ourInstance == null) {
					ourInstance = new PerformanceTestInstrumentSet();
				}
				return ourInstance;
			}
		}	

		private PerformanceTestInstrumentSet() {
			// Periods are in milliseconds, so the number in each symbol is its updates per second:
			// 1000 gives 1, TIMER_INTERVAL of 100 gives 10, and 1 gives 1000, which means 100
			// updates on every timer tick.
			AddInstrument(new SymbolName("SIMULATED1"), 1000);
			AddInstrument(new SymbolName("SIMULATED2"), 500);
			AddInstrument(new SymbolName("SIMULATED5"), 200);
			AddInstrument(new SymbolName("SIMULATED10"), TIMER_INTERVAL);
			AddInstrument(new SymbolName("SIMULATED20"), 50);
			AddInstrument(new SymbolName("SIMULATED50"), 20);
			AddInstrument(new SymbolName("SIMULATED100"), 10);
			AddInstrument(new SymbolName("SIMULATED200"), 5);
			AddInstrument(new SymbolName("SIMULATED500"), 2);
			AddInstrument(new SymbolName("SIMULATED1000"), 1);
		}
		
		public bool AddInstrument(SymbolName symbolName, int numTicksPerUpdate) {
			// Returns false and keeps the existing instrument when the symbol is already present.
			// The timer starts when the first instrument goes in.
			if (myMap.Contains(symbolName)) {
				return false;
			}
			
			myMap[symbolName] = new PerformanceTestInstrument(symbolName, numTicksPerUpdate);
			
			if (myMap.Count == 1) {
				StartTimer();
			}
			
			return true;
		}

		public PerformanceTestInstrument GetInstrumentFor(SymbolName symbolName) {
			// The hashtable indexer yields null for an unknown symbol, and that null is returned
			// without counting; a found instrument gains one reference per call, so each Get
			// method below adds one.
			PerformanceTestInstrument resultAsInstrument = myMap[symbolName] as PerformanceTestInstrument;
			if (resultAsInstrument != null) {
				resultAsInstrument.IncrementRefCount();
			}
			return resultAsInstrument;
		}
		public Record GetRecordFor(SymbolName symbolName) {
			return GetInstrumentFor(symbolName);
		}
		
		public LiveFormatDef GetFormatDefFor(SymbolName symbolName) {
			return GetInstrumentFor(symbolName);
		}

		public ErgonomicName GetErgonomicNameFor(SymbolName symbolName) {
			return GetInstrumentFor(symbolName);
		}

		public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName symbolName) {
			return GetInstrumentFor(symbolName);
		}
        
		// **** Internals ****
		
		private static PerformanceTestInstrumentSet ourInstance;
		private Hashtable myMap = new Hashtable();

		private bool IsTimerActive {
			get {
				return myTimer != null;
			}			
		}

		private Timer myTimer = null;
		private const int TIMER_INTERVAL = 100;
		private void StartTimer() {
			StopTimer();
			myTimer = new Timer();
			myTimer.Tick += new EventHandler(OnTimerTick);
			myTimer.Interval = TIMER_INTERVAL;
			myTimer.Enabled = true;
		}
		
		private void StopTimer() {
			if (IsTimerActive) {
				myTimer.Tick -= new EventHandler(OnTimerTick);
				myTimer.Enabled = false;
				myTimer.Dispose();
				myTimer = null;
			}
		}
		
		private void OnTimerTick(object sender, EventArgs e) {
			foreach (object o in myMap.Values) {
				PerformanceTestInstrument i = o as PerformanceTestInstrument;
				if (i != null && i.RefCount > 0) {
					// Passes the nominal interval rather than measured time, so a late tick still
					// counts as 100 ms; instruments whose count has fallen to zero are skipped.
					i.TimerTick(TIMER_INTERVAL);
				}
			}
		}
	}
	#endregion
}
