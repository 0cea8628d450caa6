/*
 * Presents one spread symbol as a live record. It combines a base-kit record for the resolved
 * spread symbol with records for its two legs, and passes on that symbol's format, name and
 * time-zone sources. Construction runs initChain, which either waits on the analyzer's chain or
 * calls initSpread at once. initSpread acquires the spread record and info sources and subscribes
 * to them, and each spread status change rebuilds the leg records through initFutures. Spread
 * field changes are forwarded unchanged, while leg changes show up as the three settle fields read
 * through SpreadCalc. Each acquired source is unsubscribed and its reference count decremented
 * before it is dropped.
 */
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.SpreadMatrixUtil
{
	internal class SpreadRecord : RefCountedStatusSource, Record, LiveFormatDef, ErgonomicName, TimeZoneOffset
	{
		/// <summary>
		/// Resolved symbol of the current spread record. initSpread skips its work when it sees the
		/// same symbol again, and deinitSpread clears the value so the next init runs in full.
		/// </summary>
		private string myLastInitSpreadSymbol = string.Empty;
		/// <summary>
		/// First chain entry last acted on for forward spreads; it lets chain changes that leave
		/// this entry alone be ignored.
		/// </summary>
		private string myFirstChainItem;

		public SpreadRecord(SpreadRecordCollection parent, Kit baseKit, SymbolName symbol, bool isSnapshot)
		{
			myParent = parent;
			myRecordFacet = baseKit as RecordFacet;
			myInfoFacet = baseKit as SymbolInfoFacet;
			mySymbol = symbol;
			myIsSnapshot = isSnapshot;
			myCalc = new SpreadCalc();
			myAnalyzer = new SpreadNameAnalyzer(symbol);
			// Runs last so every field above is set before the handlers it triggers read them.
			initChain();
		}

		protected override void dispose()
		{
			if (myParent != null)
			{
				// Snapshot records have no parent, so there is nothing to remove for them.
				myParent.Release(this);
				myParent = null;
			}

			deinitChain();
		}

		private SpreadRecordCollection myParent;
		private RecordFacet myRecordFacet;
		private SymbolInfoFacet myInfoFacet;

		private SymbolName mySymbol;

		public SymbolName Symbol
		{
			get { return mySymbol; }
		}

		private bool myIsSnapshot;
		private SpreadCalc myCalc;

		private SpreadNameAnalyzer myAnalyzer;
		private Record mySpread;
		private Record myFut1;
		private Record myFut2;

		private void initChain()
		{
			// With a chain, setup waits until Chain_Changed finds the analyzer ready; the direct
			// call covers a chain that is already ready.
			if (myAnalyzer.Chain != null)
			{
				myAnalyzer.Chain.Changed += Chain_Changed;
				Chain_Changed(myAnalyzer.Chain, null);
			}
			else
				initSpread();
		}

		private void deinitChain()
		{
			deinitSpread();

			if (myAnalyzer != null)
			{
				// Unhooking stops later chain changes from reaching this record.
				if (myAnalyzer.Chain != null)
					myAnalyzer.Chain.Changed -= Chain_Changed;
				myAnalyzer.Dispose();
				myAnalyzer = null;
			}
		}

		private void Chain_Changed(object sender, EventArgs e)
		{
			// Example: for a forward spread whose chain still starts with the same symbol, the
			// handler returns before initSpread; a new first entry triggers it.
			if (!myAnalyzer.IsReady) return;

			if (myAnalyzer.IsFwd)
			{
				string firstSymbol = myAnalyzer.Chain.SpreadAt(0, 0);

				if (firstSymbol == myFirstChainItem)
					return;

				myFirstChainItem = firstSymbol;
			}

			initSpread();
		}

		private void initSpread()
		{
			// An empty calculated symbol means the requested name is used as it is.
			string spreadSymbol = myAnalyzer.CalcSpreadSymbol;

			if (string.IsNullOrEmpty(spreadSymbol))
				spreadSymbol = mySymbol.Decoded;

			// Returns early when the resolved symbol has not changed, so chain updates that keep
			// it leave the live records in place.
			if (myLastInitSpreadSymbol == spreadSymbol) return;

			// deinitSpread clears myLastInitSpreadSymbol, so the new value must be stored after
			// it.
			deinitSpread();
			myLastInitSpreadSymbol = spreadSymbol;

			SymbolName spreadSymName = new SymbolName(spreadSymbol);
			mySpread = myRecordFacet.GetRecordFor(spreadSymName, IsSnapshot);
			// A record of the FS kit asks the server for its data at its first read.
			mySpread.ReadField(StandardRecordFields.LAST);
			// SpreadCalc reads spread values from this record and extra data from the analyzer's
			// info record.
			myCalc.Spread = mySpread;
			myCalc.Info = myAnalyzer.InfoRecord;

			myLiveFormatDef = myInfoFacet.GetFormatDefFor(spreadSymName);
			myErgonomicName = myInfoFacet.GetErgonomicNameFor(spreadSymName);
			myTimeZoneOffset = myInfoFacet.GetTimeZoneOffsetFor(spreadSymName);

			// Handlers are attached before the manual calls below, so a change that arrives after
			// those calls is still seen.
			mySpread.StatusChangedEvent += mySpread_StatusChangedEvent;
			mySpread.FieldsChangedEvent += mySpread_FieldsChangedEvent;
			myLiveFormatDef.FormatDefChanged += myLiveFormatDef_FormatDefChanged;
			myErgonomicName.ErgonomicNameChanged += myErgonomicName_ErgonomicNameChanged;
			myTimeZoneOffset.TimeZoneOffsetChanged += myTimeZoneOffset_TimeZoneOffsetChanged;

			// These calls push the current status, format, name and offset to listeners at once;
			// the status handler also starts the leg records.
			mySpread_StatusChangedEvent(this);
			myLiveFormatDef_FormatDefChanged(this);
			myErgonomicName_ErgonomicNameChanged(this);
			myTimeZoneOffset_TimeZoneOffsetChanged(this);

			// A full field list is sent only when data is already there; otherwise the spread's
			// own FieldsChangedEvent delivers it later.
			if (mySpread.StatusCode == StatusCode.OK)
				mySpread_FieldsChangedEvent(this, mySpread.GetFields());
		}

		private void deinitSpread()
		{
			myLastInitSpreadSymbol = string.Empty;
			// Legs are released first, and each source is unhooked before its reference count is
			// dropped.
			deinitFutures();

			if (mySpread != null)
			{
				mySpread.StatusChangedEvent -= mySpread_StatusChangedEvent;
				mySpread.FieldsChangedEvent -= mySpread_FieldsChangedEvent;
				mySpread.DecrementRefCount();
				mySpread = null;
				myCalc.Spread = null;
			}

			if (myLiveFormatDef != null)
			{
				myLiveFormatDef.FormatDefChanged -= myLiveFormatDef_FormatDefChanged;
				myLiveFormatDef.DecrementRefCount();
				myLiveFormatDef = null;
			}

			if (myErgonomicName != null)
			{
				myErgonomicName.ErgonomicNameChanged -= myErgonomicName_ErgonomicNameChanged;
				myErgonomicName.DecrementRefCount();
				myErgonomicName = null;
			}

			if (myTimeZoneOffset != null)
			{
				myTimeZoneOffset.TimeZoneOffsetChanged -= myTimeZoneOffset_TimeZoneOffsetChanged;
				myTimeZoneOffset.DecrementRefCount();
				myTimeZoneOffset = null;
			}
		}

		private void initFutures()
		{
			// Clears any earlier legs, so each spread status change rebuilds them; they are
			// created only for an OK spread and a valid analyzer.
			deinitFutures();

			if (mySpread == null) return;
			if (mySpread.StatusCode != StatusCode.OK) return;
			if (!myAnalyzer.IsValid) return;

			if (myFut1 == null)
			{
				// Leg records use the same snapshot mode as this record.
				myFut1 = myRecordFacet.GetRecordFor(new SymbolName(myAnalyzer.Fut1), myIsSnapshot);
				myCalc.Fut1 = myFut1;
				myFut1.StatusChangedEvent += myFut_StatusChangedEvent;
				myFut1.FieldsChangedEvent += myFut_FieldsChangedEvent;
			}

			if (myFut2 == null)
			{
				myFut2 = myRecordFacet.GetRecordFor(new SymbolName(myAnalyzer.Fut2), myIsSnapshot);
				myCalc.Fut2 = myFut2;
				myFut2.StatusChangedEvent += myFut_StatusChangedEvent;
				myFut2.FieldsChangedEvent += myFut_FieldsChangedEvent;
			}
		}

		private void deinitFutures()
		{
			if (myFut1 != null)
			{
				myCalc.Fut1 = null;
				myFut1.StatusChangedEvent -= myFut_StatusChangedEvent;
				myFut1.FieldsChangedEvent -= myFut_FieldsChangedEvent;
				myFut1.DecrementRefCount();
				myFut1 = null;
			}

			if (myFut2 != null)
			{
				myCalc.Fut2 = null;
				myFut2.StatusChangedEvent -= myFut_StatusChangedEvent;
				myFut2.FieldsChangedEvent -= myFut_FieldsChangedEvent;
				myFut2.DecrementRefCount();
				myFut2 = null;
			}
		}


		#region TimeZoneOffset

		private void myTimeZoneOffset_TimeZoneOffsetChanged(TimeZoneOffset timeZoneOffset)
		{
			if (myTimeZoneOffsetChanged != null)
				myTimeZoneOffsetChanged(this);
		}

		private TimeZoneOffsetChanged myTimeZoneOffsetChanged;
		private TimeZoneOffset myTimeZoneOffset;

		#endregion

		#region Name

		private void myErgonomicName_ErgonomicNameChanged(ErgonomicName n)
		{
			if (myErgonomicNameChanged != null)
				myErgonomicNameChanged(this);
		}

		private ErgonomicNameChanged myErgonomicNameChanged;
		private ErgonomicName myErgonomicName;

		#endregion

		#region FormatDef

		private void myLiveFormatDef_FormatDefChanged(LiveFormatDef d)
		{
			if (myFormatDefChanged != null)
				myFormatDefChanged(this);
		}

		private FormatDefChanged myFormatDefChanged;
		private LiveFormatDef myLiveFormatDef;

		#endregion

		#region Futures events

		/// <summary>
		/// Only PREV_SETTLE or NEW_SETTLE changes on a leg matter; other leg field changes are
		/// ignored.
		/// </summary>
		private void myFut_FieldsChangedEvent(Record record, RecordField[] changedFields)
		{
			bool found = false;

			foreach (RecordField field in changedFields)
			{
				if (field == StandardRecordFields.PREV_SETTLE || field == StandardRecordFields.NEW_SETTLE)
				{
					found = true;
					break;
				}
			}

			if (found)
			{
				// All three settle fields are reported as changed on this record, whichever leg
				// changed.
				fireFieldsChanged(StandardRecordFields.PREV_SETTLE, StandardRecordFields.NEW_SETTLE, StandardRecordFields.SETTLE_CHANGE);
			}
		}

		private void myFut_StatusChangedEvent(StatusSource source)
		{
			// A leg status change reports the same three fields, since values read from that leg
			// may now differ.
			fireFieldsChanged(StandardRecordFields.PREV_SETTLE, StandardRecordFields.NEW_SETTLE, StandardRecordFields.SETTLE_CHANGE);
		}

		private void mySpread_FieldsChangedEvent(Record record, RecordField[] changedFields)
		{
			fireFieldsChanged(changedFields);
		}

		private void mySpread_StatusChangedEvent(StatusSource source)
		{
			// This record's status mirrors the spread record's; leg statuses do not feed into it.
			SetStatus(mySpread.StatusCode, mySpread.StatusDescription);
			initFutures();
		}

		#endregion

		#region FieldsChanged

		private FieldsChangedDelegate myFieldsChanged;

		private void fireFieldsChanged()
		{
			fireFieldsChanged(mySpread.GetFields());
		}

		private void fireFieldsChanged(params RecordField[] chgFields)
		{
			if (myFieldsChanged != null)
				myFieldsChanged(this, chgFields);
		}

		#endregion

		#region Record

		public RecordField[] GetFields()
		{
			if (mySpread != null)
				return mySpread.GetFields();

			// Empty until a spread record exists.
			return new RecordField[] { };
		}

		public object ReadField(RecordField field)
		{
			// SYMBOL gives the requested spread name, not the resolved symbol of the underlying
			// record.
			if (field == StandardRecordFields.SYMBOL)
				return mySymbol;

			if (field == SpreadRecordFields.SPREAD_LEG_1)
				return myAnalyzer.Fut1;

			if (field == SpreadRecordFields.SPREAD_LEG_2)
				return myAnalyzer.Fut2;

			if (field == SpreadRecordFields.SPREAD_MY_1)
				return myAnalyzer.CalcMY1;

			if (field == SpreadRecordFields.SPREAD_MY_2)
				return myAnalyzer.CalcMY2;

			// Any other field is answered by SpreadCalc from the spread, info and leg records it
			// holds.
			return myCalc.ReadField(field);
		}

		public event FieldsChangedDelegate FieldsChangedEvent 
		{
			add { myFieldsChanged += value; }
			remove { myFieldsChanged -= value; }
		}

		public bool Initialized
		{
			get
			{
				// False until initSpread has obtained a spread record.
				if (mySpread == null)
					return false;

				return mySpread.Initialized;
			}
		}

		public bool IsSnapshot
		{
			get { return myIsSnapshot; }
			set
			{
				// Only a real change is passed on to the spread and leg records.
				if (myIsSnapshot == value) return;

				myIsSnapshot = value;

				if (mySpread != null)
					mySpread.IsSnapshot = myIsSnapshot;

				if (myFut1 != null)
					myFut1.IsSnapshot = myIsSnapshot;

				if (myFut2 != null)
					myFut2.IsSnapshot = myIsSnapshot;
			}
		}

		public void Refresh()
		{
			if (mySpread != null)
				mySpread.Refresh();

			if (myFut1 != null)
				myFut1.Refresh();

			if (myFut2 != null)
				myFut2.Refresh();
		}

		#endregion

		#region TimeZoneOffset members

		public TimeSpan GetOffsetFromUTC(DateTime t)
		{
			// Without an offset source, the offset is zero.
			if (myTimeZoneOffset == null)
				return new TimeSpan();

			return myTimeZoneOffset.GetOffsetFromUTC(t);
		}

		public event TimeZoneOffsetChanged TimeZoneOffsetChanged
		{
			add { myTimeZoneOffsetChanged += value; }
			remove { myTimeZoneOffsetChanged -= value; }
		}

		#endregion

		public string ShortName
		{
			get
			{
				// Falls back to the normalized symbol until a name source exists.
				if (myErgonomicName == null)
					return mySymbol.Normalized;

				return myErgonomicName.ShortName;
			}
		}

		public string LongName
		{
			get
			{
				if (myErgonomicName == null)
					return mySymbol.Normalized;

				return myErgonomicName.LongName;
			}
		}

		public event ErgonomicNameChanged ErgonomicNameChanged
		{
			add { myErgonomicNameChanged += value; }
			remove { myErgonomicNameChanged -= value; }
		}

		static private FormatDefinition ourDefaultFormatDefinition =
			new FormatDefinition(PriceFormatType.Fractional32, 2, 1, 1, 1);

		public FormatDefinition FormatDef
		{
			get
			{
				// Falls back to a shared default definition until a format source exists.
				if (myLiveFormatDef == null)
					return ourDefaultFormatDefinition;

				return myLiveFormatDef.FormatDef;
			}
		}

		public event FormatDefChanged FormatDefChanged
		{
			add { myFormatDefChanged += value; }
			remove { myFormatDefChanged -= value; }
		}
	}
}
