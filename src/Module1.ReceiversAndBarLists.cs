/*
 * Helpers that let native-layout structures, addressed through raw pointers with a 32-bit word
 * layout, hold managed objects and act as vectors, strings, trees and bar or tick cursors. Managed
 * receivers, session arrays, event handlers and time series are held through GCHandles. Each
 * handle is allocated into the first word of a native root, retargeted or read, and freed, which
 * zeroes that word. Vector-like containers keep their first, last and end pointers at offsets 0, 4
 * and 8, and tree owners keep the head node at 4 and the count at 8. SplitSessionsAtIntraday is
 * the one piece of real logic: it widens trading sessions so they cover the whole week on intraday
 * boundaries.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using DalleZo.Avalanche;
using DalleZo.Avalanche.ESignalKitSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
internal partial class Module1 {
    /// <summary>
    /// Returns the sessions unchanged unless the template is null or asks for sessions from market
    /// info. Otherwise it builds new sessions in a copy, so the caller's array is never written.
    /// The first session starts on an intraday boundary, the last runs to the end of the week, and
    /// each gap of at least one intraday bar is shared between its neighbours. An empty array fails
    /// at sessions[0], and an intradayMinutes of zero fails at the modulo.
    /// </summary>
    internal unsafe static TimeSeriesSuite.CanonicalSession[] SplitSessionsAtIntraday(SymbolName symbolName, global::IMarketInfo* marketInfo, TimeSeriesSuite.TimeTemplateEntry timeTemplateEntry, int intradayMinutes, TimeSeriesSuite.CanonicalSession[] sessions)
    {
      if ((((object)timeTemplateEntry != null) && (timeTemplateEntry.AutoSessions != TimeSeriesSuite.EAutoSessions.FromMarketInfo)))
      {
        return sessions;
      }
      TimeSeriesSuite.CanonicalSession[] array = new TimeSeriesSuite.CanonicalSession[sessions.Length];
      sessions.CopyTo(array, 0);
      // Rounds the first start down to a multiple of intradayMinutes. For example, 570 with
      // 60-minute bars gives 570 - 30 = 540.
      int startingMinuteOfWeek = sessions[0].StartingMinuteOfWeek;
      startingMinuteOfWeek = (startingMinuteOfWeek - (startingMinuteOfWeek % intradayMinutes));
      // The length grows by the amount the start moved back, 30 in the example, so the end of the
      // first session stays where it was.
      TimeSeriesSuite.CanonicalSession firstSession = new TimeSeriesSuite.CanonicalSession(startingMinuteOfWeek, (array[0].Length + (array[0].StartingMinuteOfWeek - startingMinuteOfWeek)), array[0].SessionNumber);
      array[0] = firstSession;
      // 10080 is 7 × 1440, the number of minutes in a week. The last session is stretched from its
      // start to the week's end, whatever its old length was. With a single session, this reads
      // the already-realigned first session.
      startingMinuteOfWeek = (10080 - array[array.Length - 1].StartingMinuteOfWeek);
      TimeSeriesSuite.CanonicalSession lastSession = new TimeSeriesSuite.CanonicalSession(array[array.Length - 1].StartingMinuteOfWeek, startingMinuteOfWeek, array[array.Length - 1].SessionNumber);
      array[array.Length - 1] = lastSession;
      int index = 0;
      if ((index < (array.Length - 1)))
      {
        do
        {
          // Minutes between the end of session index and the start of the next. A negative or
          // small gap is left alone by the test below.
          int gap = (array[index + 1].StartingMinuteOfWeek - array[index].StartingMinuteOfWeek) - array[index].Length;
          if (gap >= intradayMinutes)
          {
            // The shift is half the gap rounded down to a multiple of intradayMinutes. The earlier
            // session takes the rest of the gap, so the two sessions meet exactly. For example, a
            // gap of 1020 with 60-minute bars gives half 510 and shift 480: the earlier session
            // grows by 540, the next starts 480 earlier, and together they cover all 1020 minutes.
            int half = gap / 2;
            int shift = (half - (half % intradayMinutes));
            array[index] = new TimeSeriesSuite.CanonicalSession(array[index].StartingMinuteOfWeek, array[index].Length + (gap - shift), array[index].SessionNumber);
            array[index + 1] = new TimeSeriesSuite.CanonicalSession(array[index + 1].StartingMinuteOfWeek - shift, array[index + 1].Length + shift, array[index + 1].SessionNumber);
          }
          index = index + 1;
        }
        while (((index < (array.Length - 1))));
      }
      return array;
    }
    /// <summary>
    /// Passes both buffers to MoveAssignString and returns its result. Nothing else happens here.
    /// </summary>
    internal unsafe static global::std.TextBuffer* ConcatenateString(global::std.TextBuffer* a, global::std.TextBuffer* _Right)
    {
      return MoveAssignString(a, _Right);
    }
    /// <summary>
    /// Measures a NUL-terminated byte string and hands the pointer and length to AssignCString2.
    /// The scan stops at the first zero byte, so "abc" gives 3. An empty string skips the loop and
    /// gives 0.
    /// </summary>
    internal unsafe static global::std.TextBuffer* AssignCString(global::std.TextBuffer* a, sbyte* _Ptr)
    {
      sbyte* end = _Ptr;
      if ((((int)(*_Ptr)) != 0))
      {
        do
        {
          end = (end + 1);
        }
        while (((*end) != 0));
      }
      int length = (int)(end - _Ptr);
      return AssignCString2(a, _Ptr, (uint)length);
    }
    /// <summary>
    /// Zeroes the first, last and end pointers, giving an empty vector with no buffer that
    /// ReleaseVector can handle.
    /// </summary>
    internal unsafe static global::std.PointerVector* InitVector(global::std.PointerVector* a)
    {
      *((int*)a) = 0;
      *((int*)((byte*)a + 4)) = 0;
      *((int*)((byte*)a + 8)) = 0;
      return a;
    }
    /// <summary>
    /// Releases the buffer only when the first pointer is set. All three pointers are then zeroed,
    /// so calling this again on the same vector does nothing more.
    /// </summary>
    internal unsafe static void ReleaseVector(global::std.PointerVector* a)
    {
      if ((*((int*)a)) != 0)
      {
        ClearContainer((global::std._Container_base0*)a);
        delete((void*)(*(int*)a));
      }
      *((int*)a) = 0;
      *((int*)((byte*)a + 4)) = 0;
      *((int*)((byte*)a + 8)) = 0;
    }
    /// <summary>
    /// Same empty state as InitVector, for the buffer vector layout.
    /// </summary>
    internal unsafe static global::std.BufferVector* InitBuffer(global::std.BufferVector* a)
    {
      *((int*)a) = 0;
      *((int*)((byte*)a + 4)) = 0;
      *((int*)((byte*)a + 8)) = 0;
      return a;
    }
    /// <summary>
    /// Frees the buffer if one exists and zeroes all three words, so a repeated release is
    /// harmless.
    /// </summary>
    internal unsafe static void ReleaseBuffer(global::std.BufferVector* a)
    {
      if ((*((int*)a)) != 0)
      {
        ClearContainer((global::std._Container_base0*)a);
        delete((void*)(*(int*)a));
      }
      *((int*)a) = 0;
      *((int*)((byte*)a + 4)) = 0;
      *((int*)((byte*)a + 8)) = 0;
    }
    /// <summary>
    /// Copies the owner's word at offset 4, the head node that GetTreeHead also reads, into the
    /// iterator and returns the iterator.
    /// </summary>
    internal unsafe static global::std.SetIterator* GetIteratorNode(global::std.SetOwner* a, global::std.SetIterator* b)
    {
      *((int*)b) = *((int*)((byte*)a + 4));
      return b;
    }
    /// <summary>
    /// Element count stored at offset 8 of the set owner.
    /// </summary>
    internal unsafe static uint GetSizeValue(global::std.SetOwner* a)
    {
      return ((uint)(*((int*)((byte*)a + 8))));
    }
    /// <summary>
    /// Creates a GCHandle with no target yet and stores it in the root's first word.
    /// SetHandleReceiver fills the target later. Each allocation needs a matching FreeHandle, or
    /// the handle and whatever it targets stay alive.
    /// </summary>
    [SecuritySafeCritical, DebuggerStepThrough]
    internal unsafe static global::ReceiverRoot* AllocateHandle(global::ReceiverRoot* a)
    {
      IntPtr pointer = (IntPtr)GCHandle.Alloc(null);
      *((int*)a) = (int)pointer.ToPointer();
      return a;
    }
    [DebuggerStepThrough, SecurityCritical]
    internal unsafe static void FreeHandle(global::ReceiverRoot* a)
    {
      // Frees the handle and zeroes the word. Afterwards the root must not be passed to the Set or
      // Get helpers until it is allocated again.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      handle.Free();
      *((int*)a) = 0;
    }
    [SecurityCritical, DebuggerStepThrough]
    internal unsafe static global::ReceiverRoot* SetHandleReceiver(global::ReceiverRoot* a, MOMBSPEventReceiver t)
    {
      // Rebinds the already-allocated handle to the receiver. The same handle slot is reused, so
      // no new allocation is needed.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      handle.Target = t;
      return a;
    }
    [SecuritySafeCritical]
    internal unsafe static MOMBSPEventReceiver GetHandleReceiver(global::ReceiverRoot* a)
    {
      // Casts the handle's current target. A handle whose target was never set yields null.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      return ((MOMBSPEventReceiver)(handle.Target));
    }
    [SecuritySafeCritical]
    internal unsafe static MOMBSPEventReceiver ReadHandleReceiver(global::ReceiverRoot* a)
    {
      // Reads the handle exactly as GetHandleReceiver does.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      return ((MOMBSPEventReceiver)(handle.Target));
    }
    internal unsafe static global::std.MapValue* GetIteratorValue(global::std.SetIterator* a)
    {
      // The value lies 12 bytes into the node, after three pointer-sized words. This is the same
      // offset GetNodeValueAddress uses.
      return ((global::std.MapValue*)((*((int*)a)) + 12));
    }
    internal unsafe static global::std.MapValue* GetNodeValue(global::std.ListProxy* a)
    {
      return ((global::std.MapValue*)((*((int*)a)) + 12));
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsNodeEqual(global::std.ListProxy* a, global::std.ListProxy* _Right)
    {
      // Two iterators are equal only when they point at the same node address. Values are not
      // compared.
      return (*((int*)a)) == (*((int*)_Right));
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsNodeNotEqual(global::std.ListProxy* a, global::std.ListProxy* _Right)
    {
      return (*((int*)a)) != (*((int*)_Right));
    }
    /// <summary>
    /// A bar position is two words: the bar set pointer at offset 0 and the index at offset 4.
    /// </summary>
    internal unsafe static global::NativeHandle* InitBarPosition(global::NativeHandle* a, global::IBarSet* barSet, int pos)
    {
      *((int*)a) = (int)barSet;
      *((int*)((byte*)a + 4)) = pos;
      return a;
    }
    [SpecialName]
    internal unsafe static global::NativeHandle* AssignBarPosition(global::NativeHandle* a, global::NativeHandle* other)
    {
      *((int*)a) = *((int*)other);
      *((int*)((byte*)a + 4)) = *((int*)((byte*)other + 4));
      return a;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsBarPositionEqual(global::NativeHandle* a, global::NativeHandle* other)
    {
      // Positions match only if both the set pointer and the index match. The same index in
      // another bar set is a different position.
      return (*((int*)a)) == (*((int*)other)) && (*((int*)((byte*)a + 4))) == (*((int*)((byte*)other + 4)));
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsBarPositionNotEqual(global::NativeHandle* a, global::NativeHandle* other)
    {
      return !((*((int*)a)) == (*((int*)other)) && (*((int*)((byte*)a + 4))) == (*((int*)((byte*)other + 4))));
    }
    internal unsafe static global::NativeHandle* CopyBarPosition(global::NativeHandle* a, global::NativeHandle* other)
    {
      *((int*)a) = *((int*)other);
      *((int*)((byte*)a + 4)) = *((int*)((byte*)other + 4));
      return a;
    }
    internal unsafe static global::IBar* GetBarFromPosition(global::NativeHandle* a)
    {
      return ResolveBar(a);
    }
    /// <summary>
    /// Works like a postfix increment: b receives a's current set and index, then a is advanced.
    /// The caller gets the position as it was before the move.
    /// </summary>
    internal unsafe static global::NativeHandle* MoveBarPosition(global::NativeHandle* a, global::NativeHandle* b, int d)
    {
      *((int*)b) = *((int*)a);
      *((int*)((byte*)b + 4)) = *((int*)((byte*)a + 4));
      AdvanceBarPosition(a);
      return b;
    }
    internal unsafe static int GetBarPositionIndex(global::NativeHandle* a)
    {
      // Reads the index word. The set pointer is not used.
      return *((int*)((byte*)a + 4));
    }
    /// <summary>
    /// Stores the container's head word from offset 4 into the iterator.
    /// </summary>
    internal unsafe static global::std.StringIterator* GetRangeStart(global::std.ContainerBase* a, global::std.StringIterator* b)
    {
      *((int*)b) = *((int*)((byte*)a + 4));
      return b;
    }
    internal unsafe static uint GetRangeSize(global::std.ContainerBase* a)
    {
      // Count word at offset 8 of the container.
      return ((uint)(*((int*)((byte*)a + 8))));
    }
    internal unsafe static global::std.StringStorage* GetRangeData(global::std.StringIterator* a)
    {
      // Node address plus 12 skips the three link words to reach the stored string.
      return ((global::std.StringStorage*)((*((int*)a)) + 12));
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsIteratorEqual(global::std.TreeIteratorKey* a, global::std.TreeIteratorKey* _Right)
    {
      return (*((int*)a)) == (*((int*)_Right));
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsIteratorNotEqual(global::std.TreeIteratorKey* a, global::std.TreeIteratorKey* _Right)
    {
      return (*((int*)a)) != (*((int*)_Right));
    }
    /// <summary>
    /// Empty bar list: first, last and end are all null.
    /// </summary>
    internal unsafe static global::std.IntradayBarSet2* InitBarList(global::std.IntradayBarSet2* a)
    {
      *((int*)a) = 0;
      *((int*)((byte*)a + 4)) = 0;
      *((int*)((byte*)a + 8)) = 0;
      return a;
    }
    /// <summary>
    /// Tidying is delegated to TidyBarList.
    /// </summary>
    internal unsafe static void ClearBarList(global::std.IntradayBarSet2* a)
    {
      TidyBarList(a);
    }
    /// <summary>
    /// Front iterator is the first pointer, and back is the last pointer at offset 4. Used as a
    /// pair, they bound the stored bars.
    /// </summary>
    internal unsafe static global::std.IntradayIterator* GetBarListFront(global::std.IntradayBarSet2* a, global::std.IntradayIterator* b)
    {
      *((int*)b) = *((int*)a);
      return b;
    }
    internal unsafe static global::std.IntradayIterator* GetBarListBack(global::std.IntradayBarSet2* a, global::std.IntradayIterator* b)
    {
      *((int*)b) = *((int*)((byte*)a + 4));
      return b;
    }
    internal unsafe static uint GetIntradayBarCount(global::std.IntradayBarSet2* a)
    {
      // Byte span from first to last shifted right by 6, which divides by the 64-byte IntradayBar
      // stride used in GetIntradayBarAt. A 640-byte span gives 10 bars.
      return ((uint)((*((int*)((byte*)a + 4)) - *((int*)a)) >> 6));
    }
    internal unsafe static IntradayBar* GetIntradayBarAt(global::std.IntradayBarSet2* a, uint _Pos)
    {
      // Address of bar _Pos is first + _Pos × 64. There is no range check, so callers must keep
      // _Pos below GetIntradayBarCount.
      return ((IntradayBar*)(((int)(_Pos * 64u)) + *((int*)a)));
    }
    internal unsafe static void SwapIntradayBars(global::std.IntradayBarSet2* a, global::std.IntradayBarSet2* _Right)
    {
      // Swapping a list with itself is skipped. Otherwise CopyContainerBase runs first, then the
      // first, last and end pointers are exchanged one by one, so each list takes the other's
      // buffer without copying any bars.
      if (((IntPtr)a) != ((IntPtr)_Right))
      {
        CopyContainerBase((global::std._Container_base0*)a, (global::std._Container_base0*)_Right);
        IntradayBar* first = (IntradayBar*)(*((int*)a));
        *((int*)a) = *((int*)_Right);
        *((int*)_Right) = (int)first;
        IntradayBar* last = (IntradayBar*)(*((int*)((byte*)a + 4)));
        *((int*)((byte*)a + 4)) = *((int*)((byte*)_Right + 4));
        *((int*)((byte*)_Right + 4)) = (int)last;
        IntradayBar* end = (IntradayBar*)(*((int*)((byte*)a + 8)));
        *((int*)((byte*)a + 8)) = *((int*)((byte*)_Right + 8));
        *((int*)((byte*)_Right + 8)) = (int)end;
      }
    }
    [SecuritySafeCritical, DebuggerStepThrough]
    internal unsafe static global::SessionsRoot* AllocateSessionHandle(global::SessionsRoot* a)
    {
      // Same pattern as AllocateHandle, but for a session array.
      IntPtr pointer = (IntPtr)GCHandle.Alloc(null);
      *((int*)a) = (int)pointer.ToPointer();
      return a;
    }
    /// <summary>
    /// Allocates the handle already pointing at the given array, so no separate set step is needed.
    /// </summary>
    internal unsafe static global::SessionsRoot* AllocateSessionHandleFor(global::SessionsRoot* a, TimeSeriesSuite.CanonicalSession[] t)
    {
      IntPtr pointer = (IntPtr)GCHandle.Alloc(t);
      *((int*)a) = (int)pointer.ToPointer();
      return a;
    }
    [DebuggerStepThrough, SecurityCritical]
    internal unsafe static void FreeSessionHandle(global::SessionsRoot* a)
    {
      // Frees the handle and clears the word, leaving the root unallocated.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      handle.Free();
      *((int*)a) = 0;
    }
    /// <summary>
    /// Both roots must already hold handles. a's handle is retargeted to the array that r's handle
    /// refers to, so both then share the same array object.
    /// </summary>
    internal unsafe static global::SessionsRoot* AssignSessionHandle(global::SessionsRoot* a, global::SessionsRoot* r)
    {
      TimeSeriesSuite.CanonicalSession[] t = GetSessionArray(r);
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      handle.Target = t;
      return a;
    }
    [SecuritySafeCritical]
    internal unsafe static TimeSeriesSuite.CanonicalSession[] GetSessionArray(global::SessionsRoot* a)
    {
      // Returns the array behind the handle, or null if the target was never set.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      return (TimeSeriesSuite.CanonicalSession[])((handle.Target));
    }
    [SecuritySafeCritical]
    internal unsafe static TimeSeriesSuite.CanonicalSession[] ReadSessionArray(global::SessionsRoot* a)
    {
      // Identical read to GetSessionArray.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      return (TimeSeriesSuite.CanonicalSession[])((handle.Target));
    }
    [DebuggerStepThrough, SecuritySafeCritical]
    internal unsafe static global::DelayedBackfillPoster* AllocateSplitHandle(global::DelayedBackfillPoster* a)
    {
      // Handle starts with no target and is filled by SetSatsHandler.
      IntPtr pointer = (IntPtr)GCHandle.Alloc(null);
      *((int*)a) = (int)pointer.ToPointer();
      return a;
    }
    [SecurityCritical, DebuggerStepThrough]
    internal unsafe static void FreeSplitHandle(global::DelayedBackfillPoster* a)
    {
      // After freeing, the zeroed word marks the root as having no handle.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      handle.Free();
      *((int*)a) = 0;
    }
    [SecurityCritical, DebuggerStepThrough]
    internal unsafe static global::DelayedBackfillPoster* SetSatsHandler(global::DelayedBackfillPoster* a, SATSEventsHandler t)
    {
      // Rebinds the existing handle to the handler.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      handle.Target = t;
      return a;
    }
    [SecuritySafeCritical]
    internal unsafe static SATSEventsHandler GetSatsHandler(global::DelayedBackfillPoster* a)
    {
      // Returns the handler or null. A target of another type would make the cast throw.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      return ((SATSEventsHandler)(handle.Target));
    }
    [SecuritySafeCritical]
    internal unsafe static SATSEventsHandler ReadSatsHandler(global::DelayedBackfillPoster* a)
    {
      // Same read as GetSatsHandler.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      return ((SATSEventsHandler)(handle.Target));
    }
    [SecuritySafeCritical, DebuggerStepThrough]
    internal unsafe static global::BtsHandlerRoot* AllocateBtsHandle(global::BtsHandlerRoot* a)
    {
      // Empty handle that SetBtsHandler fills later.
      IntPtr pointer = (IntPtr)GCHandle.Alloc(null);
      *((int*)a) = (int)pointer.ToPointer();
      return a;
    }
    [SecurityCritical, DebuggerStepThrough]
    internal unsafe static void FreeBtsHandle(global::BtsHandlerRoot* a)
    {
      // Frees the handle and zeroes the word, so it is not freed twice through this root.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      handle.Free();
      *((int*)a) = 0;
    }
    [DebuggerStepThrough, SecurityCritical]
    internal unsafe static global::BtsHandlerRoot* SetBtsHandler(global::BtsHandlerRoot* a, BTSEventsHandler t)
    {
      // Rebinds the existing handle to the handler.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      handle.Target = t;
      return a;
    }
    [SecuritySafeCritical]
    internal unsafe static BTSEventsHandler GetBtsHandler(global::BtsHandlerRoot* a)
    {
      // Returns the handler or null, through the same cast used elsewhere.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      return ((BTSEventsHandler)(handle.Target));
    }
    [SecuritySafeCritical]
    internal unsafe static BTSEventsHandler ReadBtsHandler(global::BtsHandlerRoot* a)
    {
      // Same read as GetBtsHandler.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      return ((BTSEventsHandler)(handle.Target));
    }
    /// <summary>
    /// Tick position layout matches bar positions: the set pointer at offset 0 and the index at
    /// offset 4.
    /// </summary>
    internal unsafe static global::NativeToken* InitTicPosition(global::NativeToken* a, global::ITicSet* barSet, int pos)
    {
      *((int*)a) = (int)barSet;
      *((int*)((byte*)a + 4)) = pos;
      return a;
    }
    [SpecialName]
    internal unsafe static global::NativeToken* AssignTicPosition(global::NativeToken* a, global::NativeToken* other)
    {
      *((int*)a) = *((int*)other);
      *((int*)((byte*)a + 4)) = *((int*)((byte*)other + 4));
      return a;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsTicPositionNotEqual(global::NativeToken* a, global::NativeToken* other)
    {
      // Positions differ when either the set pointer or the index differs.
      return !((*((int*)a)) == (*((int*)other)) && (*((int*)((byte*)a + 4))) == (*((int*)((byte*)other + 4))));
    }
    internal unsafe static global::ITic* GetTicFromPosition(global::NativeToken* a)
    {
      // Resolution is delegated to ResolveTic.
      return ResolveTic(a);
    }
    internal unsafe static int GetTicPositionIndex(global::NativeToken* a)
    {
      return *((int*)((byte*)a + 4));
    }
    /// <summary>
    /// Empty monthly list: all three pointers are null.
    /// </summary>
    internal unsafe static global::std.IntradayVector* InitMonthlyList(global::std.IntradayVector* a)
    {
      *((int*)a) = 0;
      *((int*)((byte*)a + 4)) = 0;
      *((int*)((byte*)a + 8)) = 0;
      return a;
    }
    internal unsafe static void ClearMonthlyList(global::std.IntradayVector* a)
    {
      TidyMonthlyList(a);
    }
    /// <summary>
    /// Front is the first pointer, and back is the last pointer at offset 4.
    /// </summary>
    internal unsafe static global::std.MonthlyIterator* GetMonthlyListFront(global::std.IntradayVector* a, global::std.MonthlyIterator* b)
    {
      *((int*)b) = *((int*)a);
      return b;
    }
    internal unsafe static global::std.MonthlyIterator* GetMonthlyListBack(global::std.IntradayVector* a, global::std.MonthlyIterator* b)
    {
      *((int*)b) = *((int*)((byte*)a + 4));
      return b;
    }
    internal unsafe static uint GetMonthlyBarCount(global::std.IntradayVector* a)
    {
      // Byte span divided by 72, the MonthlyAggregatedBar stride used in GetMonthlyBarAt. A
      // 720-byte span gives 10 bars.
      return ((uint)((*((int*)((byte*)a + 4)) - *((int*)a)) / 72));
    }
    internal unsafe static MonthlyAggregatedBar* GetMonthlyBarAt(global::std.IntradayVector* a, uint _Pos)
    {
      // Address is first + _Pos × 72, with no range check.
      return ((MonthlyAggregatedBar*)(((int)(_Pos * 72u)) + *((int*)a)));
    }
    internal unsafe static void SwapMonthlyBars(global::std.IntradayVector* a, global::std.IntradayVector* _Right)
    {
      // Same pointer exchange as SwapIntradayBars, for monthly bars. A self-swap is skipped.
      if (((IntPtr)a) != ((IntPtr)_Right))
      {
        CopyContainerBase((global::std._Container_base0*)a, (global::std._Container_base0*)_Right);
        MonthlyAggregatedBar* first = (MonthlyAggregatedBar*)(*((int*)a));
        *((int*)a) = *((int*)_Right);
        *((int*)_Right) = (int)first;
        MonthlyAggregatedBar* last = (MonthlyAggregatedBar*)(*((int*)((byte*)a + 4)));
        *((int*)((byte*)a + 4)) = *((int*)((byte*)_Right + 4));
        *((int*)((byte*)_Right + 4)) = (int)last;
        MonthlyAggregatedBar* end = (MonthlyAggregatedBar*)(*((int*)((byte*)a + 8)));
        *((int*)((byte*)a + 8)) = *((int*)((byte*)_Right + 8));
        *((int*)((byte*)_Right + 8)) = (int)end;
      }
    }
    [DebuggerStepThrough, SecuritySafeCritical]
    internal unsafe static global::BarSetEventSink* AllocateTimeSeriesHandle(global::BarSetEventSink* a)
    {
      // Empty handle for a time series, targeted later by AssignTimeSeriesHandle.
      IntPtr pointer = (IntPtr)GCHandle.Alloc(null);
      *((int*)a) = (int)pointer.ToPointer();
      return a;
    }
    internal unsafe static global::BarSetEventSink* AllocateTimeSeriesHandleFor(global::BarSetEventSink* a, ESignalTimeSeries t)
    {
      // Allocates the handle already pointing at the series.
      IntPtr pointer = (IntPtr)GCHandle.Alloc(t);
      *((int*)a) = (int)pointer.ToPointer();
      return a;
    }
    [SecurityCritical, DebuggerStepThrough]
    internal unsafe static void FreeTimeSeriesHandle(global::BarSetEventSink* a)
    {
      // Frees the handle and zeroes the word.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      handle.Free();
      *((int*)a) = 0;
    }
    /// <summary>
    /// a's existing handle is pointed at the series that r refers to. Both roots then share one
    /// series object.
    /// </summary>
    internal unsafe static global::BarSetEventSink* AssignTimeSeriesHandle(global::BarSetEventSink* a, global::BarSetEventSink* r)
    {
      ESignalTimeSeries t = GetSeriesFromHandle(r);
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      handle.Target = t;
      return a;
    }
    [SecuritySafeCritical]
    internal unsafe static ESignalTimeSeries GetTimeSeries(global::BarSetEventSink* a)
    {
      // Returns the series, or null when no target is set.
      GCHandle handle = (GCHandle)new IntPtr(*((int*)a));
      return ((ESignalTimeSeries)(handle.Target));
    }
    internal unsafe static void ClearStringStorage(global::std.StringStorage* a)
    {
      // Capacity is kept at offset 20. At 16 or more, the first word is a heap pointer rather than
      // inline characters, so it is freed before resetting.
      int* _Ptr = (int*)((byte*)a + 20);
      if ((16u <= ((uint)(*_Ptr))))
      {
        // After freeing, the storage is set back to capacity 15, size 0 and a leading NUL, which
        // is the empty inline state.
        delete((void*)(*(int*)a));
      }
      *_Ptr = 15;
      *((int*)((byte*)a + 16)) = 0;
      *((sbyte*)a) = 0;
    }
    /// <summary>
    /// Same layout as the narrow string storage above, but with two-byte characters: the inline
    /// buffer holds 8 of them, so a capacity of 8 or more means a heap buffer.
    /// </summary>
    internal unsafe static void ClearWideStringStorage(global::std.WideStringStorage* a)
    {
      int* _Ptr = (int*)((byte*)a + 20);
      if ((8u <= ((uint)(*_Ptr))))
      {
        // Same reset as ClearStringStorage, but the empty inline state here has capacity 7.
        delete((void*)(*(int*)a));
      }
      *_Ptr = 7;
      *((int*)((byte*)a + 16)) = 0;
      *((sbyte*)a) = 0;
    }
    /// <summary>
    /// b's fields are overwritten as an empty inline string without freeing anything. It must
    /// therefore be storage that does not yet own a heap buffer.
    /// </summary>
    [SpecialName]
    internal unsafe static global::std.TextBuffer* AssignString(global::std.TextBuffer* b, global::std.TextBuffer* _Right)
    {
      *((int*)((byte*)b + 20)) = 15;
      *((int*)((byte*)b + 16)) = 0;
      *((sbyte*)b) = 0;
      // Passes offset 0 and uint.MaxValue as the count to AssignString2.
      AssignString2(b, _Right, 0u, uint.MaxValue);
      return b;
    }
    /// <summary>
    /// Same release-and-zero sequence as ReleaseVector, so a second call is harmless.
    /// </summary>
    internal unsafe static void ReleaseVectorStorage(global::std.PointerVector* a)
    {
      if ((*((int*)a)) != 0)
      {
        ClearContainer((global::std._Container_base0*)a);
        delete((void*)(*(int*)a));
      }
      *((int*)a) = 0;
      *((int*)((byte*)a + 4)) = 0;
      *((int*)((byte*)a + 8)) = 0;
    }
    /// <summary>
    /// Zeroes the three words of the list. The allocator argument is not read.
    /// </summary>
    internal unsafe static global::std.ListAllocator* InitListAllocator(global::std.ListAllocator* a, global::std.ReadOnlyFlag* _Al)
    {
      *((int*)a) = 0;
      *((int*)((byte*)a + 4)) = 0;
      *((int*)((byte*)a + 8)) = 0;
      return a;
    }
    internal unsafe static void DestroyListAllocator(global::std.ListAllocator* a)
    {
    }
    /// <summary>
    /// The allocator is identified by its own address, which is returned as is.
    /// </summary>
    internal unsafe static global::std.ReadOnlyFlag* GetAllocatorAddress(global::std.ReadOnlyFlag* a)
    {
      return a;
    }
    [SpecialName]
    internal unsafe static global::std.ReadOnlyFlag* AssignAllocatorAddress(global::std.ReadOnlyFlag* a, global::std.ReadOnlyFlag* b)
    {
      return a;
    }
    /// <summary>
    /// Frees an existing buffer and zeroes first, last and end.
    /// </summary>
    internal unsafe static void ReleaseBufferStorage(global::std.BufferVector* a)
    {
      if ((*((int*)a)) != 0)
      {
        ClearContainer((global::std._Container_base0*)a);
        delete((void*)(*(int*)a));
      }
      *((int*)a) = 0;
      *((int*)((byte*)a + 4)) = 0;
      *((int*)((byte*)a + 8)) = 0;
    }
    /// <summary>
    /// Zeroes the three words. The guard argument is not read.
    /// </summary>
    internal unsafe static global::std.SetAllocator* InitSetAllocator(global::std.SetAllocator* a, global::std.ThreadGuard* _Al)
    {
      *((int*)a) = 0;
      *((int*)((byte*)a + 4)) = 0;
      *((int*)((byte*)a + 8)) = 0;
      return a;
    }
    internal unsafe static void DestroySetAllocator(global::std.SetAllocator* a)
    {
    }
    /// <summary>
    /// Returns the address it was given.
    /// </summary>
    internal unsafe static global::std.ThreadGuard* GetSetAllocatorAddress(global::std.ThreadGuard* a)
    {
      return a;
    }
    [SpecialName]
    internal unsafe static global::std.ThreadGuard* AssignSetAllocatorAddress(global::std.ThreadGuard* a, global::std.ThreadGuard* b)
    {
      return a;
    }
    /// <summary>
    /// The iterator is set to the node LowerBoundNode returns for the key.
    /// </summary>
    internal unsafe static global::std.SetIterator* FindIteratorByKey(global::std.SetOwner* a, global::std.SetIterator* b, OneMinuteBarSetProxy** _Keyval)
    {
      *((int*)b) = (int)LowerBoundNode(a, _Keyval);
      return b;
    }
    /// <summary>
    /// EqualRange writes its result into b, which is then returned.
    /// </summary>
    internal unsafe static global::std.NodeRange* FindRangeByKey(global::std.SetOwner* a, global::std.NodeRange* b, OneMinuteBarSetProxy** _Keyval)
    {
      EqualRange(a, b, _Keyval);
      return b;
    }
    internal unsafe static global::std.TreeBase._Node** GetTreeHead(global::std.SetOwner* a)
    {
      // Head node pointer from offset 4 of the owner.
      return ((global::std.TreeBase._Node**)(*((int*)((byte*)a + 4))));
    }
    internal unsafe static void FreeTreeList(global::std.ListOwner* a)
    {
      // Deletes the block the owner's word at offset 4 points to.
      delete((void*)(*(int*)((byte*)a + 4)));
    }
    /// <summary>
    /// A node's key slot follows its three link words at offset 12.
    /// </summary>
    internal unsafe static OneMinuteBarSetProxy** GetNodeValueSlot(global::std.TreeBase._Node* _Pnode)
    {
      return ((OneMinuteBarSetProxy**)((byte*)_Pnode + 12));
    }
    internal unsafe static global::std.MapValue* GetNodeValueAddress(global::std.TreeBase._Node* _Pnode)
    {
      return ((global::std.MapValue*)((byte*)_Pnode + 12));
    }
    internal unsafe static global::std.QueueNode* GetPairAddress(global::std.QueueNode* a)
    {
      return a;
    }
    /// <summary>
    /// Keys are proxy pointers ordered by their address as unsigned 32-bit values. A proxy at a
    /// lower address sorts first, which makes this a strict less-than.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsKeyLess(global::std.RangeSource* a, OneMinuteBarSetProxy** _Left, OneMinuteBarSetProxy** _Right)
    {
      return ((uint)(*((int*)_Left))) < ((uint)(*((int*)_Right)));
    }
    /// <summary>
    /// Only the node pointer is stored. The list owner argument is not kept.
    /// </summary>
    internal unsafe static global::std.SetIterator* InitIteratorAtNode(global::std.SetIterator* a, global::std.TreeBase._Node* _Pnode, global::std.ListOwner* _Plist)
    {
      *((int*)a) = (int)_Pnode;
      return a;
    }
    /// <summary>
    /// Release is delegated to ReleaseListIterator, and the same iterator is returned.
    /// </summary>
    internal unsafe static global::std.SetIterator* ReleaseIterator(global::std.SetIterator* a)
    {
      ReleaseListIterator((global::std.ListIterator*)a);
      return a;
    }
    /// <summary>
    /// Stores the node pointer only, as InitIteratorAtNode does.
    /// </summary>
    internal unsafe static global::std.ListProxy* InitNodeIterator(global::std.ListProxy* a, global::std.TreeBase._Node* _Pnode, global::std.ListOwner* _Plist)
    {
      *((int*)a) = (int)_Pnode;
      return a;
    }
    internal unsafe static global::std.TreeBase._Node* GetCurrentNode(global::std.ListIterator* a)
    {
      return ((global::std.TreeBase._Node*)(*((int*)a)));
    }
    /// <summary>
    /// The iterator receives the node LowerBoundString finds for the text key.
    /// </summary>
    internal unsafe static global::std.StringIterator* FindRangeByString(global::std.ContainerBase* a, global::std.StringIterator* b, global::std.TextBuffer* _Keyval)
    {
      *((int*)b) = (int)LowerBoundString(a, _Keyval);
      return b;
    }
    /// <summary>
    /// The head pointer is reinterpreted as a node-pointer slot. Offset 0 of a node is its parent
    /// link, per GetNodeParentLink.
    /// </summary>
    internal unsafe static global::std.MapTree._Node** GetRangeHeadNode(global::std.ContainerBase* a)
    {
      return ((global::std.MapTree._Node**)(*((int*)((byte*)a + 4))));
    }
    internal unsafe static global::std.MapTree._Node** GetRangeEndNode(global::std.ContainerBase* a)
    {
      // Head + 8 is the head node's right link, the same offset GetNodeRightLink uses.
      return ((global::std.MapTree._Node**)(*((int*)((byte*)a + 4)) + 8));
    }
    internal unsafe static global::std.MapTree._Node** GetRangeLeftNode(global::std.ContainerBase* a)
    {
      // Head + 4 is the head node's left link, matching GetNodeLeftLink.
      return ((global::std.MapTree._Node**)(*((int*)((byte*)a + 4)) + 4));
    }
    internal unsafe static void FreeNodeList(global::std.MapOwner* a)
    {
      // Deletes the block at the owner's offset-4 word.
      delete((void*)(*(int*)((byte*)a + 4)));
    }
    /// <summary>
    /// The color flag is a single byte at offset 44, and the nil marker is the next byte at offset
    /// 45.
    /// </summary>
    internal unsafe static sbyte* GetNodeColorFlag(global::std.MapTree._Node* _Pnode)
    {
      return ((sbyte*)((byte*)_Pnode + 44));
    }
    internal unsafe static sbyte* GetNodeIsNilFlag(global::std.MapTree._Node* _Pnode)
    {
      return ((sbyte*)((byte*)_Pnode + 45));
    }
    /// <summary>
    /// Key text buffer at offset 12. GetNodeValueString returns this same address.
    /// </summary>
    internal unsafe static global::std.TextBuffer* GetNodeKeyAddress(global::std.MapTree._Node* _Pnode)
    {
      return ((global::std.TextBuffer*)((byte*)_Pnode + 12));
    }
    /// <summary>
    /// Link layout: parent at offset 0, left at 4, right at 8.
    /// </summary>
    internal unsafe static global::std.MapTree._Node** GetNodeParentLink(global::std.MapTree._Node* _Pnode)
    {
      return ((global::std.MapTree._Node**)_Pnode);
    }
    internal unsafe static global::std.MapTree._Node** GetNodeLeftLink(global::std.MapTree._Node* _Pnode)
    {
      return ((global::std.MapTree._Node**)((byte*)_Pnode + 4));
    }
    internal unsafe static global::std.MapTree._Node** GetNodeRightLink(global::std.MapTree._Node* _Pnode)
    {
      return ((global::std.MapTree._Node**)((byte*)_Pnode + 8));
    }
    internal unsafe static global::std.StringStorage* GetNodeValueString(global::std.MapTree._Node* _Pnode)
    {
      return ((global::std.StringStorage*)((byte*)_Pnode + 12));
    }
    internal unsafe static global::std.CallbackSlot* GetAllocatorRef(global::std.CallbackSlot* a)
    {
      return a;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsStringLess(global::std.RangeKey* a, global::std.TextBuffer* _Left, global::std.TextBuffer* _Right)
    {
      // Picks the right string's characters. At capacity 16 or more, the first word is a heap
      // pointer. Otherwise the characters sit inline at the start of the buffer.
      sbyte* _Bx;
      uint _Laynum0 = ((uint)(*((int*)((byte*)_Right + 16))));
      if ((16u <= ((uint)(*((int*)((byte*)_Right + 20))))))
      {
        _Bx = ((sbyte*)(*((int*)_Right)));
      }
      else
      {
        _Bx = ((sbyte*)_Right);
      }
      // Compares all of _Left, from offset 0 for its stored size, against the right string's data
      // and size. The result is true only for a negative comparison, so equal strings are not
      // less.
      return CompareString(_Left, 0u, ((uint)(*((int*)((byte*)_Left + 16)))), _Bx, _Laynum0) < 0;
    }
    /// <summary>
    /// Frees the node memory. The count argument is ignored.
    /// </summary>
    internal unsafe static void DeallocateNode(global::std.MapProxy* a, global::std.MapTree._Node* _Ptr, uint __unnamed001)
    {
      delete((void*)(_Ptr));
    }
    /// <summary>
    /// Stores the node pointer only. The owner argument is not kept.
    /// </summary>
    internal unsafe static global::std.StringIterator* InitRangeIterator(global::std.StringIterator* a, global::std.MapTree._Node* _Pnode, global::std.MapOwner* _Plist)
    {
      *((int*)a) = (int)_Pnode;
      return a;
    }
    /// <summary>
    /// Release is delegated to ReleaseMapIterator.
    /// </summary>
    internal unsafe static global::std.StringIterator* ReleaseRangeIterator(global::std.StringIterator* a)
    {
      ReleaseMapIterator((global::std.MapIterator*)a);
      return a;
    }
    internal unsafe static global::std.StringStorage* GetIteratorData(global::std.TreeIteratorKey* a)
    {
      // Data sits 12 bytes into the node, after the links.
      return ((global::std.StringStorage*)((*((int*)a)) + 12));
    }
    /// <summary>
    /// Release is delegated to ReleaseMapIterator, the same as ReleaseRangeIterator.
    /// </summary>
    internal unsafe static global::std.TreeIteratorKey* ReleaseBarIterator(global::std.TreeIteratorKey* a)
    {
      ReleaseMapIterator((global::std.MapIterator*)a);
      return a;
    }
    /// <summary>
    /// Returns the node pointer held in the iterator's first word.
    /// </summary>
    internal unsafe static global::std.MapTree._Node* GetEjHead(global::std.MapIterator* a)
    {
      return ((global::std.MapTree._Node*)(*((int*)a)));
    }
    /// <summary>
    /// Move construction: a is zeroed first, so TidyBarList sees an empty list instead of leftover
    /// memory.
    /// </summary>
    internal unsafe static global::std.IntradayBarSet2* MoveBarList(global::std.IntradayBarSet2* a, global::std.IntradayBarSet2* _Right)
    {
      *((int*)a) = 0;
      *((int*)((byte*)a + 4)) = 0;
      *((int*)((byte*)a + 8)) = 0;
      // Ownership of first, last and end passes to a. _Right is then zeroed, so only one list
      // frees the buffer.
      if (((IntPtr)a) != ((IntPtr)_Right))
      {
        TidyBarList(a);
        CopyContainerBase((global::std._Container_base0*)a, (global::std._Container_base0*)_Right);
        *((int*)a) = *((int*)_Right);
        *((int*)((byte*)a + 4)) = *((int*)((byte*)_Right + 4));
        *((int*)((byte*)a + 8)) = *((int*)((byte*)_Right + 8));
        *((int*)_Right) = 0;
        *((int*)((byte*)_Right + 4)) = 0;
        *((int*)((byte*)_Right + 8)) = 0;
      }
      return a;
    }
    /// <summary>
    /// Move assignment: a's current bars are tidied before taking over _Right's pointers.
    /// Self-assignment is skipped, so the list is not destroyed.
    /// </summary>
    internal unsafe static global::std.IntradayBarSet2* MoveAssignBarList(global::std.IntradayBarSet2* a, global::std.IntradayBarSet2* _Right)
    {
      if (((IntPtr)a) != ((IntPtr)_Right))
      {
        TidyBarList(a);
        // _Right ends up empty and still usable, and its former buffer now belongs to a alone.
        CopyContainerBase((global::std._Container_base0*)a, (global::std._Container_base0*)_Right);
        *((int*)a) = *((int*)_Right);
        *((int*)((byte*)a + 4)) = *((int*)((byte*)_Right + 4));
        *((int*)((byte*)a + 8)) = *((int*)((byte*)_Right + 8));
        *((int*)_Right) = 0;
        *((int*)((byte*)_Right + 4)) = 0;
        *((int*)((byte*)_Right + 8)) = 0;
      }
      return a;
    }
}
