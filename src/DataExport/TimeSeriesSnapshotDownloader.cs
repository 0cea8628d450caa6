/*
 * Downloads time-series snapshots for a list of symbols, either all at once or one after another.
 * Start resets any earlier run, allocates one slot per symbol and requests snapshots. Every
 * snapshot's completion passes through one handler, which counts it, raises SnapshotCompleted and,
 * in serialized mode, requests the next symbol. Cancel unsubscribes and disposes each pending
 * snapshot. RangeInfo chooses between a date range and a trailing record count.
 */
using System;
using System.Threading;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;

using DalleZo.Avalanche.TimeSeriesSuite;

namespace DataExport
{
	#region TimeSeriesSnapshotDownloader
	internal class
	TimeSeriesSnapshotDownloader {
		internal
		TimeSeriesSnapshotDownloader(TimeSeriesSnapshotFacet tssFacet) {
			myTSSFacet = tssFacet;
			mySnapshots= null;
		}

		internal int
		TSSTotal {
			get {
				return mySymbolNames == null ? 0 : mySymbolNames.Length;
			}
		}
		internal bool
		IsBusy {
			get {
				return mySnapshots == null ? false : myCompletedCount < TSSTotal;
			}
		}
		
		internal void
		Start(string[] symbolNames, Aggregation agg, RangeInfo rangeInfo, bool serialize) {
			Cancel();
			myIsSerialized= serialize;
			mySymbolNames= symbolNames;
			myAggregation= agg;
			myRangeInfo= rangeInfo;
			mySnapshots= new TimeSeriesSnapshot[symbolNames.Length];
			if(myIsSerialized){
				// Serialized mode requests only the first symbol here; the rest are chained from
				// the completion handler.
				InitSnapshot(0, false);
			} else {
				for(int i= 0; i < mySnapshots.Length; i++){InitSnapshot(i, false);}
			}
		}
		private void
		InitSnapshot(int index, bool delayed) {
			if(delayed){Thread.Sleep(1000);}
			SymbolName symbol= new SymbolName(mySymbolNames[index]);
			if(myRangeInfo.IsDateRange){
				// The end date is pushed one day later, so a range whose FromDate equals ToDate
				// asks for that day up to the next one.
				mySnapshots[index]= myTSSFacet.GetRange(
					symbol, myAggregation,
					myRangeInfo.FromDate, myRangeInfo.ToDate.AddDays(1));
			} else {
				mySnapshots[index]= myTSSFacet.GetTail(
					symbol, myAggregation,
					myRangeInfo.RecordCount);
			}
			// A snapshot that is no longer Busy is passed straight to the completion handler
			// instead of being subscribed to.
			if(mySnapshots[index].StatusCode == StatusCode.Busy){
				mySnapshots[index].StatusChangedEvent+=new StatusChanged(Snapshot_StatusChangedEvent);
			} else {
				Snapshot_StatusChangedEvent(mySnapshots[index]);
			}
		}
		
		internal void
		Cancel() {
			mySymbolNames= null;
			myAggregation= Aggregation.Daily;
			myRangeInfo= null;
			myCompletedCount= 0;
			if(mySnapshots != null){
				for(int i= 0; i < mySnapshots.Length; i++){
					TimeSeriesSnapshot snapshot= mySnapshots[i];
					if(snapshot != null){
						snapshot.StatusChangedEvent-=new StatusChanged(Snapshot_StatusChangedEvent);
						snapshot.Dispose();
						mySnapshots[i]= null;
					}
				}
				mySnapshots= null;
			}
		}
		
		private void
		Snapshot_StatusChangedEvent(StatusSource source) {
			if(source.StatusCode == StatusCode.Busy){return;}
			source.StatusChangedEvent-=new StatusChanged(Snapshot_StatusChangedEvent);
			myCompletedCount++;
			if(SnapshotCompleted != null){
				SnapshotCompleted(source as TimeSeriesSnapshot);
			}
			if(myIsSerialized && IsBusy){
				// In serialized mode completions arrive one at a time, so the count equals the
				// next index. With three symbols, the first completion makes the count 1 and
				// starts symbol 1 after a one-second sleep on the thread that raised the event.
				InitSnapshot(myCompletedCount, true);
			}
		}

		internal event TimeSeriesSnapshotEvent
		SnapshotCompleted;

		private TimeSeriesSnapshotFacet myTSSFacet;
		private string[] mySymbolNames;
		private RangeInfo myRangeInfo;
		private TimeSeriesSnapshot[] mySnapshots;
		private int myCompletedCount;
		private bool myIsSerialized;
		private Aggregation myAggregation= Aggregation.Daily;
	}
	#endregion //TimeSeriesSnapshotDownloader

	
	internal class
	RangeInfo {
		public RangeInfo() {}
		public bool IsDateRange;
		public int RecordCount;
		public DateTime FromDate= DateTime.Today, ToDate= DateTime.Today;
	}
}
