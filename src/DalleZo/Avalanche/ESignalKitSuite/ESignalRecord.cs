/*
 * Represents one symbol's quote record, backed by native manager and quote pointers. Reads come
 * from a snapshot value cache or from a live cache that is filled on demand. A static table maps
 * source field codes to the record fields that depend on them and is indexed into a hashtable.
 * Change and name notifications are raised directly on the message-queue posting thread and are
 * posted to it from any other thread. Timers drive throttled updates and a delayed error status.
 */
namespace DalleZo.Avalanche.ESignalKitSuite
{
	using System;
	using System.Collections;
	using System.Diagnostics;

	using DalleZo.Utility;
	
	using DalleZo.Avalanche;
	using DalleZo.Avalanche.Utility;
	using DalleZo.Avalanche.RecordSuite;
	using DalleZo.Avalanche.KitSupport;

	using DalleZo.Avalanche.ESignalKitSuite.SymbolSearch;
	

	using System.Windows.Forms;
	using DalleZo.Windows.Forms.Utility;

	internal unsafe partial class ESignalRecord : RefCountedStatusSource, Record, ErgonomicName
	{
		public IsRecordClearedDownDelegate IsRecordClearedDown;
		public bool myIgnoreStatusOnReadField;

		internal bool myIsFirstUpdate;
		internal int myStatusByte0;
		internal int myStatusByte2;
		internal bool myShouldUpdateAll;
		internal CommonTimer myUpdateTimer;
		internal bool myHasPendingUpdate;
		internal RecordFieldSet myUpdateSet;
		internal bool myThrottlerStarted;
		/// <summary>
		/// Updates per second for the throttler: StartThrottler uses 1000 / ourUpsValue ms with
		/// integer division, so 4 gives 250 ms and 3 gives 333 ms. It must be nonzero before
		/// StartThrottler runs.
		/// </summary>
		internal static int ourUpsValue;
		private static DateTime ourTimeConversionOffset;

		private EManager* myEManager;
		private IQuote* myQuote;
		private SymbolName mySymbolName;
		private ESignalQuoteListener* myListener;
		private string mySavedCompanyName;
		private string mySrvSymbolName;

		private double myPrev0;
		private double myPrev1;
		private double myPrev2;
		private double myPrev3;
		private double myPrevAsk0;
		private double myPrevAsk1;
		private double myPrevAsk2;
		private double myPrevAsk3;
		private double myPrevBid0;
		private double myPrevBid1;
		private double myPrevBid2;
		private double myPrevBid3;
		private int myPrevTradeTime0;
		private int myPrevTradeTime1;
		private int myPrevTradeTime2;
		private int myPrevTradeTime3;

		private bool myConnecting;
		private bool myInitialized;
		private CommonTimer myErrorDelayTimer;
		private string myDelayedErrorMessage;
		private bool myClearedDown;
		private bool myClearedDownBid;
		private bool myClearedDownAsk;
		private bool myEMClearedDownTrade;
		private bool myEMClearedDownQuote;
		private bool myEMClearedDownOpenMarket;
		private bool myIsAmerexSymbol;
		private int myPrevMStatus;

		private IQuote* myPrevFieldsQuote;
		private double myPrevHigh;
		private double myPrevLow;
		private double myPrevOpen;
		private double myPrevChange;
		private ESignalPrevFieldsListener* myPrevFieldsListener;
		private bool myPrevFieldsConnecting;

		private Record myCCSRecord;
		private RecordFieldSet myCCSFields;
		private RecordFieldSet mySuppressFields;
		/// <summary>
		/// Live-read cache filled by ReadField_Cached and emptied by SetEManager.
		/// </summary>
		private RecordFieldValueCache myValueCache;
		private bool myIsSnapshot;
		/// <summary>
		/// Sole source for ReadField_Snapshot; a missing entry reads as the field type's undefined
		/// value.
		/// </summary>
		private RecordFieldValueCache mySnapshotValueCache;
		private bool myIsThrottled;

		public override RecordField[]	GetFields()
		{
			return ESignalRecordFields.AsArray();
		}

		public override object ReadField(RecordField field)
		{
			if (this.myIsSnapshot)
				return this.ReadField_Snapshot(field);
			else
				return this.ReadField_Cached(field);
		}

		/// <summary>
		/// A null entry means "not cached", so a field whose uncached value is null is recomputed
		/// on every call.
		/// </summary>
		public object ReadField_Cached(RecordField field)
		{
			object val = this.myValueCache[field];
			if (val == null)
			{
				val = this.ReadField_Uncached(field);
				// Values are kept only while a manager and quote are attached and the status is
				// NoError, so reads taken while disconnected or in error are not cached.
				if (this.myEManager != null && this.myQuote != null && this.StatusCode == StatusCode.NoError)
				{
					this.myValueCache[field] = val;
				}
			}
			return val;
		}

		public SymbolName SymbolName
		{
			get { return this.mySymbolName; }
		}

		public override bool Initialized
		{
			get { return this.myInitialized; }
		}

		public override string ShortName
		{
			get
			{
				// Reading the name of an unconnected live record calls Connect as a side effect.
				// This call still returns the decoded symbol; the server's symbol name is
				// preferred only once a quote exists or for snapshots.
				if (myQuote == null && myIsSnapshot == false)
				{
					this.Connect();
					return this.mySymbolName.Decoded;
				}
				else
				{
					string srv = this.mySrvSymbolName;
					if (srv != null)
						return srv;
					else
						return this.mySymbolName.Decoded;
				}
			}
		}

		public override string LongName
		{
			get
			{
				// The saved company name wins; otherwise the decoded symbol stands in.
				string result = this.mySavedCompanyName;
				if (result != null)
					return result;
				else
					return this.mySymbolName.Decoded;
			}
		}

		public override void IncrementRefCount()
		{
			base.IncrementRefCount();
		}

		public override void DecrementRefCount()
		{
			base.DecrementRefCount();
		}

		internal unsafe void SetEManager(EManager* eManager)
		{
			this.myEManager = eManager;
			// Cleared so that values cached under the previous manager are not served afterwards.
			this.myValueCache.Clear();
		}

		/// <summary>
		/// One entry links a source field code to the record fields whose values derive from it.
		/// </summary>
		internal struct FieldDependencyMap
		{
			public int EManagerField;
			public RecordField[] AvalancheFields;
		}

		internal static FieldDependencyMap[] ourFieldDependencyMap;
		internal static Hashtable ourFieldDependencyMapHashtable;

		internal static RecordField[] ourFieldsDependingFromLast;

		/// <summary>
		/// Must run after ourFieldDependencyMap is assigned. When a code appears twice, the first
		/// entry wins and later ones are ignored. Keys are boxed ints, so lookups must also use int
		/// keys.
		/// </summary>
		internal static void CreateFieldDependencyMapHashtable()
		{
			int length;
			int i;
			int fieldcode;
			RecordField[] dependants;
			
			ourFieldDependencyMapHashtable = new Hashtable();
			length = ourFieldDependencyMap.Length;
			for (i = 0; i < length; ++i)
			{
				fieldcode = ourFieldDependencyMap[i].EManagerField;
				dependants = ourFieldDependencyMap[i].AvalancheFields;
				if (!ourFieldDependencyMapHashtable.Contains(fieldcode))
				{
					ourFieldDependencyMapHashtable.Add(fieldcode, dependants);
				}
			}

			// Null when no entry has code 2, since a missing Hashtable key yields null.
			ourFieldsDependingFromLast = ourFieldDependencyMapHashtable[2] as RecordField[];
		}

		/// <summary>
		/// Collects the fields for both key arrays into one RecordFieldSet and returns its array.
		/// </summary>
		internal unsafe RecordField[] getAllDependantRecordFields(int* keys1, int* keys2)
		{
			RecordFieldSet rfs = new RecordFieldSet();

			this.addDependantRecordFieldsToSet(keys1, rfs);
			this.addDependantRecordFieldsToSet(keys2, rfs);

			return rfs.AsArray;
		}

		internal unsafe RecordField[] getAllDependantRecordFields(int* keys)
		{
			RecordFieldSet rfs = new RecordFieldSet();

			this.addDependantRecordFieldsToSet(keys, rfs);

			return rfs.AsArray;
		}

		internal void StartThrottler()
		{
			// The flag keeps repeated calls from creating extra timers; each start also begins
			// with a fresh update set.
			if (!this.myThrottlerStarted)
			{
				this.myUpdateTimer = new CommonTimer(1000 / ourUpsValue, new EventHandler(OnUpdateTimer));
				this.myUpdateSet = new RecordFieldSet();
				this.myUpdateTimer.Start();
				this.myThrottlerStarted = true;
			}
		}

		internal void StopThrottler()
		{
			if (this.myThrottlerStarted)
			{
				// The timer is stopped and disposed, but myUpdateSet is left as it was.
				if (myUpdateTimer != null)
				{
					myUpdateTimer.Stop();
					myUpdateTimer.Dispose();
					myUpdateTimer = null;
				}
				this.myThrottlerStarted = false;
			}
		}

		internal unsafe void OnQuoteUpdate()
		{
			// Forwards to the overload with argument 0.
			this.OnQuoteUpdate(0);
		}

		internal void OnErgonomicNameChanged()
		{
			// Off the posting thread, the method posts itself, so the event always fires on the
			// posting thread.
			if (MessageQueuePoster.IsPostingThread)
			{
				raise_ErgonomicNameChanged(this);
			}
			else
			{
				MessageQueuePoster.Post(new VoidFunction(OnErgonomicNameChanged));
			}
		}

		internal delegate void FieldsChangedAsyncDelegate(RecordField[] fields);

		internal void OnFieldsChanged(RecordField[] fields)
		{
			if (MessageQueuePoster.IsPostingThread)
			{
				raise_FieldsChangedEvent(this, fields);
			}
			else
			{
				// The field array travels as the single argument of the posted delegate.
				MessageQueuePoster.Post(new FieldsChangedAsyncDelegate(OnFieldsChanged), new object[] { fields });
			}

		}

		internal void OnPrevFieldsQuoteError(string message)
		{
		}

		internal void ClearDownData()
		{
			myClearedDown = true;
			myClearedDownBid = true;
			myClearedDownAsk = true;
			// Reports every field as changed, but only with NoError status and a subscriber.
			// Unlike OnFieldsChanged, this raises on the calling thread.
			if (StatusCode == StatusCode.NoError && FieldsChangedEvent != null)
				FieldsChangedEvent(this, GetFields());
		}

		internal unsafe void OnQuoteError(string message)
		{
			// Only snapshot records react. They drop the quote pointer, release the listener's
			// record handle and delete the listener. Nulling the listener afterwards keeps a later
			// error from freeing it again.
			if (myIsSnapshot)
			{
				this.myQuote = null;
				if (this.myListener != null)
				{
					Module1.FreeRecordHandle((RecordHandle*)((byte*)this.myListener + 4));
					Module1.delete(this.myListener);
				}
				this.myListener = null;
			}
		}

		private void InitErrorDelayTimer(string msg)
		{
			// Any earlier pending error timer is torn down first. The new one fires once after
			// 7000 ms and then sets RemoteError with the saved message.
			DeinitErrorDelayTimer();
			myDelayedErrorMessage = msg;
			myErrorDelayTimer = new CommonTimer();
			myErrorDelayTimer.Interval = 7000;
			myErrorDelayTimer.Tick += new EventHandler(OnInitialErrorDelayTimerTick);
			myErrorDelayTimer.Circular = false;
			myErrorDelayTimer.Start();
		}

		private void DeinitErrorDelayTimer()
		{
			// Timer teardown happens only on the posting thread; other threads post the call.
			if (MessageQueuePoster.IsPostingThread)
			{
				if (myErrorDelayTimer != null)
				{
					myErrorDelayTimer.Tick -= new EventHandler(OnInitialErrorDelayTimerTick);
					myErrorDelayTimer.Dispose();
					myErrorDelayTimer = null;
				}
			}
			else
			{
				MessageQueuePoster.Post(new VoidFunction(DeinitErrorDelayTimer));
			}
		}

		private void OnInitialErrorDelayTimerTick(object sender, EventArgs ea)
		{
			// Clearing the timer first makes IsErrorDelayTimerActive false before the status
			// changes.
			DeinitErrorDelayTimer();
			this.SetStatus(StatusCode.RemoteError, new SimpleStatusDescription(myDelayedErrorMessage));
		}

		private bool IsErrorDelayTimerActive()
		{
			return this.myErrorDelayTimer != null;
		}


		private object ReadField_Snapshot(RecordField field)
		{
			object res = this.mySnapshotValueCache[field];

			if (res != null)
				return res;
			else
				return Value.GetUndefinedFor(field.FieldType);
		}

		public override bool IsSnapshot
		{
			get { return this.myIsSnapshot;}
			// The value is never stored; Debug.Fail reports only in debug builds.
			set { Debug.Fail("Setting IsSnapshot not allowed on this level"); }
		}

		public bool IsThrottled
		{
			get { return this.myIsThrottled;}
		}

		public override void Refresh()
		{
			// No refresh is performed at this level; release builds do nothing.
			Debug.Fail("Refreshing not allowed on this level");
		}

		#region FieldsChangedEvent
		public override event RecordSuite.FieldsChangedDelegate FieldsChangedEvent;

		protected void raise_FieldsChangedEvent(Record record, RecordField[] fields)
		{
			// Copying to a local keeps an unsubscribe between the null check and the call from
			// causing a null invocation.
			RecordSuite.FieldsChangedDelegate handler = this.FieldsChangedEvent;
			if (handler != null)
				handler(record, fields);
		}
		#endregion

		#region ErgonomicNameChanged
		public override event ErgonomicNameChanged ErgonomicNameChanged;

		protected void raise_ErgonomicNameChanged(ErgonomicName name)
		{
			ErgonomicNameChanged handler = this.ErgonomicNameChanged;
			if (handler != null)
				handler(name);
		}
		#endregion

		#region Disposing
		public event EventHandler Disposing;

		protected void raise_Disposing(object sender, EventArgs e)
		{
			EventHandler handler = this.Disposing;
			if (handler != null)
				handler(sender, e);
		}
		#endregion
	}
}
