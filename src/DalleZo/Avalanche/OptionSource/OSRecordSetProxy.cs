using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using System.Collections.Generic;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A proxy class similar to OSRecordSet to wrap it, and facilitate replacing the RecordSet without the linked external objects, e.g., the calculation thread or the user interface objects
	/// </summary>
	public class OSRecordSetProxy : IOSRecordSet
	{
		/// <summary>
		/// Subscribers attach to these proxy-held delegates, not to the inner set, so their
		/// subscriptions survive every replacement of the record set.
		/// </summary>
		private OSRecordSetEventHandler myStructureChanged;
		private OSRecordSetEventHandler myDataChanged;
		private OSRecordSetEventHandler myPositionQuantityChanged;

		private IOSRecordSet myRecordSet;
		/// <summary>
		/// When true, the inner set is disposed whenever it is replaced or the proxy is disposed.
		/// </summary>
		private bool myOwnsRecordSet;
		/// <summary>
		/// Create default proxy that holds nothing
		/// </summary>
		public OSRecordSetProxy()
		{
			// With nothing held yet, this returns immediately and raises no events.
			SetInnerRecordSet(null,false);
		}

		/// <summary>
		/// Create a proxy on a specified record set and specify if we own it and should dispose it when being disposed or when we replace it
		/// </summary>
		/// <param name="recordSet"></param>
		/// <param name="ownsRecordSet"></param>
		public OSRecordSetProxy(IOSRecordSet recordSet,bool ownsRecordSet)
		{
			SetInnerRecordSet(recordSet,ownsRecordSet);
		}

		/// <summary>
		/// Dispose the proxy - including the associated recordset is it is ours to dispose
		/// </summary>
		public void Dispose()
		{
			// After this the proxy holds nothing. Members that forward without a null check will
			// throw until another set is assigned.
			SetInnerRecordSet(null,false);
		}

		/// <summary>
		/// The underlying record set this class proxies, or null if none assigned
		/// </summary>
		public IOSRecordSet InnerRecordSet
		{
			get
			{
				return myRecordSet;
			}
		}

		/// <summary>
		/// Set a new underlying recordset, possibly null for none.  Also specify if we own it and should dispose it vhen we release it
		/// </summary>
		/// <param name="recordSet"></param>
		/// <param name="ownsRecordSet"></param>
		public void SetInnerRecordSet(IOSRecordSet recordSet,bool ownsRecordSet)
		{
			// Returning early on the same instance means the ownership flag is not updated and no
			// change events are raised.
			if(myRecordSet==recordSet)
				return;

			if(myRecordSet!=null)
			{
				// Unlinking comes before Dispose so events the old set raises while being disposed
				// are not forwarded to subscribers.
				unlinkEvents();
				if(myOwnsRecordSet)
					myRecordSet.Dispose();
				myRecordSet = null;
			}

			myRecordSet = recordSet;
			// The flag is stored even when recordSet is null, where it has no effect until the
			// next set is assigned.
			myOwnsRecordSet = ownsRecordSet;

			if(myRecordSet!=null)
			{
				// Events are linked before the notifications so any change the new set raises from
				// then on is also forwarded.
				linkEvents();
				// The replacement is announced to subscribers as a structure, data and position
				// change, in that order, so screens re-read everything from the new set. Switching
				// to null raises none of these events.
				myRecordSet_StructureChanged(this);
				myRecordSet_DataChanged(this);
				myRecordSet_PositionQuantityChangedEvent(this);
			}
		}

		/// <summary>
		/// Get a named group of values (e.g. strategy settings, or page customisations) for saving
		/// </summary>
		/// <param name="nvsName"></param>
		/// <returns></returns>
		public DalleZo.Utility.Serialization.NamedValues GetValues(string nvsName)
		{
			// No null check, so this throws when no inner set is held. The same applies to every
			// member that forwards directly to myRecordSet.
			return myRecordSet.GetValues(nvsName);
		}

		/// <summary>
		/// Set a named group of values (e.g. strategy settings, or page customisations) after loading
		/// </summary>
		/// <param name="nvs"></param>
		public void SetValues(DalleZo.Utility.Serialization.NamedValues nvs)
		{
			myRecordSet.SetValues(nvs);
		}

		/// <summary>
		/// Change the OSOption records we have access to
		/// </summary>
		/// <param name="osOptions"></param>
		public void UpdateOSOptions(OSOptions osOptions)
		{
			// Silently ignored when no inner set is held.
			if(myRecordSet != null)
				myRecordSet.UpdateOSOptions(osOptions);
		}

		/// <summary>
		/// Retrieve if recordset has data available
		/// </summary>
		public bool IsReady
		{ get { return myRecordSet!=null && myRecordSet.IsReady; } }

		/// <summary>
		/// Test if processing has any errors
		/// </summary>
		public bool IsError
		{ get { if(myRecordSet==null) return true; return myRecordSet.IsError; } }

		/// <summary>
		/// Description of any processing errors
		/// </summary>
		public string ErrorText
		{ get { if(myRecordSet==null) return ""; return myRecordSet.ErrorText; } }

		/// <summary>
		/// Current search query
		/// </summary>
		public string SrchQry
		{ get { if(myRecordSet==null) return ""; return myRecordSet.SrchQry; } }

		/// <summary>
		/// Option search, if available
		/// </summary>
		public OSOptionChainSearch Search
		{ get { if(myRecordSet==null) return null; return myRecordSet.Search; } }

		/// <summary>
		/// Option strike selection, around ATM and/or around the base/reference strikes, or all strikes off the chain
		/// </summary>
		public OSOptionSelectionMode OptionSelectionMode
		{
			// Unlike the count and record properties, these settings are not guarded and throw
			// when no inner set is held.
			get { return myRecordSet.OptionSelectionMode; }
			set { myRecordSet.OptionSelectionMode=value; }
		}

		/// <summary>
		/// The proposed (in case position are not taken account) maximum number of strikes that will be returned
		/// </summary>
		public int MaxStrikes
		{
			get { return myRecordSet.MaxStrikes; }
			set { myRecordSet.MaxStrikes=value; }
		}

		/// <summary>
		/// Flag to require all strikes to be returned from search
		/// </summary>
		public bool AllStrikes
		{
			get { return myRecordSet.AllStrikes; }
			set { myRecordSet.AllStrikes=value; }
		}

		/// <summary>
		/// Flag to filter out lines with zero quantity position
		/// </summary>
		public bool HideZeroQtyLines
		{
			get { return myRecordSet.HideZeroQtyLines; }
			set { myRecordSet.HideZeroQtyLines=value; }
		}

		/// <summary>
		/// Count of underlyings that are returned
		/// </summary>
		public int UnderCnt
		{
			// Counts report 0 when empty, while the record and array properties below report null
			// rather than empty arrays.
			get { if(myRecordSet!=null) return myRecordSet.UnderCnt; return 0; }
		}

		/// <summary>
		/// Count of options that are returned
		/// </summary>
		public int RecordCnt
		{
			get { if(myRecordSet!=null) return myRecordSet.RecordCnt; return 0; }
		}

		/// <summary>
		/// First underlying for Old Style Option Chains (non-Futures-Options chain)
		/// </summary>
		public OSFuturesRecord FirstUnderlier
		{
			get { if(myRecordSet!=null) return myRecordSet.FirstUnderlier; return null; }
		}

		/// <summary>
		/// All underlyings.  There will be just one underlying for Old Style Option Chains (non-Futures-Options chain)
		/// </summary>
		public OSFuturesRecord[] AllUnderliers
		{
			// Null, not an empty array, when no inner set is held.
			get { if(myRecordSet!=null) return myRecordSet.AllUnderliers; return null; }
		}

		/// <summary>
		/// First option, or null if there are no options
		/// </summary>
		public OSOptionRecord FirstOption
		{
			get { if(myRecordSet!=null) return myRecordSet.FirstOption; return null; }
		}

		/// <summary>
		/// All options, within number limits
		/// </summary>
		public OSOptionRecord[] AllOptions
		{
			get { if(myRecordSet!=null) return myRecordSet.AllOptions; return null; }
		}

		/// <summary>
		/// List of all records.  These items may be either OSFuturesRecord or OSOptionRecord
		/// </summary>
		public IOSRecord[] Records
		{
			get { if(myRecordSet!=null) return myRecordSet.Records; return null; }
		}

		/// <summary>
		/// The total record for whole chain, if available.  Otherwise null
		/// </summary>
		public OSTotalRecord TotalRecord
		{
			get { if(myRecordSet!=null) return myRecordSet.TotalRecord; return null; }
		}

		/// <summary>
		/// Get the data field information for lead record
		/// </summary>
		/// <param name="fldName"></param>
		/// <returns></returns>
		public DalleZo.Avalanche.RecordSuite.RecordField GetField(string fldName)
		{
			return myRecordSet.GetField(fldName);
		}


		/// <summary>
		/// Find the index of a record, or -1 if it's not found
		/// </summary>
		/// <param name="record"></param>
		/// <returns></returns>
		public int RecordIndex(IOSRecord record)
		{
			return myRecordSet.RecordIndex(record);
		}

		/// <summary>
		/// Insert a line with a futures record in it, at a specified index, or at the end if index is out of range
		/// </summary>
		/// <param name="recordIndex"></param>
		/// <param name="symbol"></param>
		public void InsertFutures(int recordIndex,string symbol)
		{
			myRecordSet.InsertFutures(recordIndex,symbol);
		}

		/// <summary>
		/// Insert a line with a option record in it, at a specified index, or at the end if index is out of range
		/// </summary>
		/// <param name="recordIndex"></param>
		/// <param name="underSym"></param>
		/// <param name="optionSym"></param>
		/// <returns></returns>
		public int InsertOption(int recordIndex,string underSym,string optionSym)
		{
			return myRecordSet.InsertOption(recordIndex,underSym,optionSym);
		}
		
		/// <summary>
		/// Create a new, empty record
		/// </summary>
		/// <param name="recordIndex"></param>
		public void InsertEmpty(int recordIndex)
		{
			myRecordSet.InsertEmpty(recordIndex);
		}

		/// <summary>
		/// Remove a record
		/// </summary>
		/// <param name="record"></param>
		public void RemoveRecord(IOSRecord record)
		{
			myRecordSet.RemoveRecord(record);
		}

		/// <summary>
		/// Clone a record, e.g. to change its option, and incorporate it into the recordlist above the copied record
		/// </summary>
		/// <param name="srcIndex"></param>
		/// <returns></returns>
		public int CloneRecord(int srcIndex)
		{
			return myRecordSet.CloneRecord(srcIndex);
		}

		/// <summary>
		/// Block the RecordSet from firing events
		/// </summary>
		public void BlockEvents()
		{
			// The block lives on the current inner set, not on the proxy, so it does not carry
			// over to a replacement set.
			myRecordSet.BlockEvents();
		}

		/// <summary>
		/// Unblock the RecordSet to fire events, and optionally fire an event to represent all changes locked away in the block
		/// </summary>
		/// <param name="fireEvents"></param>
		public void UnblockEvents(bool fireEvents)
		{
			myRecordSet.UnblockEvents(fireEvents);
		}

		/// <summary>
		/// Find out if recordset is blocked from firing events
		/// </summary>
		public bool EventsBlocked
		{ get { return myRecordSet.EventsBlocked; } }

		/// <summary>
		/// Options available from the underlying.  These will only tell you what can be matched, e.g. limited by the number of strikes searched for.
		/// Also note, on a custom chain the all-option interpretation may mean you need to check more than just this recordset, due to deliverable matching.
		/// </summary>
		public SearchedOption[] ValidOptions
		{ get { return myRecordSet.ValidOptions; } }

		/// <summary>
		/// Retrieve all option symbols that can ever be considered
		/// </summary>
		public string[] ValidOptionSymbolNames
		{ get { return myRecordSet.ValidOptionSymbolNames; } }

		/// <summary>
		/// Query if all the quantities are zero - which suggests likely invalid data
		/// </summary>
		public bool IsZeroQuantity
		{ get { return myRecordSet.IsZeroQuantity; } }

		/// <summary>
		/// Event fired when the structure of the underlying chain has changed - e.g. a new strike was added
		/// The indexes for the chain source and the queried (chain symbol)  may have changed or become invalid
		/// </summary>
		public event OSRecordSetEventHandler StructureChanged
		{
			// Only the proxy's own delegate changes here; nothing is attached to the inner set, so
			// no re-subscription is needed after a swap.
			add { myStructureChanged += value; }
			remove { myStructureChanged -= value; }
		}

		/// <summary>
		/// Event fired when data in the underlying chain has changed
		/// </summary>
		public event OSRecordSetEventHandler DataChanged
		{
			add { myDataChanged += value; }
			remove { myDataChanged -= value; }
		}

		/// <summary>
		/// Event fired when position quantities in the underlying chain have changed
		/// </summary>
		public event OSRecordSetEventHandler PositionQuantityChangedEvent
		{
			add { myPositionQuantityChanged += value; }
			remove { myPositionQuantityChanged -= value; }
		}

		/// <summary>
		/// Access to the interval between option strikes
		/// </summary>
		public double StrikeInterval
		{ get { return myRecordSet.StrikeInterval; } }

		/// <summary>
		///	Value of a "Mid" volatility at the center of the current markets - which may be interpolated, or projected across a reasonable span
		/// </summary>
		public double MidVolatility
		{ get { return myRecordSet.MidVolatility; } }

		/// <summary>
		/// The minimum number of days to any option expiry
		/// </summary>
		public int AnyOptionDTE
		{ get { return myRecordSet.AnyOptionDTE; } }

		/// <summary>
		/// The minimum strike found in reading
		/// </summary>
		public double MinStrike
		{ get { return myRecordSet.MinStrike; } }

		/// <summary>
		/// The maximum strike found in reading
		/// </summary>
		public double MaxStrike
		{ get { return myRecordSet.MaxStrike; } }

		/// <summary>
		/// Get an array of INSERT_IDs for the current record order
		/// </summary>
		public long[] GetRecordOrder()
		{
			return myRecordSet.GetRecordOrder();
		}


		/// <summary>
		/// Assign an order to the records, identified by an array of INSERT_IDs
		/// </summary>
		public void SetRecordOrder(long[] recordIds)
		{
			myRecordSet.SetRecordOrder(recordIds);
		}


		/// <summary>
		/// Test if records are in a specified order, identified by an array of INSERT_IDs
		/// </summary>
		public bool IsRecordOrder(long[] recordIds)
		{
			return myRecordSet.IsRecordOrder(recordIds);
		}

		/// <summary>
		/// Returns object interface that provided the data
		/// </summary>
		public OSInstrumentSource RecordSource { get { return myRecordSet.RecordSource; } }

		private void linkEvents()
		{
			// The null guard lets SetInnerRecordSet call these without checking, though it only
			// calls them with a set present.
			if(myRecordSet!=null)
			{
				myRecordSet.StructureChanged += myRecordSet_StructureChanged;
				myRecordSet.DataChanged += myRecordSet_DataChanged;
				myRecordSet.PositionQuantityChangedEvent += myRecordSet_PositionQuantityChangedEvent;
			}
		}
		private void unlinkEvents()
		{
			if(myRecordSet!=null)
			{
				myRecordSet.StructureChanged -= myRecordSet_StructureChanged;
				myRecordSet.DataChanged -= myRecordSet_DataChanged;
				myRecordSet.PositionQuantityChangedEvent -= myRecordSet_PositionQuantityChangedEvent;
			}
		}
		/// <summary>
		/// The inner source argument is ignored and the proxy is passed as sender, so subscribers
		/// only ever see the proxy object.
		/// </summary>
		private void myRecordSet_StructureChanged(IOSRecordSet source)
		{
			if(myStructureChanged!=null)
				myStructureChanged(this);
		}
		private void myRecordSet_DataChanged(IOSRecordSet source)
		{
			if(myDataChanged!=null)
				myDataChanged(this);
		}
		private void myRecordSet_PositionQuantityChangedEvent(IOSRecordSet source)
		{
			if(myPositionQuantityChanged!=null)
				myPositionQuantityChanged(this);
		}

		/// <summary>
		/// Status of calculations user valuation date, or "False" as default.
		/// If disabled then
		/// Use <see cref="DalleZo.Avalanche.DataInspectionInterface.LoginInfo.CurrentValuationDate"/> or just system clock otherwise.
		/// </summary>
		public bool IsUserValuationDate
		{
			get
			{
				// With no inner set, the valuation date is treated as not user-supplied.
				if (myRecordSet == null) 
					return false;
				return myRecordSet.IsUserValuationDate;
			}
		}

		/// <summary>
		/// Gets or sets current user calculation date.
		/// </summary>
		public Date UserValuationDate
		{
			get
			{
				// Value.UndefinedDate stands in for "no date" when nothing is held.
				if (myRecordSet == null)
					return Value.UndefinedDate;
				return myRecordSet.UserValuationDate;
			}
			set
			{
				// A value set while empty is dropped, not kept for the next assigned set.
				if (myRecordSet != null)
					myRecordSet.UserValuationDate = value;
			}
		}

		/// <summary>
		/// Find the first put below a specified value
		/// </summary>
		/// <param name="price"></param>
		/// <param name="startPut"></param>
		/// <returns></returns>
		public string FindFirstPutSymbolBelow(double price,string startPut="")
		{
			// Null when empty, which callers must treat separately from a search that finds
			// nothing.
			if (myRecordSet == null) 
				return null;
			return myRecordSet.FindFirstPutSymbolBelow(price, startPut);
		}

		/// <summary>
		/// Find the first call above a specified value
		/// </summary>
		/// <param name="price"></param>
		/// <param name="startCall"></param>
		/// <returns></returns>
		public string FindFirstCallSymbolAbove(double price,string startCall="")
		{
			if (myRecordSet == null) 
				return null;
			return myRecordSet.FindFirstCallSymbolAbove(price, startCall);
		}
	}
}
