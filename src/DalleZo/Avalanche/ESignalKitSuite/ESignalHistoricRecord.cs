/*
 * Exposes one historical price bar from a bar-set subscription as a Record, answering field reads
 * from cached open, high, low, close, volume, open-interest and bar-time values. Reads return
 * undefined values until myInitialized is set, and the close-only flag picks which close figure
 * feeds LAST, RECENT and the high and low bounds. Change notifications are moved onto the
 * message-queue posting thread by reposting themselves there. Disconnect, dispose and
 * OnUnsubscribeFromBarsetLater each unsubscribe the listener from the bar set through Module1 and
 * release the listener, then clear the pointers, so a repeated call skips the release.
 */
using System;
using System.Runtime.InteropServices;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.ESignalKitSuite
{
	/// <summary>
	/// Description of HistoricRecord.
	/// </summary>
	public partial class ESignalHistoricRecord : RefCountedStatusSource, Record
	{
		private SymbolName mySymbol;
		
		private DateTime myDateTime;
		
		private TimeSeriesSuite.Aggregation myAggregation;
		
		/// <summary>
		/// Native listener and bar set; both are null while unsubscribed, and the release paths
		/// test them before calling into Module1.
		/// </summary>
		unsafe private MyBarSetListener * myBarSetListener;
		
		unsafe private IBarSet * myBarSet;
		
		private double myOpen;
		
		private double myHigh;
		
		private double myLow;
		
		/// <summary>
		/// Close figure used when myUseCloseOnly is false; myClose is used when it is true.
		/// </summary>
		private double mySettlementOrClose;
		
		private double myClose;
		
		private long myVolume;
		
		private int myOpenInterest;
		
		unsafe private EManager * myEManager;
		
		/// <summary>
		/// Set by SetUseCloseOnly; chooses between myClose and mySettlementOrClose in ReadField.
		/// </summary>
		private bool myUseCloseOnly;
		
		private bool myExactTime;
		
		private bool myRealTime;
		
		/// <summary>
		/// Until set, ReadField returns undefined values and SetUseCloseOnly raises no event.
		/// </summary>
		private bool myInitialized;
		
		/// <summary>
		/// Unsubscribes and frees the listener only when both the bar set and manager pointers are
		/// set; any exception from the native calls is dropped, and if the unsubscribe throws, the
		/// pointers keep their values.
		/// </summary>
		public unsafe void Disconnect() 
		{
			if (( myBarSet != (IBarSet *)0) && (myEManager !=  (EManager *)0))
			{
				try 
				{
					Module1.UnsubscribeBarSet(myEManager, myBarSet, (IBarListener *)myBarSetListener);
					// Cleared before the listener is freed so a later call does not unsubscribe
					// the same bar set again.
					myBarSet = (IBarSet *)0;
					MyBarSetListener * myBarSetListener1 = myBarSetListener;
					if (myBarSetListener1 != null)
					{
						Module1.DisposeBarSetHistoric(myBarSetListener1, 1);
					}
					myBarSetListener = (MyBarSetListener *)0;
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Raises the event directly on the calling thread with all eight fields, because LAST,
		/// RECENT, HIGH and LOW all depend on the flag; FireFieldsChanged is the variant that moves
		/// to the posting thread.
		/// </summary>
		public void SetUseCloseOnly(bool val)
		{
			myUseCloseOnly = val;
			if (myInitialized && (FieldsChangedEvent!= null)) FieldsChangedEvent(this, GetFields());
		}

		public SymbolName SymbolName {
			get{ return mySymbol;}
		}
		
		public DateTime DateTime
		{
			get{return myDateTime;}
		}
		
		public TimeSeriesSuite.Aggregation Aggregation
		{
			get{return myAggregation;}
		}
		
		/// <summary>
		/// Unlike Disconnect, the listener is released even when no bar set or manager is held, by
		/// freeing the handle inside the listener and deleting it rather than through
		/// DisposeBarSetHistoric; an unsubscribe failure is dropped.
		/// </summary>
		public unsafe void OnUnsubscribeFromBarsetLater() 
		{
			if ((myBarSet != (IBarSet *)0)&& (myEManager != (EManager *)0))
			{
				try 
				{
					MyBarSetListener * v = myBarSetListener;
					Module1.UnsubscribeBarSet(myEManager, myBarSet, (IBarListener *)v);
				}
				catch (Exception)
				{
				}
			}
			myBarSet = (IBarSet *)0;
			MyBarSetListener * myBarSetListener1 = myBarSetListener;
			if (myBarSetListener1 != (MyBarSetListener *)0)
			{
				Module1.FreeHistoricRecordHandle((HistoricRecordHandle *)((byte *)myBarSetListener1 + 4));
				Module1.delete((void *)myBarSetListener1);
				myBarSetListener = (MyBarSetListener *)0;
			}
		}
		
		/// <summary>
		/// Off the posting thread the method queues itself and returns, so the status change and
		/// the event always happen on the posting thread.
		/// </summary>
		public void FireFieldsAndStatusChanged() 
		{
			if (DalleZo.Utility.MessageQueuePoster.IsPostingThread)
			{
				base.SetStatus(StatusCode.OK, new DalleZo.Avalanche.Utility.SimpleStatusDescription("Ok"));
				if (FieldsChangedEvent!= null) FieldsChangedEvent(this, GetFields());
			}
			else 
			{
				DalleZo.Utility.MessageQueuePoster.Post(new DalleZo.Utility.VoidFunction(FireFieldsAndStatusChanged));
			}
		}
		
		/// <summary>
		/// The event is raised with this record as sender; r is only carried along when the call is
		/// reposted.
		/// </summary>
		public void FireFieldsChanged(Record r, RecordField[] fields) 
		{
			if (DalleZo.Utility.MessageQueuePoster.IsPostingThread)
			{
				if (FieldsChangedEvent!= null) FieldsChangedEvent(this, fields);
			}
			else 
			{
				DalleZo.Utility.MessageQueuePoster.Post(new FieldsChangedDelegate(FireFieldsChanged), new object[] {r, fields});
			}
		}
		
		/// <summary>
		/// A new array is built on each call, so callers may keep or alter it.
		/// </summary>
		public override RecordField[] GetFields() 
		{
			RecordField[] v = new RecordField[8];
			v[0] = StandardRecordFields.OPEN;
			v[1] = StandardRecordFields.HIGH;
			v[2] = StandardRecordFields.LOW;
			v[3] = StandardRecordFields.LAST;
			v[4] = StandardRecordFields.RECENT;
			v[5] = StandardRecordFields.VOLUME;
			v[6] = StandardRecordFields.OPEN_INT;
			v[7] = StandardRecordFields.BAR_TIME;
			return v;
		}
		
		/// <summary>
		/// Fields are matched by reference identity against the StandardRecordFields instances; an
		/// unknown field, or any field before initialization, yields the undefined value for its
		/// type.
		/// </summary>
		public override object ReadField(RecordField field) 
		{
			if (!myInitialized)
			{
				return Value.GetUndefinedFor(field.FieldType);
			}
			else if ((object)field != (object)StandardRecordFields.LAST)
			{
				if ((object)field != (object)StandardRecordFields.RECENT)
				{
					if ((object)field != (object)StandardRecordFields.OPEN)
					{
						// HIGH is the largest of high, open and the chosen close: with open 10,
						// high 9.5 and close 11, the first step gives 10 and the close raises it
						// to 11.
						if ((object)field == (object)StandardRecordFields.HIGH)
						{
							double high;
							if (myHigh < myOpen)
							{
								high = myOpen;
							}
							else
							{
								high = myHigh;
							}
							double highValue = high;
							if (!myUseCloseOnly)
							{
								if (high >= mySettlementOrClose)
								{
									return new Price(highValue);
								}
								else
								{
									highValue = mySettlementOrClose;
									return new Price(highValue);
								}
							}
							else
							{
								if (high >= myClose)
								{
									return new Price(highValue);
								}
								else
								{
									highValue = myClose;
									return new Price(highValue);
								}
							}
						}
						else
						{
							// LOW mirrors HIGH with the smallest of low, open and the chosen
							// close: low 8, open 9 and close 7.5 give 8 after the first step, then
							// 7.5.
							if ((object)field == (object)StandardRecordFields.LOW)
							{
								double low;
								if (myLow > myOpen)
								{
									low = myOpen;
								}
								else
								{
									low = myLow;
								}
								double lowValue = low;
								if (!myUseCloseOnly)
								{
									if (low <= mySettlementOrClose)
									{
										return new Price(lowValue);
									}
									else
									{
										lowValue = mySettlementOrClose;
										return new Price(lowValue);
									}
								}
								else
								{
									if (low <= myClose)
									{
										return new Price(lowValue);
									}
									else
									{
										lowValue = myClose;
										return new Price(lowValue);
									}
								}
							}
							else
							{
								if ((object)field == (object)StandardRecordFields.VOLUME)
								{
									return myVolume;
								}
								else
								{
									if ((object)field != (object)StandardRecordFields.OPEN_INT)
									{
										if ((object)field == (object)StandardRecordFields.BAR_TIME)
										{
											return myDateTime;
										}
										else
										{
											return Value.GetUndefinedFor(field.FieldType);
										}
									}
									else
									{
										return myOpenInterest;
									}
								}
							}
						}
					}
					else
					{
						return new Price(myOpen);
					}
				}
				else
				{
					// RECENT and LAST give the same price, the close picked by myUseCloseOnly.
					double close;
					if (!myUseCloseOnly)
					{
						close = mySettlementOrClose;
					}
					else
					{
						close = myClose;
					}
					return new Price(close);
				}
			}
			else
			{
				double close1;
				if (!myUseCloseOnly)
				{
					close1 = mySettlementOrClose;
				}
				else
				{
					close1 = myClose;
				}
				return new Price(close1);
			}
		}
		
		public override bool Initialized
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get{ return myInitialized;}
		}
		
		/// <summary>
		/// Always reports that the record is not a snapshot; assignments are ignored.
		/// </summary>
		public override bool IsSnapshot
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get{ return false;}
			[param: MarshalAs(UnmanagedType.U1)]
			set{ }
		}
		
		public override void Refresh() 
		{
		}
		
		public event EventHandler Disposing;
		
		public override event FieldsChangedDelegate FieldsChangedEvent;
		
		/// <summary>
		/// Performs the same release as Disconnect, then raises Disposing whether or not anything
		/// was released.
		/// </summary>
		protected override unsafe void dispose() 
		{
			if ((myBarSet!= (IBarSet *)0) && (myEManager != (EManager *)0))
			{
				try 
				{
					Module1.UnsubscribeBarSet(myEManager, myBarSet, (IBarListener *)myBarSetListener);
					myBarSet = (IBarSet *)0;
					MyBarSetListener * v = myBarSetListener;
					if (v != null)
					{
						Module1.DisposeBarSetHistoric(v, 1);
					}
					myBarSetListener = (MyBarSetListener *)0;
				}
				catch (Exception)
				{
				}
			}
			
			if (Disposing != null)
			{
				Disposing(this, new EventArgs());
			}
		}
		
		/// <summary>
		/// Seconds since 1970-01-01 with the fraction truncated and DateTime.Kind ignored:
		/// 1970-01-02 00:00:30 gives 86430.
		/// </summary>
		private int ToTimeT(DateTime t)
		{
			DateTime time = new DateTime(1970, 1, 1);
			TimeSpan diff = t - time;
			return (int)diff.TotalSeconds;
		}

	}
}
