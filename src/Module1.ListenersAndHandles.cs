/*
 * Lets native listener and helper structs reach managed objects and read their own fields. The
 * native structs keep managed objects in 32-bit slots that hold a GCHandle value, found at offset
 * 4 of each listener (offset 8 for the news listener). The Raise methods read that slot, turn it
 * back into the managed target and call one of its methods. The Alloc methods fill a slot, Get
 * reads it, and Assign points an existing handle at another slot's target. Free releases the
 * handle and zeroes the slot, so a slot must be allocated before it is read and freed once. The
 * other helpers read fixed byte offsets or compare zero-terminated strings.
 */
#pragma warning disable 1591

using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Security;
using CidEvents;
using DalleZo.Avalanche.ESignalKitSuite;

internal partial class Module1
{
	// Helper Function
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsFlagAt340(ContSymbolNameParser* a)
	{
		// Reads the byte at offset 340 of the parser struct; any nonzero value counts as true, not
		// just 1.
		return *(byte*)((long)((ulong)a) + 340L) != 0;
	}
	
	// Helper Function
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsFlagAt341(ContSymbolNameParser* a)
	{
		// Same test on the next byte, offset 341.
		return *(byte*)((long)((ulong)a) + 341L) != 0;
	}
	
	// Helper Function
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsFlagAt342(ContSymbolNameParser* a)
	{
		// Reads offset 342 as a signed byte; the conditional only turns the comparison into true
		// or false, so a negative byte such as -1 also reads as true.
		return ((*(sbyte*)((long)((ulong)a) + 342L)) != 0) ? 1 > 0 : 1 < 0;
	}
	
	// Helper Function
	internal unsafe static sbyte* GetFlagAt342Pointer(ContSymbolNameParser* a)
	{
		// Returns the address of the offset-342 byte rather than its value, so the caller can
		// write the flag in place.
		return (sbyte*)(a) + 342;
	}
	
	// Helper Function
	internal unsafe static sbyte* CopyStringBounded(ContSymbolNameParser* a, sbyte* dst, sbyte* src, uint maxLen)
	{
		// With maxLen 0 nothing is written and dst comes back untouched; the guard also keeps
		// maxLen - 1 from wrapping around to uint.MaxValue.
		if (maxLen > 0U)
		{
			// strncpy copies at most maxLen - 1 characters and adds no terminator when src is that
			// long, so the next line always puts a zero at dst[maxLen - 1]. Example: maxLen 8 and
			// src "ABCDEFGHIJ" leave "ABCDEFG" with the zero at index 7.
			unchecked{strncpy(dst, src, maxLen - 1U);}
			*(sbyte*)((long)maxLen + (long)((ulong)dst) - 1L) = 0;
		}
		// Returns dst, as strncpy does, so the call can be nested in an expression.
		return dst;
	}
	
	// Helper Function
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StartsWith(ContSymbolNameParser* a, sbyte* s, sbyte* startsWith)
	{
		// strstr returns the first place startsWith occurs, or null if it never does, so only a
		// match that lands exactly on s counts as a prefix. The test is case-sensitive, and an
		// empty startsWith matches at s and gives true.
		return ((void*)(unchecked((long)strstr(s, startsWith))) == (void*)((ulong)s) ? 1 > 0 : false);
	}
	
	// Helper Function
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EndsWith(ContSymbolNameParser* a, sbyte* s, sbyte* endsWith)
	{
		// sEnd walks from s to the terminating zero; an empty string skips the loop and leaves
		// length 0.
		sbyte* suffixEnd, sEnd;
		sEnd = s;
		if (*s != 0)
		{
			do
			{
				sEnd += 1;
			}
			while (*sEnd != 0);
		}
		// Length of s as the pointer distance, e.g. 9 for "chart.dat".
		uint aLen = (uint)((int)((long)((ulong)sEnd) - (long)((ulong)s)));
		suffixEnd = endsWith;
		// The suffix is measured the same way.
		if (*endsWith != 0)
		{
			do
			{
				suffixEnd += 1;
			}
			while (*suffixEnd != 0);
		}
		uint strLen = (uint)((int)((long)((ulong)suffixEnd) - (long)((ulong)((void*)endsWith))));
		// A suffix longer than s cannot match, and this check also keeps aLen - strLen below from
		// wrapping past zero.
		if (strLen > aLen)
		{
			return false;
		}
		// Compares only the last strLen characters of s, ignoring case through _stricmp, unlike
		// the case-sensitive StartsWith. Example: s "DATA.CSV" (8) and endsWith ".csv" (4) compare
		// from offset 4, so ".CSV" matches ".csv" and the result is true. An empty suffix compares
		// the two terminators and also gives true.
		return (_stricmp(s + unchecked((int)(aLen - strLen)), endsWith) == 0) ? 1 > 0 : false;
	}
	
	// Helper Function
	internal unsafe static void RaiseChain(ESignalChainListener* a, IChain* i, IChainItem* item)
	{
		// The handle slot sits 4 bytes into the listener; the parent recovered from it gets the
		// chain and item unchanged.
		GetChainListenerParent((ChainListenerHandle*)((long)((ulong)a) + 4L)).OnChain(i, item);
	}
	
	// Helper Function
	internal unsafe static void RaiseChainDone(ESignalChainListener* a, IChain* i)
	{
		// Passes only the chain to the parent's completion callback.
		GetChainListenerParent((ChainListenerHandle*)((long)((ulong)a) + 4L)).OnChainDone(i);
	}
	
	// Helper Function
	internal unsafe static void RaiseChainError(ESignalChainListener* a, IChain* i, sbyte* msg)
	{
		// Copies the zero-terminated native text into a managed string before forwarding; the
		// parent gets only the text, not the chain.
		GetChainListenerParent((ChainListenerHandle*)((long)((ulong)a) + 4L)).OnChainError(new string(msg));
	}
	
	// Helper Function
	internal unsafe static void* DisposeChainListener(ESignalChainListener* a, uint b)
	{
		// Frees the handle before anything else so the managed parent can be collected. Bit 0 of b
		// then decides whether the listener's own memory is deleted too: b = 1 deletes it, b = 0
		// only releases the handle, as ReleaseChainListener does. The pointer is returned either
		// way.
		FreeHandle((ChainListenerHandle*)((long)((ulong)a) + 4L));
		if ((b & 1U) != 0U)
		{
			unchecked{delete(a);}
		}
		return a;
	}
	
	// Helper Function
	internal unsafe static void ReleaseChainListener(ESignalChainListener* a)
	{
		// Releases the managed parent but keeps the native memory, for listeners whose storage is
		// owned elsewhere.
		FreeHandle((ChainListenerHandle*)((long)((ulong)a) + 4L));
	}
	
	// Helper Function
	[DebuggerStepThrough, SecuritySafeCritical]
	internal unsafe static ChainListenerHandle* AllocHandle(ChainListenerHandle* a)
	{
		// Allocates a handle with no target, so the slot holds a valid handle that
		// AssignHandleTarget can later point at an object. The slot stores the handle value as a
		// 32-bit int, and every reader turns it back into an IntPtr.
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	internal unsafe static ChainListenerHandle* AllocHandle(ChainListenerHandle* a, IESignalChainListenerParent t)
	{
		// A normal, unpinned handle keeps t alive until FreeHandle runs on this slot.
		IntPtr handle = (IntPtr)GCHandle.Alloc(t);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static void FreeHandle(ChainListenerHandle* a)
	{
		// Rebuilds the handle from the slot, frees it and zeroes the slot; turning a zero value
		// back into a GCHandle throws, so a second free of the same slot fails instead of freeing
		// some other handle.
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Free();
		*(int*)(a) = 0;
	}
	
	// Helper Function
	internal unsafe static ChainListenerHandle* AssignHandleTarget(ChainListenerHandle* a, ChainListenerHandle* r)
	{
		// Reads r's target first and then retargets a's existing handle. Both slots keep their own
		// handles, so each must still be freed on its own.
		IESignalChainListenerParent target = ReadChainListenerParent(r);
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Target = target;
		return a;
	}
	
	// Helper Function
	[SecuritySafeCritical]
	internal unsafe static IESignalChainListenerParent GetChainListenerParent(ChainListenerHandle* a)
	{
		// A handle allocated without a target returns null here, and the Raise methods then throw
		// NullReferenceException; a target of another type throws InvalidCastException on the
		// cast.
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		return (IESignalChainListenerParent)gcHandle.Target;
	}
	
	// Helper Function
	[SecuritySafeCritical]
	internal unsafe static IESignalChainListenerParent ReadChainListenerParent(ChainListenerHandle* a)
	{
		// Same lookup as GetChainListenerParent; AssignHandleTarget uses this one to read its
		// source slot.
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		return (IESignalChainListenerParent)gcHandle.Target;
	}
	
	// Helper Function
	internal unsafe static void ChainListenerNoOp(IChainListener* a, IChain* i, sbyte* msg)
	{
	}
	
	// Helper Function
	internal unsafe static void* DisposeBarSetListener(EsigRandomAccessBarSetListener* a, uint b)
	{
		// Same free-then-maybe-delete pattern, with a time-series handle at offset 4.
		FreeTimeSeriesHandle((TimeSeriesHandle*)((long)((ulong)a) + 4L));
		if ((b & 1U) != 0U)
		{
			unchecked{delete(a);}
		}
		return a;
	}
	
	// Helper Function
	internal unsafe static void ReleaseBarSetListener(EsigRandomAccessBarSetListener* a)
	{
		// Frees only the handle and leaves the listener memory in place.
		FreeTimeSeriesHandle((TimeSeriesHandle*)((long)((ulong)a) + 4L));
	}
	
	// Helper Function
	internal unsafe static void RaiseMarketDepthUpdate(ESignalMarketDepth.ESignalMarketDepthListener* a, IMarketDepth* md)
	{
		// Recovers the market-depth object from offset 4 and passes it the update.
		GetMarketDepthTarget((MarketDepthHandle*)((long)((ulong)a) + 4L)).OnMarketDepthUpdate(md);
	}
	
	// Helper Function
	internal unsafe static void* DisposeMarketDepthListener(ESignalMarketDepth.ESignalMarketDepthListener* a, uint b)
	{
		// Bit 0 of b again decides whether the listener memory is deleted after the handle is
		// freed.
		FreeMarketDepthHandle((MarketDepthHandle*)((long)((ulong)a) + 4L));
		if ((b & 1U) != 0U)
		{
			unchecked{delete(a);}
		}
		return a;
	}
	
	// Helper Function
	internal unsafe static void ReleaseMarketDepthListener(ESignalMarketDepth.ESignalMarketDepthListener* a)
	{
		// Handle only, no delete.
		FreeMarketDepthHandle((MarketDepthHandle*)((long)((ulong)a) + 4L));
	}
	
	// Helper Function
	internal unsafe static ITicSubscriptionOptions* SetStartTime(VWAPCalculation.VWAPTicSubOptions* a, int startTime)
	{
		*(int*)((long)((ulong)a) + 4L) = startTime;
		// Start, end and count are ints at offsets 4, 8 and 12. Each setter returns the same
		// pointer cast to the options interface, so calls can be chained.
		return (ITicSubscriptionOptions*)a;
	}
	
	// Helper Function
	internal unsafe static int GetStartTime(VWAPCalculation.VWAPTicSubOptions* a)
	{
		// Reads back the value SetStartTime stored at offset 4.
		return *(int*)((long)((ulong)a) + 4L);
	}
	
	// Helper Function
	internal unsafe static ITicSubscriptionOptions* SetEndTime(VWAPCalculation.VWAPTicSubOptions* a, int endTime)
	{
		*(int*)((long)((ulong)a) + 8L) = endTime;
		// Writes the end time at offset 8.
		return (ITicSubscriptionOptions*)a;
	}
	
	// Helper Function
	internal unsafe static int GetEndTime(VWAPCalculation.VWAPTicSubOptions* a)
	{
		// Reads offset 8.
		return *(int*)((long)((ulong)a) + 8L);
	}
	
	// Helper Function
	internal unsafe static ITicSubscriptionOptions* SetTicCount(VWAPCalculation.VWAPTicSubOptions* a, int ticCount)
	{
		*(int*)((long)((ulong)a) + 12L) = ticCount;
		// Writes the count at offset 12.
		return (ITicSubscriptionOptions*)a;
	}
	
	// Helper Function
	internal unsafe static int GetTicCount(VWAPCalculation.VWAPTicSubOptions* a)
	{
		// Reads offset 12.
		return *(int*)((long)((ulong)a) + 12L);
	}
	
	// Helper Function
	internal unsafe static ITicSubscriptionOptions* SetSessionOpen(VWAPCalculation.VWAPTicSubOptions* a, int openHour, int openMinute)
	{
		// Takes the arguments and stores nothing. This setter and the ones after it all work this
		// way, and their getters return fixed values: session open 0:00, realtime-only 0, filter
		// 1, Form T only 1, trades only 1, quotes only 0.
		return (ITicSubscriptionOptions*)a;
	}
	
	// Helper Function
	internal unsafe static int GetSessionOpenHour(VWAPCalculation.VWAPTicSubOptions* a)
	{
		return 0;
	}
	
	// Helper Function
	internal unsafe static int GetSessionOpenMinute(VWAPCalculation.VWAPTicSubOptions* a)
	{
		return 0;
	}
	
	// Helper Function
	internal unsafe static ITicSubscriptionOptions* SetRealtimeOnly(VWAPCalculation.VWAPTicSubOptions* a, int bRealtime)
	{
		return (ITicSubscriptionOptions*)a;
	}
	
	// Helper Function
	internal unsafe static int GetRealtimeOnly(VWAPCalculation.VWAPTicSubOptions* a)
	{
		return 0;
	}
	
	// Helper Function
	internal unsafe static ITicSubscriptionOptions* SetFilterEnabled(VWAPCalculation.VWAPTicSubOptions* a, int bFilter)
	{
		return (ITicSubscriptionOptions*)a;
	}
	
	// Helper Function
	internal unsafe static int GetFilterEnabled(VWAPCalculation.VWAPTicSubOptions* a)
	{
		return 1;
	}
	
	// Helper Function
	internal unsafe static ITicSubscriptionOptions* SetFormTOnly(VWAPCalculation.VWAPTicSubOptions* a, int bFormT)
	{
		return (ITicSubscriptionOptions*)a;
	}
	
	// Helper Function
	internal unsafe static int GetFormTOnly(VWAPCalculation.VWAPTicSubOptions* a)
	{
		return 1;
	}
	
	// Helper Function
	internal unsafe static ITicSubscriptionOptions* SetTradesOnly(VWAPCalculation.VWAPTicSubOptions* a, int bTradesOnly)
	{
		return (ITicSubscriptionOptions*)a;
	}
	
	// Helper Function
	internal unsafe static int GetTradesOnly(VWAPCalculation.VWAPTicSubOptions* a)
	{
		return 1;
	}
	
	// Helper Function
	internal unsafe static ITicSubscriptionOptions* SetQuotesOnly(VWAPCalculation.VWAPTicSubOptions* a, int bQuotesOnly)
	{
		return (ITicSubscriptionOptions*)a;
	}
	
	// Helper Function
	internal unsafe static int GetQuotesOnly(VWAPCalculation.VWAPTicSubOptions* a)
	{
		return 0;
	}
	
	// Helper Function
	internal unsafe static void OnTicSetReset(VWAPCalculation.VWAPListener* a, ITicSet* bs)
	{
	}
	
	// Helper Function
	internal unsafe static void OnTicAdded(VWAPCalculation.VWAPListener* a, ITicSet* bs, ITic* b)
	{
	}
	
	// Helper Function
	internal unsafe static void OnTicSetError(VWAPCalculation.VWAPListener* a, ITicSet* ts, int nCode)
	{
	}
	
	// Helper Function
	internal unsafe static void OnTicSetEvent(VWAPCalculation.VWAPListener* a, ITicSet* ts, int index, IEvent* pEvent)
	{
	}
	
	// Helper Function
	internal unsafe static void OnTicSetComplete(VWAPCalculation.VWAPListener* a, ITicSet* bs)
	{
	}
	
	// Helper Function
	internal unsafe static double ComputeVwap(VWAPCalculation* a)
	{
		// A volume of exactly 0.0 (or -0.0) gives 0.0 instead of dividing by zero.
		if (*(double*)((long)((ulong)a) + 64L) == 0.0)
		{
			return 0.0;
		}
		// Divides the double at offset 56 by the volume at offset 64. Example: 1005.0 and 10.0
		// give 100.5.
		return *(double*)((long)((ulong)a) + 56L) / *(double*)((long)((ulong)a) + 64L);
	}
	
	// Helper Function
	internal unsafe static double GetVolume(VWAPCalculation* a)
	{
		// Same offset-64 field that ComputeVwap divides by.
		return *(double*)((long)((ulong)a) + 64L);
	}
	
	// Helper Function
	internal unsafe static void* DisposeVwapCalc(VWAPCalculation* a, uint b)
	{
		// Runs the destructor on the object's fields first; only after that can bit 0 of b delete
		// the memory.
		DestructVwapCalc(a);
		if ((b & 1U) != 0U)
		{
			unchecked{delete(a);}
		}
		return a;
	}
	
	// Helper Function
	internal unsafe static void RaiseRetry(ESignalConnectionStatusListener* a, IFeed* mgr, int iStatus)
	{
		// Recovers the converter from offset 4 and forwards the feed and status code unchanged.
		GetConnectionStatusConverter((ConnectionStatusHandle*)((long)((ulong)a) + 4L)).OnRetry(mgr, iStatus);
	}
	
	// Helper Function
	internal unsafe static void RaiseConnected(ESignalConnectionStatusListener* a, IFeed* mgr, int iStatus)
	{
		// Same forwarding for the connected event.
		GetConnectionStatusConverter((ConnectionStatusHandle*)((long)((ulong)a) + 4L)).OnConnected(mgr, iStatus);
	}
	
	// Helper Function
	internal unsafe static void RaiseDisconnected(ESignalConnectionStatusListener* a, IFeed* mgr, int iStatus)
	{
		// Same forwarding for the disconnected event.
		GetConnectionStatusConverter((ConnectionStatusHandle*)((long)((ulong)a) + 4L)).OnDisconnected(mgr, iStatus);
	}
	
	// Helper Function
	internal unsafe static void RaiseEntitlements(ESignalConnectionStatusListener* a, IFeed* mgr, int entitlementType)
	{
		// The entitlement type passes through as given.
		GetConnectionStatusConverter((ConnectionStatusHandle*)((long)((ulong)a) + 4L)).OnEntitlements(mgr, entitlementType);
	}
	
	// Helper Function
	internal unsafe static int GetDstAdjustment(ESignalDSTHelper* a)
	{
		// Returns the int at offset 36 with no condition.
		return *(int*)((long)((ulong)a) + 36L);
	}
	
	// Helper Function
	internal unsafe static int ApplyDstOffset(ESignalDSTHelper* a, int usingDST)
	{
		// Returns the int stored at offset 48 only when usingDST is nonzero. Any nonzero value,
		// such as 1 or -1, picks the stored offset; 0 gives 0.
		return usingDST!=0?*(int*)((long)((ulong)a) + 48L):0;
	}
	
	// Helper Function
	internal unsafe static int DummyDstAdjust(ESignalDummyDSTHelper* a, int t)
	{
		// This helper variant makes every adjustment 0 whatever the input.
		return 0;
	}
	
	// Helper Function
	internal unsafe static int DummyDstOffset(ESignalDummyDSTHelper* a)
	{
		// Always 0.
		return 0;
	}
	
	// Helper Function
	internal unsafe static int DummyApplyDst(ESignalDummyDSTHelper* a, int usingDST)
	{
		// Always 0, even when usingDST is set.
		return 0;
	}
	
	// Helper Function
	internal unsafe static void RaiseQuoteUpdate(ESignalRecord.ESignalQuoteListener* a, IQuote* q)
	{
		// The quote listener keeps the record's handle at offset 4 and passes the quote on
		// unchanged.
		GetRecord((RecordHandle*)((long)((ulong)a) + 4L)).OnQuoteUpdate(q);
	}
	
	// Helper Function
	internal unsafe static void RaiseQuoteError(ESignalRecord.ESignalQuoteListener* a, IQuote* q, sbyte* msg)
	{
		// Only the copied text reaches the record; the quote pointer is not passed on.
		GetRecord((RecordHandle*)((long)((ulong)a) + 4L)).OnQuoteError(new string(msg));
	}
	
	// Helper Function
	internal unsafe static void RaisePrevFieldsUpdate(ESignalRecord.ESignalPrevFieldsListener* a, IQuote* q)
	{
		// The record's callback takes no arguments, so the quote is not passed on.
		GetRecord((RecordHandle*)((long)((ulong)a) + 4L)).OnPrevFieldsQuoteUpdate();
	}
	
	// Helper Function
	internal unsafe static void RaisePrevFieldsError(ESignalRecord.ESignalPrevFieldsListener* a, IQuote* q, sbyte* msg)
	{
		new string(msg);
		GetRecord((RecordHandle*)((long)((ulong)a) + 4L));
	}
	
	// Helper Function
	internal unsafe static void* DisposePrevFieldsListener(ESignalRecord.ESignalPrevFieldsListener* a, uint b)
	{
		// Both record listeners use a RecordHandle slot at offset 4, so they share this
		// free-then-maybe-delete pattern.
		FreeRecordHandle((RecordHandle*)((long)((ulong)a) + 4L));
		if ((b & 1U) != 0U)
		{
			unchecked{delete(a);}
		}
		return a;
	}
	
	// Helper Function
	internal unsafe static void* DisposeQuoteListener(ESignalRecord.ESignalQuoteListener* a, uint b)
	{
		// Same disposal for the quote listener.
		FreeRecordHandle((RecordHandle*)((long)((ulong)a) + 4L));
		if ((b & 1U) != 0U)
		{
			unchecked{delete(a);}
		}
		return a;
	}
	
	// Helper Function
	internal unsafe static void ReleasePrevFieldsListener(ESignalRecord.ESignalPrevFieldsListener* a)
	{
		// Handle only, memory kept.
		FreeRecordHandle((RecordHandle*)((long)((ulong)a) + 4L));
	}
	
	// Helper Function
	internal unsafe static void ReleaseQuoteListener(ESignalRecord.ESignalQuoteListener* a)
	{
		// Handle only, memory kept.
		FreeRecordHandle((RecordHandle*)((long)((ulong)a) + 4L));
	}
	
	// Helper Function
	internal unsafe static void OnBarSetChanged(ESignalHistoricRecord.MyBarSetListener* a, IBarSet* bs)
	{
	}
	
	// Helper Function
	internal unsafe static void RaiseBarBackFillComplete(ESignalHistoricRecord.MyBarSetListener* a, IBarSet* bs)
	{
		// Recovers the historic record from offset 4; the record's callback gets no arguments.
		GetHistoricRecord((HistoricRecordHandle*)((long)((ulong)a) + 4L)).OnBarBackFillComplete();
	}
	
	// Helper Function
	internal unsafe static void RaiseBarUpdate(ESignalHistoricRecord.MyBarSetListener* a, IBarSet* bs, IBar* b)
	{
		// Forwards only the bar, not the bar set it belongs to.
		GetHistoricRecord((HistoricRecordHandle*)((long)((ulong)a) + 4L)).OnBarUpdate(b);
	}
	
	// Helper Function
	internal unsafe static void OnBarSetError(ESignalHistoricRecord.MyBarSetListener* a, IBarSet* bs, int nCode)
	{
	}
	
	// Helper Function
	internal unsafe static void OnBarSetStarted(ESignalHistoricRecord.MyBarSetListener* a, IBarSet* bs)
	{
	}
	
	// Helper Function
	internal unsafe static void OnBarSetAppended(ESignalHistoricRecord.MyBarSetListener* a, IBarSet* bs)
	{
	}
	
	// Helper Function
	internal unsafe static void OnBarSetFlushed(ESignalHistoricRecord.MyBarSetListener* a, IBarSet* bs)
	{
	}
	
	// Helper Function
	internal unsafe static void* DisposeBarSetHistoric(ESignalHistoricRecord.MyBarSetListener* a, uint b)
	{
		// Frees the historic-record handle, then deletes the listener if bit 0 of b is set.
		FreeHistoricRecordHandle((HistoricRecordHandle*)((long)((ulong)a) + 4L));
		if ((b & 1U) != 0U)
		{
			unchecked{delete(a);}
		}
		return a;
	}
	
	// Helper Function
	internal unsafe static void ReleaseBarSetHistoric(ESignalHistoricRecord.MyBarSetListener* a)
	{
		// Handle only, memory kept.
		FreeHistoricRecordHandle((HistoricRecordHandle*)((long)((ulong)a) + 4L));
	}
	
	// Helper Function
	internal unsafe static void RaiseNewsHeadlineUpdate(ESignalNewsHeadlineListener* a, INews* news, INewsHeadline* headline)
	{
		// Unlike the other listeners, the news listener keeps its slot at offset 8. The news
		// source and the headline are both forwarded.
		GetNewsCollection((HandleSlot*)((long)((ulong)a) + 8L)).OnNewsHeadlineUpdate(news, headline);
	}
	
	// Helper Function
	internal unsafe static void RaiseNewsHeadlineDone(ESignalNewsHeadlineListener* a, INews* news, INewsHeadline* headline)
	{
		GetNewsCollection((HandleSlot*)((long)((ulong)a) + 8L));
	}
	
	// Helper Function
	internal unsafe static void OnNewsReset(ESignalNewsHeadlineListener* a, INews* news)
	{
	}
	
	// Helper Function
	internal unsafe static void* DisposeConnectionListener(ESignalConnectionStatusListener* a, uint b)
	{
		// Connection listener disposal follows the same order: free the handle, then delete only
		// if bit 0 of b is set.
		FreeConnectionStatusHandle((ConnectionStatusHandle*)((long)((ulong)a) + 4L));
		if ((b & 1U) != 0U)
		{
			unchecked{delete(a);}
		}
		return a;
	}
	
	// Helper Function
	internal unsafe static void ReleaseConnectionListener(ESignalConnectionStatusListener* a)
	{
		// Handle only, memory kept.
		FreeConnectionStatusHandle((ConnectionStatusHandle*)((long)((ulong)a) + 4L));
	}
	
	// Helper Function
	[DebuggerStepThrough, SecuritySafeCritical]
	internal unsafe static ObjectHandle* AllocObjectHandle(ObjectHandle* a)
	{
		// Untyped version of the handle slot, allocated with no target so it can be assigned
		// later.
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	internal unsafe static ObjectHandle* AllocObjectHandle(ObjectHandle* a, object t)
	{
		// Holds any object alive until FreeObjectHandle.
		IntPtr handle = (IntPtr)GCHandle.Alloc(t);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static void FreeObjectHandle(ObjectHandle* a)
	{
		// Frees and zeroes the slot; do not read it again afterward.
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Free();
		*(int*)(a) = 0;
	}
	
	// Helper Function
	internal unsafe static ObjectHandle* AssignObjectHandle(ObjectHandle* a, ObjectHandle* r)
	{
		// Copies r's target into a's handle; a must already hold a live handle, or the conversion
		// below throws.
		object target = GetObjectHandleTarget(r);
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Target = target;
		return a;
	}
	
	// Helper Function
	[SecuritySafeCritical]
	internal unsafe static object GetObjectHandleTarget(ObjectHandle* a)
	{
		// Returns the target without a cast, so callers cast it themselves.
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		return gcHandle.Target;
	}
	
	// Helper Function
	internal unsafe static TimeSeriesHandle* AllocTimeSeriesHandle(TimeSeriesHandle* a, EsigRandomAccessTimeSeries t)
	{
		// Keeps the time series alive for the listener that owns this slot.
		IntPtr handle = (IntPtr)GCHandle.Alloc(t);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static void FreeTimeSeriesHandle(TimeSeriesHandle* a)
	{
		// Zeroing after Free makes a second release fail instead of touching another handle.
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Free();
		*(int*)(a) = 0;
	}
	
	// Helper Function
	[DebuggerStepThrough, SecuritySafeCritical]
	internal unsafe static MarketDepthHandle* AllocMarketDepthHandle(MarketDepthHandle* a)
	{
		// Empty market-depth handle, to be pointed at a target later through
		// AssignMarketDepthHandle.
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	internal unsafe static MarketDepthHandle* AllocMarketDepthHandle(MarketDepthHandle* a, ESignalMarketDepth t)
	{
		// Holds the market-depth object for the listener that forwards to it.
		IntPtr handle = (IntPtr)GCHandle.Alloc(t);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static void FreeMarketDepthHandle(MarketDepthHandle* a)
	{
		// Frees and zeroes the market-depth slot.
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Free();
		*(int*)(a) = 0;
	}
	
	// Helper Function
	internal unsafe static MarketDepthHandle* AssignMarketDepthHandle(MarketDepthHandle* a, MarketDepthHandle* r)
	{
		// Reads the source through GetMarketDepth, then retargets a's own handle.
		ESignalMarketDepth target = GetMarketDepth(r);
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Target = target;
		return a;
	}
	
	// Helper Function
	[SecuritySafeCritical]
	internal unsafe static ESignalMarketDepth GetMarketDepthTarget(MarketDepthHandle* a)
	{
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		// Throws InvalidCastException if the slot holds some other type.
		return (ESignalMarketDepth)gcHandle.Target;
	}
	
	// Helper Function
	internal unsafe static VwapCalcHandle* AllocVwapHandle(VwapCalcHandle* a, ESignalVWAPCalc t)
	{
		// Holds the VWAP calculator alive until FreeVwapHandle.
		IntPtr handle = (IntPtr)GCHandle.Alloc(t);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static void FreeVwapHandle(VwapCalcHandle* a)
	{
		// Frees and zeroes the VWAP slot.
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Free();
		*(int*)(a) = 0;
	}
	
	// Helper Function
	[DebuggerStepThrough, SecuritySafeCritical]
	internal unsafe static ConnectionStatusHandle* AllocConnectionStatusHandle(ConnectionStatusHandle* a)
	{
		// Empty connection-status handle, ready for AssignConnectionStatusHandle.
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	internal unsafe static ConnectionStatusHandle* AllocConnectionStatusHandle(ConnectionStatusHandle* a, ConnectionStatusConverter t)
	{
		// Holds the converter alive for the connection listener.
		IntPtr handle = (IntPtr)GCHandle.Alloc(t);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static void FreeConnectionStatusHandle(ConnectionStatusHandle* a)
	{
		// Frees and zeroes the connection-status slot.
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Free();
		*(int*)(a) = 0;
	}
	
	// Helper Function
	internal unsafe static ConnectionStatusHandle* AssignConnectionStatusHandle(ConnectionStatusHandle* a, ConnectionStatusHandle* r)
	{
		// Reads the source through GetConnectionStatusConverter2 before retargeting a.
		ConnectionStatusConverter target = GetConnectionStatusConverter2(r);
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Target = target;
		return a;
	}
	
	// Helper Function
	[SecuritySafeCritical]
	internal unsafe static ConnectionStatusConverter GetConnectionStatusConverter(ConnectionStatusHandle* a)
	{
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		// Cast target used by every connection Raise method.
		return (ConnectionStatusConverter)gcHandle.Target;
	}
	
	// Helper Function
	[DebuggerStepThrough, SecuritySafeCritical]
	internal unsafe static KitHandle* AllocKitHandle(KitHandle* a)
	{
		// Empty kit handle, assignable later.
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	internal unsafe static KitHandle* AllocKitHandle(KitHandle* a, DalleZo.Avalanche.ESignalKitSuite.ESignalKit t)
	{
		// Holds the kit object alive.
		IntPtr handle = (IntPtr)GCHandle.Alloc(t);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static void FreeKitHandle(KitHandle* a)
	{
		// Frees and zeroes the kit slot.
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Free();
		*(int*)(a) = 0;
	}
	
	// Helper Function
	internal unsafe static KitHandle* AssignKitHandle(KitHandle* a, KitHandle* r)
	{
		// Reads the source kit through GetKit2, then retargets a.
		DalleZo.Avalanche.ESignalKitSuite.ESignalKit target = GetKit2(r);
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Target = target;
		return a;
	}
	
	// Helper Function
	[SecuritySafeCritical]
	internal unsafe static DalleZo.Avalanche.ESignalKitSuite.ESignalKit GetKit(KitHandle* a)
	{
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		// Casts the target back to the kit type.
		return (DalleZo.Avalanche.ESignalKitSuite.ESignalKit)gcHandle.Target;
	}
	
	// Helper Function
	[DebuggerStepThrough, SecuritySafeCritical]
	internal unsafe static RecordHandle* AllocRecordHandle(RecordHandle* a)
	{
		// Empty record handle, assignable later.
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	internal unsafe static RecordHandle* AllocRecordHandle(RecordHandle* a, ESignalRecord t)
	{
		// Holds the record alive for the quote and prev-fields listeners.
		IntPtr handle = (IntPtr)GCHandle.Alloc(t);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	[SecurityCritical, DebuggerStepThrough]
	internal unsafe static void FreeRecordHandle(RecordHandle* a)
	{
		// Frees and zeroes the record slot.
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Free();
		*(int*)(a) = 0;
	}
	
	// Helper Function
	internal unsafe static RecordHandle* AssignRecordHandle(RecordHandle* a, RecordHandle* r)
	{
		// Reads the source through GetRecord2, then retargets a.
		ESignalRecord target = GetRecord2(r);
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Target = target;
		return a;
	}
	
	// Helper Function
	[SecuritySafeCritical]
	internal unsafe static ESignalRecord GetRecord(RecordHandle* a)
	{
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		// Lookup used by the quote and prev-fields Raise methods.
		return (ESignalRecord)gcHandle.Target;
	}
	
	// Helper Function
	[DebuggerStepThrough, SecuritySafeCritical]
	internal unsafe static HistoricRecordHandle* AllocHistoricRecordHandle(HistoricRecordHandle* a)
	{
		// Empty historic-record handle, assignable later.
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	internal unsafe static HistoricRecordHandle* AllocHistoricRecordHandle(HistoricRecordHandle* a, ESignalHistoricRecord t)
	{
		// Holds the historic record alive for the bar-set listener.
		IntPtr handle = (IntPtr)GCHandle.Alloc(t);
		*(int*)(a) = handle.ToInt32();
		return a;
	}
	
	// Helper Function
	[DebuggerStepThrough, SecurityCritical]
	internal unsafe static void FreeHistoricRecordHandle(HistoricRecordHandle* a)
	{
		// Frees and zeroes the historic slot.
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Free();
		*(int*)(a) = 0;
	}
	
	// Helper Function
	internal unsafe static HistoricRecordHandle* AssignHistoricRecordHandle(HistoricRecordHandle* a, HistoricRecordHandle* r)
	{
		// Reads the source through GetHistoricRecord2, then retargets a.
		ESignalHistoricRecord target = GetHistoricRecord2(r);
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		gcHandle.Target = target;
		return a;
	}
	
	// Helper Function
	[SecuritySafeCritical]
	internal unsafe static ESignalHistoricRecord GetHistoricRecord(HistoricRecordHandle* a)
	{
		GCHandle gcHandle = (GCHandle)(new IntPtr(*(int*)(a)));
		// Lookup used by RaiseBarUpdate and RaiseBarBackFillComplete.
		return (ESignalHistoricRecord)gcHandle.Target;
	}
}
#pragma warning restore 1591
