/*
 * Provides low-level helpers over raw native memory in three groups. The first is a string record
 * whose first 16 bytes hold either inline characters or a heap pointer, with the length at offset
 * 16 and the capacity at offset 20. The second is two parallel families of pointer vectors,
 * holding ITicListener and IBarListener entries in 4-byte slots bounded by begin, end and capacity
 * words at offsets 0, 4 and 8. The third is field accessors for a ContSymbolNameParser record.
 * String helpers share one rule: a capacity of 16 or more means a heap buffer that goes to delete
 * before the fields return to the empty state of capacity 15, length 0 and a zero first byte.
 * Vector helpers derive counts by subtracting those words and shifting right by 2, copy with
 * memmove, and append through InsertTicAtEnd or InsertBarAtEnd, which grow storage first when end
 * equals capacity.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    /// <summary>
    /// Releases a native block; ResetString, MoveAssignString and the Deallocate helpers pass heap
    /// pointers here, unlike the two-argument delete overload below, which does nothing.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true), SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* block);

    /// <summary>
    /// Returns its argument unchanged without reading the bar it points to.
    /// </summary>
    internal static DalleZo.Avalanche.MivoLinSuite.IntradayBar* IdentityIntradayBar2(DalleZo.Avalanche.MivoLinSuite.IntradayBar* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Returns its argument unchanged without reading the bar it points to.
    /// </summary>
    internal static DalleZo.Avalanche.MivoLinSuite.MonthlyAggregatedBar* IdentityMonthlyBar2(DalleZo.Avalanche.MivoLinSuite.MonthlyAggregatedBar* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Compares _Count bytes as unsigned values and returns 1 at the first position where _First1
    /// is larger, -1 where it is smaller, and 0 when all bytes match or _Count is 0. Example:
    /// comparing "ab" with "ac" over 2 bytes matches 'a', then reads 'b' below 'c', leaves the loop
    /// and returns -1.
    /// </summary>
    internal static int CompareBytes(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        byte left;
        byte right;
        sbyte* current;
        int result = 0;
        uint remaining = _Count;
        current = _First2;
        bool hasBytes = _Count != 0u;
        if (hasBytes)
        {
            left = (byte)*_First1;
            right = (byte)*_First2;
            // Only current advances; current[offset] reads the byte of _First1 at the same
            // position, so one pointer walks both ranges.
            int offset = (int)(_First1 - _First2);
            // The loop continues while left is not smaller; a smaller left byte exits it and falls
            // through to the -1 result.
            while (left >= right)
            {
                if (left > right)
                {
                    return 1;
                }
                // Checked before advancing, so no byte past _Count is ever read.
                if (remaining == 1u)
                {
                    return result;
                }
                remaining -= 1u;
                current += 1;
                left = (byte)current[offset];
                right = (byte)*current;
            }
            result = -1;
        }
        return result;
    }

    /// <summary>
    /// Picks the source characters from _Right's inline area or its heap pointer by the capacity-16
    /// rule. It then hands bot the position 0, self's current length, the source pointer and
    /// _Right's length, and passes bot's result through.
    /// </summary>
    internal static int AssignStringFrom(std.TextBuffer* self, std.TextBuffer* _Right)
    {
        sbyte* text = 16u <= *(uint*)((byte*)_Right + 20) ? *(sbyte**)_Right : (sbyte*)_Right;
        return Module1.bot(self, 0u, *(uint*)((byte*)self + 16), text, *(uint*)((byte*)_Right + 16));
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    internal static std.RenderContext* IdentityIterator(std.RenderContext* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Sets self to the empty inline state first, so MoveAssignString sees capacity 15 and frees
    /// nothing, then takes over _Right's contents; _Right is left empty afterwards.
    /// </summary>
    internal static std.TextBuffer* CreateStringCopy(std.TextBuffer* self, std.TextBuffer* _Right)
    {
        *(int*)((byte*)self + 20) = 15;
        *(int*)((byte*)self + 16) = 0;
        *(sbyte*)self = 0;
        Module1.MoveAssignString(self, _Right);
        return self;
    }

    /// <summary>
    /// Only destroys the object through DestroyException, viewed as std.exception; nothing is
    /// raised here.
    /// </summary>
    internal static void ThrowLogicError(std.logic_error* self)
    {
        Module1.DestroyException((std.exception*)self);
    }

    /// <summary>
    /// Destroys the object through DestroyException, viewed as std.exception; nothing is raised
    /// here.
    /// </summary>
    internal static void ThrowInvalidArgument(std.invalid_argument* self)
    {
        Module1.DestroyException((std.exception*)self);
    }

    internal static std.TextBuffer* IdentityString(std.TextBuffer* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Reports any two contexts as equal without reading either.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AlwaysEqual(std.RenderContext* self, std.RenderContext* other)
    {
        return true;
    }

    /// <summary>
    /// Reports any two contexts as unequal without reading either.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeverEqual(std.RenderContext* _Left, std.RenderContext* _Right)
    {
        return false;
    }

    /// <summary>
    /// Ignores self and returns the context it was given.
    /// </summary>
    internal static std.RenderContext* IdentityIteratorFromString(std.TextBuffer* self, std.RenderContext* context)
    {
        return context;
    }

    /// <summary>
    /// Forwards to bpd with position 0 and count uint.MaxValue; AssignStringCopy makes the
    /// identical call.
    /// </summary>
    internal static std.TextBuffer* AssignString2(std.TextBuffer* self, std.TextBuffer* _Right)
    {
        return Module1.bpd(self, _Right, 0u, uint.MaxValue);
    }

    internal static std.TextBuffer* AssignStringCopy(std.TextBuffer* self, std.TextBuffer* _Right)
    {
        return Module1.bpd(self, _Right, 0u, uint.MaxValue);
    }

    /// <summary>
    /// Transfers _Right into self and leaves _Right empty; when both pointers are equal nothing
    /// changes. A heap buffer is taken over by copying its pointer word, so no characters move,
    /// while an inline buffer is copied byte for byte with its terminator.
    /// </summary>
    internal static std.TextBuffer* MoveAssignString(std.TextBuffer* self, std.TextBuffer* _Right)
    {
        bool isOther = self != _Right;
        if (isOther)
        {
            // A capacity of 16 or more means self's first word is a heap pointer, which must be
            // released before it is overwritten.
            bool isHeap = 16u <= *(uint*)((byte*)self + 20);
            if (isHeap)
            {
                Module1.delete(*(void**)self);
            }
            *(int*)((byte*)self + 20) = 15;
            *(int*)((byte*)self + 16) = 0;
            *(sbyte*)self = 0;
            // An inline source cannot be taken over by pointer, because its bytes live inside
            // _Right itself.
            bool rightIsLocal = *(uint*)((byte*)_Right + 20) < 16u;
            if (rightIsLocal)
            {
                // Copies length + 1 bytes so the terminating zero comes along; for "abc" that is 4
                // bytes.
                Module1.memmove((void*)self, (void*)_Right, (uint)(*(int*)((byte*)_Right + 16) + 1));
            }
            else
            {
                *(int*)self = *(int*)_Right;
                *(int*)_Right = 0;
            }
            *(int*)((byte*)self + 16) = *(int*)((byte*)_Right + 16);
            *(int*)((byte*)self + 20) = *(int*)((byte*)_Right + 20);
            *(int*)((byte*)_Right + 20) = 15;
            *(int*)((byte*)_Right + 16) = 0;
            *(sbyte*)_Right = 0;
        }
        // Length and capacity were copied from _Right, and _Right was reset to capacity 15, so a
        // later ResetString on _Right frees nothing that self now owns.
        return self;
    }

    /// <summary>
    /// Ignores both arguments; subscribing does nothing here.
    /// </summary>
    internal static void NoOpTicSubscribe(ITicListener* self, ITicSet* bs)
    {
    }

    /// <summary>
    /// Ignores every argument; the event is dropped.
    /// </summary>
    internal static void NoOpTicEvent(ITicListener* self, ITicSet* ts, int index, CidEvents.IEvent* pEvent)
    {
    }

    /// <summary>
    /// Copies the word at offset 0 of vector, the begin address in TicVectorSize, into the iterator
    /// and returns the iterator.
    /// </summary>
    internal static std.k* CopyVectorIterator(std.ce* vector, std.k* iterator)
    {
        *(int*)iterator = *(int*)vector;
        return iterator;
    }

    /// <summary>
    /// Moves the stored address forward by one 4-byte slot.
    /// </summary>
    internal static std.l* AdvanceIterator(std.l* iterator)
    {
        *(int*)iterator += 4;
        return iterator;
    }

    /// <summary>
    /// Moves the stored address forward by one 4-byte slot, like AdvanceIterator.
    /// </summary>
    internal static std.k* AdvanceIteratorForward(std.k* iterator)
    {
        *(int*)iterator += 4;
        return iterator;
    }

    /// <summary>
    /// Leaves the iterator unchanged.
    /// </summary>
    internal static void NoOpIteratorAssign(std.l* iterator, std.l* other)
    {
    }

    /// <summary>
    /// Iterators match when their stored 32-bit addresses are equal.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IteratorEquals(std.l* iterator, std.l* _Right)
    {
        return *(int*)iterator == *(int*)_Right;
    }

    /// <summary>
    /// Negation of IteratorEquals on the stored 32-bit addresses.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IteratorNotEquals(std.l* iterator, std.l* _Right)
    {
        return *(int*)iterator != *(int*)_Right;
    }

    /// <summary>
    /// Stores _Parg, truncated to 32 bits, as the iterator's address; _Pvector is not read.
    /// </summary>
    internal static std.l* InitTicIterator(std.l* iterator, ITicListener** _Parg, std._Container_base0* _Pvector)
    {
        *(int*)iterator = (int)((long)((void*)_Parg));
        return iterator;
    }

    /// <summary>
    /// Same as InitTicIterator; _Pvector is not read.
    /// </summary>
    internal static std.k* InitTicConstIterator(std.k* iterator, ITicListener** _Parg, std._Container_base0* _Pvector)
    {
        *(int*)iterator = (int)((long)((void*)_Parg));
        return iterator;
    }

    /// <summary>
    /// Copies the end word at offset 4 into the iterator.
    /// </summary>
    internal static std.k* CopyVectorEnd(std.ce* vector, std.k* iterator)
    {
        *(int*)iterator = *(int*)((byte*)vector + 4);
        return iterator;
    }

    /// <summary>
    /// Reads the stored word back as the element pointer.
    /// </summary>
    internal static ITicListener** TicIteratorPointer(std.l* iterator)
    {
        return (ITicListener**)*(void**)iterator;
    }

    internal static ITicListener** TicConstIteratorPointer(std.k* iterator)
    {
        return (ITicListener**)*(void**)iterator;
    }

    /// <summary>
    /// True only for begin &lt;= _Ptr &lt; end, compared as unsigned 32-bit addresses; the end
    /// address itself is outside.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsTicPointerInRange(std.ce* vector, ITicListener** _Ptr)
    {
        return (uint)_Ptr < *(uint*)((byte*)vector + 4) && *(uint*)vector <= (uint)_Ptr;
    }

    internal static ITicListener** IdentityTicPointer(ITicListener** _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Writes *_Val into *_Ptr unless _Ptr is null, in which case nothing is written. The finally
    /// block calls the empty two-argument delete only if the write did not complete.
    /// </summary>
    internal static void ConstructTicElement(std.ThreadGuard* allocator, ITicListener** _Ptr, ITicListener** _Val)
    {
        ITicListener** place = _Ptr;
        bool constructed = false;
        try
        {
            bool isNull = _Ptr == null;
            if (isNull)
            {
                constructed = true;
            }
            else
            {
                *_Ptr = *_Val;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                Module1.delete((void*)place, (void*)_Ptr);
            }
        }
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    internal static ITicListener** IdentityTicElementPointer(ITicListener** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same null-skipping copy as ConstructTicElement, applied to _Pdest; the allocator argument is
    /// not read.
    /// </summary>
    internal static void AssignTicElement(std.ThreadGuard* _Alval, ITicListener** _Pdest, ITicListener** _Src)
    {
        ITicListener** place = _Pdest;
        bool constructed = false;
        try
        {
            bool isNull = _Pdest == null;
            if (isNull)
            {
                constructed = true;
            }
            else
            {
                *_Pdest = *_Src;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                Module1.delete((void*)place, (void*)_Pdest);
            }
        }
    }

    /// <summary>
    /// Leaves the allocation of _Count slots to bqd with a second argument of 0; the allocator
    /// argument is not read.
    /// </summary>
    internal static ITicListener** AllocateTicElements(std.ThreadGuard* allocator, uint _Count)
    {
        return Module1.bqd(_Count, 0);
    }

    /// <summary>
    /// Copies the range as raw bytes and returns the slot just past the last one written. The shift
    /// and multiply round the byte distance down to whole 4-byte slots, so 12 bytes give 3 slots
    /// and 12 bytes copied.
    /// </summary>
    internal static ITicListener** UninitializedCopyTics(ITicListener** _First, ITicListener** _Last, ITicListener** _Dest, std.ThreadGuard* __unnamed003, ITicListener** __unnamed004, std._Scalar_ptr_iterator_tag __unnamed005)
    {
        uint byteCount = (uint)((long)((byte*)_Last - (byte*)_First >> 2) * 4L);
        return (ITicListener**)((byte*)Module1.memmove((void*)_Dest, (void*)_First, byteCount) + byteCount);
    }

    /// <summary>
    /// Returns null whatever its argument.
    /// </summary>
    internal static ITicListener** NullTicPointer(ITicListener** pointer)
    {
        return null;
    }

    /// <summary>
    /// Same memmove copy as UninitializedCopyTics; memmove keeps the result correct even when
    /// source and destination overlap.
    /// </summary>
    internal static ITicListener** CopyTicRange(ITicListener** _First, ITicListener** _Last, ITicListener** _Dest, std.ThreadGuard* _Al)
    {
        uint byteCount = (uint)((long)((byte*)_Last - (byte*)_First >> 2) * 4L);
        return (ITicListener**)((byte*)Module1.memmove((void*)_Dest, (void*)_First, byteCount) + byteCount);
    }

    /// <summary>
    /// Copies into _Ptr and returns the position after the copied slots; vector is not read.
    /// </summary>
    internal static ITicListener** CopyTicRangeToPointer(std.ce* vector, ITicListener** _First, ITicListener** _Last, ITicListener** _Ptr)
    {
        uint byteCount = (uint)((long)((byte*)_Last - (byte*)_First >> 2) * 4L);
        return (ITicListener**)((byte*)Module1.memmove((void*)_Ptr, (void*)_First, byteCount) + byteCount);
    }

    /// <summary>
    /// The count is (end - begin) / 4; for begin 0x1000 and end 0x100C that is 3.
    /// </summary>
    internal static uint TicVectorSize(std.ce* vector)
    {
        return (uint)(*(int*)((byte*)vector + 4) - *(int*)vector >> 2);
    }

    /// <summary>
    /// Entries are plain pointers, so destroying a range does nothing.
    /// </summary>
    internal static void DestroyTicRange(ITicListener** _First, ITicListener** _Last, std.ThreadGuard* _Al, std._Scalar_ptr_iterator_tag __unnamed003)
    {
    }

    /// <summary>
    /// Returns a default tag value without inspecting the range.
    /// </summary>
    internal static std._Scalar_ptr_iterator_tag TicIteratorCategory(ITicListener** first, ITicListener** last)
    {
        return default(std._Scalar_ptr_iterator_tag);
    }

    internal static void DestroyTicRange(ITicListener** _First, ITicListener** _Last, std.ThreadGuard* _Al)
    {
    }

    internal static void DestroyTicVectorRange(std.ce* vector, ITicListener** _First, ITicListener** _Last)
    {
    }

    /// <summary>
    /// Releases the block through delete; the count argument is ignored.
    /// </summary>
    internal static void DeallocateTicElements(std.ThreadGuard* allocator, ITicListener** _Ptr, uint __unnamed001)
    {
        Module1.delete((void*)_Ptr);
    }

    /// <summary>
    /// Capacity is (capacity word at offset 8 - begin) / 4; begin 0x1000 and capacity word 0x1020
    /// give 8.
    /// </summary>
    internal static uint TicVectorCapacity(std.ce* vector)
    {
        return (uint)(*(int*)((byte*)vector + 8) - *(int*)vector >> 2);
    }

    /// <summary>
    /// 2^30 - 1, the largest count of 4-byte slots whose byte size still fits in a 32-bit unsigned
    /// value.
    /// </summary>
    internal static uint TicMaxSize(std.ThreadGuard* allocator)
    {
        return 1073741823u;
    }

    internal static uint TicMaxCount(std.ce* vector)
    {
        return 1073741823u;
    }

    /// <summary>
    /// Proposes the current capacity plus half of it, raised to _Count when that is not enough.
    /// Example: capacity 10 gives half 5 and 15; with _Count 20 the result is 20. When capacity +
    /// half would pass the slot limit, the proposal becomes 0 and the result is _Count.
    /// </summary>
    internal static uint CalculateTicGrowth(std.ce* vector, uint _Count)
    {
        uint capacity = (uint)(*(int*)((byte*)vector + 8) - *(int*)vector >> 2);
        uint half = capacity >> 1;
        uint room = 1073741823u - half;
        uint grown;
        // Tests capacity + half > limit without forming the sum, so the check itself cannot
        // overflow.
        bool tooLarge = room < capacity;
        if (tooLarge)
        {
            grown = 0u;
        }
        else
        {
            grown = half + capacity;
        }
        bool tooSmall = grown < _Count;
        if (tooSmall)
        {
            grown = _Count;
        }
        return grown;
    }

    /// <summary>
    /// Does nothing with the range.
    /// </summary>
    internal static void NoOpTicVectorRange(std.ce* vector, ITicListener** first, ITicListener** last)
    {
    }

    /// <summary>
    /// Null-skipping copy of *_Val into *_Ptr without an allocator; the cleanup in finally calls
    /// the empty two-argument delete.
    /// </summary>
    internal static void ConstructTicAt(ITicListener** _Ptr, ITicListener** _Val)
    {
        void* place = _Ptr;
        ITicListener** target = _Ptr;
        bool constructed = false;
        try
        {
            bool isNull = _Ptr == null;
            if (isNull)
            {
                constructed = true;
            }
            else
            {
                *_Ptr = *_Val;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                Module1.delete((void*)target, place);
            }
        }
    }

    /// <summary>
    /// Same null-skipping copy as ConstructTicAt; the allocator is not read.
    /// </summary>
    internal static void ConstructTicAtAllocator(std.ThreadGuard* allocator, ITicListener** _Ptr, ITicListener** _Val)
    {
        void* place = _Ptr;
        ITicListener** target = _Ptr;
        bool constructed = false;
        try
        {
            bool isNull = _Ptr == null;
            if (isNull)
            {
                constructed = true;
            }
            else
            {
                *_Ptr = *_Val;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                Module1.delete((void*)target, place);
            }
        }
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    internal static ITicListener** IdentityTicPointerArg(ITicListener** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Null-skipping copy of *_Src into *_Pdest; the allocator is not read.
    /// </summary>
    internal static void AssignTicAtAllocator(std.ThreadGuard* _Alval, ITicListener** _Pdest, ITicListener** _Src)
    {
        void* place = _Pdest;
        ITicListener** target = _Pdest;
        bool constructed = false;
        try
        {
            bool isNull = _Pdest == null;
            if (isNull)
            {
                constructed = true;
            }
            else
            {
                *_Pdest = *_Src;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                Module1.delete((void*)target, place);
            }
        }
    }

    /// <summary>
    /// Appends *_Val at the end slot, grows storage by one through bqt when end equals capacity,
    /// then moves end forward 4 bytes. When _Val points into the vector's own storage, its slot
    /// index is taken before bqt and the source is found again from the begin word afterward. The
    /// copy therefore reads current storage even if bqt replaces the block.
    /// </summary>
    internal static void InsertTicAtEnd(std.ce* vector, ITicListener** _Val)
    {
        uint last = *(uint*)((byte*)vector + 4);
        bool isInside = (uint)_Val < last && *(uint*)vector <= (uint)_Val;
        if (isInside)
        {
            // Example: begin 0x2000 and _Val 0x2008 give index 2.
            long index = (long)((int)_Val - *(int*)vector) >> 2;
            bool isFull = last == *(uint*)((byte*)vector + 8);
            if (isFull)
            {
                Module1.bqt(vector, 1u);
            }
            // Rebuilt from the begin word read now, after any growth.
            void* source = (void*)(index * 4 + *(int*)vector);
            void* target = *(void**)((byte*)vector + 4);
            void* place = target;
            bool constructed = false;
            try
            {
                // With a null end slot nothing is written, but end still advances below.
                bool isNull = target == null;
                if (isNull)
                {
                    constructed = true;
                }
                else
                {
                    *(int*)target = *(int*)source;
                    constructed = true;
                }
            }
            finally
            {
                if (!constructed)
                {
                    Module1.delete(place, target);
                }
            }
            *(int*)((byte*)vector + 4) += 4;
        }
        else
        {
            // _Val lies outside the storage, so it can be read directly after growth.
            bool isFull = last == *(uint*)((byte*)vector + 8);
            if (isFull)
            {
                Module1.bqt(vector, 1u);
            }
            void* target = *(void**)((byte*)vector + 4);
            void* place = target;
            bool constructed = false;
            try
            {
                bool isNull = target == null;
                if (isNull)
                {
                    constructed = true;
                }
                else
                {
                    *(int*)target = *(int*)_Val;
                    constructed = true;
                }
            }
            finally
            {
                if (!constructed)
                {
                    Module1.delete(place, target);
                }
            }
            *(int*)((byte*)vector + 4) += 4;
        }
    }

    /// <summary>
    /// True when _Ptr lies in [data, data + length) of self, where data is the inline area or the
    /// heap pointer by the capacity rule. Null, pointers before data, and the terminator's position
    /// all give false; for a 3-byte string, data + 3 gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsStringInternalPointer(std.TextBuffer* self, sbyte* _Ptr)
    {
        bool result;
        if (_Ptr != null)
        {
            uint capacity = *(uint*)((byte*)self + 20);
            sbyte* start = 16u <= capacity ? *(sbyte**)self : (sbyte*)self;
            bool isInside;
            if (_Ptr >= start)
            {
                sbyte* data = 16u <= capacity ? *(sbyte**)self : (sbyte*)self;
                isInside = data + *(int*)((byte*)self + 16) > _Ptr;
            }
            else
            {
                isInside = false;
            }
            if (isInside)
            {
                result = true;
                return result;
            }
        }
        result = false;
        return result;
    }

    /// <summary>
    /// Reads the length word at offset 16 without counting characters.
    /// </summary>
    internal static uint StringLength(std.TextBuffer* self)
    {
        return (uint)(*(int*)((byte*)self + 16));
    }

    /// <summary>
    /// Uses memmove so overlapping ranges copy correctly; returns _First1.
    /// </summary>
    internal static sbyte* CopyBytes(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        return (sbyte*)Module1.memmove(_First1, _First2, _Count);
    }

    /// <summary>
    /// uint.MaxValue serves as the not-found position.
    /// </summary>
    internal static uint NoPosition(std.RenderContext* self)
    {
        return uint.MaxValue;
    }

    /// <summary>
    /// uint.MaxValue minus one.
    /// </summary>
    internal static uint MaxStringSize(std.TextBuffer* self)
    {
        return 4294967294u;
    }

    /// <summary>
    /// Counts bytes up to the first zero; a zero first byte yields 0 without entering the loop.
    /// </summary>
    internal static uint CStringLength(sbyte* _First)
    {
        sbyte* end = _First;
        bool hasChars = *_First != 0;
        if (hasChars)
        {
            do
            {
                end += 1;
            }
            while (*end != 0);
        }
        return (uint)((long)(end - _First));
    }

    /// <summary>
    /// Measures _Ptr the same way as CStringLength, then passes pointer and length to the
    /// three-argument bpd.
    /// </summary>
    internal static std.TextBuffer* AssignCString2(std.TextBuffer* self, sbyte* _Ptr)
    {
        sbyte* end = _Ptr;
        bool hasChars = *_Ptr != 0;
        if (hasChars)
        {
            do
            {
                end += 1;
            }
            while (*end != 0);
        }
        int length = (int)((long)(end - _Ptr));
        return Module1.bpd(self, _Ptr, (uint)length);
    }

    /// <summary>
    /// Puts self in the empty inline state so bpd starts from defined fields, then assigns the C
    /// string; returns self rather than bpd's result.
    /// </summary>
    internal static std.TextBuffer* CreateFromCString(std.TextBuffer* self, sbyte* _Ptr)
    {
        *(int*)((byte*)self + 20) = 15;
        *(int*)((byte*)self + 16) = 0;
        *(sbyte*)self = 0;
        sbyte* end = _Ptr;
        bool hasChars = *_Ptr != 0;
        if (hasChars)
        {
            do
            {
                end += 1;
            }
            while (*end != 0);
        }
        int length = (int)((long)(end - _Ptr));
        Module1.bpd(self, _Ptr, (uint)length);
        return self;
    }

    /// <summary>
    /// Frees a heap buffer when capacity is 16 or more, then restores the empty inline state, so a
    /// second call frees nothing.
    /// </summary>
    internal static void ResetString(std.TextBuffer* self)
    {
        bool isHeap = 16u <= *(uint*)((byte*)self + 20);
        if (isHeap)
        {
            Module1.delete(*(void**)self);
        }
        *(int*)((byte*)self + 20) = 15;
        *(int*)((byte*)self + 16) = 0;
        *(sbyte*)self = 0;
    }

    /// <summary>
    /// Returns self; other is not read.
    /// </summary>
    [SpecialName]
    internal static std.RenderContext* IdentityCopyIterator(std.RenderContext* self, std.RenderContext* other)
    {
        return self;
    }

    /// <summary>
    /// Returns self; _Al is not read.
    /// </summary>
    internal static std.hm* IdentityAllocatorHolder(std.hm* self, std.RenderContext* _Al)
    {
        return self;
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    internal static std.RenderContext* IdentityIteratorSingle(std.RenderContext* self)
    {
        return self;
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    internal static void NoOpAllocatorDestroy(std.hm* self)
    {
    }

    /// <summary>
    /// Releases through delete; the size argument is not used.
    /// </summary>
    internal static void DeallocateBytes(std.RenderContext* self, sbyte* _Ptr, uint __unnamed001)
    {
        Module1.delete((void*)_Ptr);
    }

    /// <summary>
    /// Copies one byte from _Right to _Left.
    /// </summary>
    internal static void AssignByte(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Sets the empty inline state of capacity 15, length 0 and a zero first byte; no memory is
    /// released here.
    /// </summary>
    internal static std.TextBuffer* CreateEmptyString(std.TextBuffer* self)
    {
        *(int*)((byte*)self + 20) = 15;
        *(int*)((byte*)self + 16) = 0;
        *(sbyte*)self = 0;
        return self;
    }

    /// <summary>
    /// Ignores both arguments; subscribing does nothing here.
    /// </summary>
    internal static void NoOpBarSubscribe(IBarListener* self, IBarSet* bs)
    {
    }

    /// <summary>
    /// Advances by one 4-byte slot, as the Tic iterators do.
    /// </summary>
    internal static std.j* AdvanceBarIterator(std.j* iterator)
    {
        *(int*)iterator += 4;
        return iterator;
    }

    /// <summary>
    /// Advances by one 4-byte slot.
    /// </summary>
    internal static std.g* AdvanceBarConstIterator(std.g* iterator)
    {
        *(int*)iterator += 4;
        return iterator;
    }

    /// <summary>
    /// Reads the stored word back as the element pointer.
    /// </summary>
    internal static IBarListener** BarIteratorPointer(std.j* iterator)
    {
        return (IBarListener**)*(void**)iterator;
    }

    /// <summary>
    /// Reads the stored word back as the element pointer.
    /// </summary>
    internal static IBarListener** BarConstIteratorPointer(std.g* iterator)
    {
        return (IBarListener**)*(void**)iterator;
    }

    /// <summary>
    /// Stores _Right truncated to 32 bits; SetBarConstIteratorPointer does the same.
    /// </summary>
    internal static std.g* SetBarIteratorPointer(std.g* iterator, IBarListener** _Right)
    {
        *(int*)iterator = (int)((long)((void*)_Right));
        return iterator;
    }

    internal static std.g* SetBarConstIteratorPointer(std.g* _Iter, IBarListener** _Right)
    {
        *(int*)_Iter = (int)((long)((void*)_Right));
        return _Iter;
    }

    /// <summary>
    /// Linear search for the first slot whose 32-bit value equals *_Val. It returns that slot, or
    /// _Last when none matches, and returns _First unchanged for an empty range. Example: with
    /// slots {A, B, C}, searching for B returns the second slot.
    /// </summary>
    internal static IBarListener** FindBarListener(IBarListener** _First, IBarListener** _Last, IBarListener** _Val)
    {
        bool hasRange = _First != _Last;
        if (hasRange)
        {
            // The wanted value is read once before the loop.
            uint value = (uint)(*(int*)_Val);
            while (*(int*)_First != (int)value)
            {
                _First = (IBarListener**)((byte*)_First + 4);
                bool atEnd = _First == _Last;
                if (atEnd)
                {
                    break;
                }
            }
        }
        return _First;
    }

    /// <summary>
    /// Reads the stored word back as the element pointer.
    /// </summary>
    internal static IBarListener** BarConstPointer(std.g* iterator)
    {
        return (IBarListener**)*(void**)iterator;
    }

    /// <summary>
    /// Copies the begin word at offset 0 into the iterator.
    /// </summary>
    internal static std.g* CopyBarIterator(std.cd* vector, std.g* iterator)
    {
        *(int*)iterator = *(int*)vector;
        return iterator;
    }

    /// <summary>
    /// Leaves the iterator unchanged.
    /// </summary>
    internal static void NoOpBarIteratorAssign(std.j* iterator, std.j* other)
    {
    }

    /// <summary>
    /// Iterators match when their stored 32-bit addresses are equal.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BarIteratorEquals(std.j* iterator, std.j* _Right)
    {
        return *(int*)iterator == *(int*)_Right;
    }

    /// <summary>
    /// Negation of BarIteratorEquals.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BarIteratorNotEquals(std.j* iterator, std.j* _Right)
    {
        return *(int*)iterator != *(int*)_Right;
    }

    /// <summary>
    /// Copies the end word at offset 4 into the iterator.
    /// </summary>
    internal static std.g* CopyBarEndIterator(std.cd* vector, std.g* iterator)
    {
        *(int*)iterator = *(int*)((byte*)vector + 4);
        return iterator;
    }

    /// <summary>
    /// Copies with memmove and returns _Dest plus the bytes copied, one past the last slot written;
    /// the tag is not read.
    /// </summary>
    internal static IBarListener** CopyBarRangeTagged(IBarListener** _First, IBarListener** _Last, IBarListener** _Dest, std._Scalar_ptr_iterator_tag __unnamed003)
    {
        uint byteCount = (uint)((long)((byte*)_Last - (byte*)_First >> 2) * 4L);
        Module1.memmove((void*)_Dest, (void*)_First, byteCount);
        return (IBarListener**)((byte*)_Dest + byteCount);
    }

    /// <summary>
    /// Same copy as CopyBarRangeTagged, without the tag.
    /// </summary>
    internal static IBarListener** CopyBarRange(IBarListener** _First, IBarListener** _Last, IBarListener** _Dest)
    {
        uint byteCount = (uint)((long)((byte*)_Last - (byte*)_First >> 2) * 4L);
        Module1.memmove((void*)_Dest, (void*)_First, byteCount);
        return (IBarListener**)((byte*)_Dest + byteCount);
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    internal static void NoOpIteratorBase(std._Iterator_base0* iterator, void* container)
    {
    }

    /// <summary>
    /// Stores _Parg truncated to 32 bits; _Pvector is not read.
    /// </summary>
    internal static std.j* InitBarIterator(std.j* iterator, IBarListener** _Parg, std._Container_base0* _Pvector)
    {
        *(int*)iterator = (int)((long)((void*)_Parg));
        return iterator;
    }

    /// <summary>
    /// Same as InitBarIterator.
    /// </summary>
    internal static std.g* InitBarConstIterator(std.g* iterator, IBarListener** _Parg, std._Container_base0* _Pvector)
    {
        *(int*)iterator = (int)((long)((void*)_Parg));
        return iterator;
    }

    /// <summary>
    /// Half-open check begin &lt;= _Ptr &lt; end on unsigned 32-bit addresses.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsBarPointerInRange(std.cd* vector, IBarListener** _Ptr)
    {
        return (uint)_Ptr < *(uint*)((byte*)vector + 4) && *(uint*)vector <= (uint)_Ptr;
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    internal static IBarListener** IdentityBarPointer(IBarListener** _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Writes *_Val into *_Ptr unless _Ptr is null; the finally cleanup calls the empty
    /// two-argument delete.
    /// </summary>
    internal static void ConstructBarElement(std.ReadOnlyFlag* allocator, IBarListener** _Ptr, IBarListener** _Val)
    {
        IBarListener** place = _Ptr;
        bool constructed = false;
        try
        {
            bool isNull = _Ptr == null;
            if (isNull)
            {
                constructed = true;
            }
            else
            {
                *_Ptr = *_Val;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                Module1.delete((void*)place, (void*)_Ptr);
            }
        }
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    internal static IBarListener** IdentityBarElementPointer(IBarListener** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Null-skipping copy of *_Src into *_Pdest; the allocator is not read.
    /// </summary>
    internal static void AssignBarElement(std.ReadOnlyFlag* _Alval, IBarListener** _Pdest, IBarListener** _Src)
    {
        IBarListener** place = _Pdest;
        bool constructed = false;
        try
        {
            bool isNull = _Pdest == null;
            if (isNull)
            {
                constructed = true;
            }
            else
            {
                *_Pdest = *_Src;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                Module1.delete((void*)place, (void*)_Pdest);
            }
        }
    }

    /// <summary>
    /// Leaves the allocation of _Count slots to btl with 0 as the second argument.
    /// </summary>
    internal static IBarListener** AllocateBarElements(std.ReadOnlyFlag* allocator, uint _Count)
    {
        return Module1.btl(_Count, 0);
    }

    /// <summary>
    /// Raw byte copy rounded to whole 4-byte slots; returns the slot after the last one written.
    /// </summary>
    internal static IBarListener** UninitializedCopyBars(IBarListener** _First, IBarListener** _Last, IBarListener** _Dest, std.ReadOnlyFlag* __unnamed003, IBarListener** __unnamed004, std._Scalar_ptr_iterator_tag __unnamed005)
    {
        uint byteCount = (uint)((long)((byte*)_Last - (byte*)_First >> 2) * 4L);
        return (IBarListener**)((byte*)Module1.memmove((void*)_Dest, (void*)_First, byteCount) + byteCount);
    }

    /// <summary>
    /// Returns null whatever its argument.
    /// </summary>
    internal static IBarListener** NullBarPointer(IBarListener** pointer)
    {
        return null;
    }

    /// <summary>
    /// Same memmove copy as UninitializedCopyBars.
    /// </summary>
    internal static IBarListener** CopyBarRangeAllocated(IBarListener** _First, IBarListener** _Last, IBarListener** _Dest, std.ReadOnlyFlag* _Al)
    {
        uint byteCount = (uint)((long)((byte*)_Last - (byte*)_First >> 2) * 4L);
        return (IBarListener**)((byte*)Module1.memmove((void*)_Dest, (void*)_First, byteCount) + byteCount);
    }

    /// <summary>
    /// Copies into _Ptr and returns the position after the copied slots.
    /// </summary>
    internal static IBarListener** CopyBarRangeToPointer(std.cd* vector, IBarListener** _First, IBarListener** _Last, IBarListener** _Ptr)
    {
        uint byteCount = (uint)((long)((byte*)_Last - (byte*)_First >> 2) * 4L);
        return (IBarListener**)((byte*)Module1.memmove((void*)_Ptr, (void*)_First, byteCount) + byteCount);
    }

    /// <summary>
    /// (end - begin) / 4, as in TicVectorSize.
    /// </summary>
    internal static uint BarVectorSize(std.cd* vector)
    {
        return (uint)(*(int*)((byte*)vector + 4) - *(int*)vector >> 2);
    }

    /// <summary>
    /// Entries are plain pointers, so there is nothing to destroy.
    /// </summary>
    internal static void DestroyBarRange(IBarListener** _First, IBarListener** _Last, std.ReadOnlyFlag* _Al, std._Scalar_ptr_iterator_tag __unnamed003)
    {
    }

    /// <summary>
    /// Returns a default tag value without inspecting the range.
    /// </summary>
    internal static std._Scalar_ptr_iterator_tag BarIteratorCategory(IBarListener** first, IBarListener** last)
    {
        return default(std._Scalar_ptr_iterator_tag);
    }

    internal static void DestroyBarRange(IBarListener** _First, IBarListener** _Last, std.ReadOnlyFlag* _Al)
    {
    }

    internal static void DestroyBarVectorRange(std.cd* vector, IBarListener** _First, IBarListener** _Last)
    {
    }

    /// <summary>
    /// Releases the block through delete; the count is ignored.
    /// </summary>
    internal static void DeallocateBarElements(std.ReadOnlyFlag* allocator, IBarListener** _Ptr, uint __unnamed001)
    {
        Module1.delete((void*)_Ptr);
    }

    /// <summary>
    /// (capacity word - begin) / 4.
    /// </summary>
    internal static uint BarVectorCapacity(std.cd* vector)
    {
        return (uint)(*(int*)((byte*)vector + 8) - *(int*)vector >> 2);
    }

    /// <summary>
    /// Same slot limit as TicMaxSize.
    /// </summary>
    internal static uint BarMaxSize(std.ReadOnlyFlag* allocator)
    {
        return 1073741823u;
    }

    internal static uint BarMaxCount(std.cd* vector)
    {
        return 1073741823u;
    }

    /// <summary>
    /// Same policy as CalculateTicGrowth: capacity 8 gives 12, and a request of 13 returns 13.
    /// </summary>
    internal static uint CalculateBarGrowth(std.cd* vector, uint _Count)
    {
        uint capacity = (uint)(*(int*)((byte*)vector + 8) - *(int*)vector >> 2);
        uint half = capacity >> 1;
        uint room = 1073741823u - half;
        uint grown;
        bool tooLarge = room < capacity;
        if (tooLarge)
        {
            grown = 0u;
        }
        else
        {
            grown = half + capacity;
        }
        bool tooSmall = grown < _Count;
        if (tooSmall)
        {
            grown = _Count;
        }
        return grown;
    }

    internal static void NoOpBarVectorRange(std.cd* vector, IBarListener** first, IBarListener** last)
    {
    }

    /// <summary>
    /// Placement form: returns _Where unchanged and allocates nothing.
    /// </summary>
    internal static void* @new(uint __unnamed000, void* _Where)
    {
        return _Where;
    }

    internal static void delete(void* block, void* place)
    {
    }

    /// <summary>
    /// Null-skipping copy of *_Val into *_Ptr, matching ConstructTicAt.
    /// </summary>
    internal static void ConstructBarAt(IBarListener** _Ptr, IBarListener** _Val)
    {
        void* place = _Ptr;
        IBarListener** target = _Ptr;
        bool constructed = false;
        try
        {
            bool isNull = _Ptr == null;
            if (isNull)
            {
                constructed = true;
            }
            else
            {
                *_Ptr = *_Val;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                Module1.delete((void*)target, place);
            }
        }
    }

    /// <summary>
    /// Same as ConstructBarAt; the allocator is not read.
    /// </summary>
    internal static void ConstructBarAtAllocator(std.ReadOnlyFlag* allocator, IBarListener** _Ptr, IBarListener** _Val)
    {
        void* place = _Ptr;
        IBarListener** target = _Ptr;
        bool constructed = false;
        try
        {
            bool isNull = _Ptr == null;
            if (isNull)
            {
                constructed = true;
            }
            else
            {
                *_Ptr = *_Val;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                Module1.delete((void*)target, place);
            }
        }
    }

    internal static IBarListener** IdentityBarPointerArg(IBarListener** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Null-skipping copy of *_Src into *_Pdest; the allocator is not read.
    /// </summary>
    internal static void AssignBarAtAllocator(std.ReadOnlyFlag* _Alval, IBarListener** _Pdest, IBarListener** _Src)
    {
        void* place = _Pdest;
        IBarListener** target = _Pdest;
        bool constructed = false;
        try
        {
            bool isNull = _Pdest == null;
            if (isNull)
            {
                constructed = true;
            }
            else
            {
                *_Pdest = *_Src;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                Module1.delete((void*)target, place);
            }
        }
    }

    /// <summary>
    /// Bar counterpart of InsertTicAtEnd, using bub for growth. The index of an internal _Val is
    /// saved before growing, so the source is found again from the begin word read afterward.
    /// </summary>
    internal static void InsertBarAtEnd(std.cd* vector, IBarListener** _Val)
    {
        uint last = *(uint*)((byte*)vector + 4);
        bool isInside = (uint)_Val < last && *(uint*)vector <= (uint)_Val;
        if (isInside)
        {
            long index = (long)((int)_Val - *(int*)vector) >> 2;
            bool isFull = last == *(uint*)((byte*)vector + 8);
            if (isFull)
            {
                Module1.bub(vector, 1u);
            }
            void* source = (void*)(index * 4 + *(int*)vector);
            void* target = *(void**)((byte*)vector + 4);
            void* place = target;
            bool constructed = false;
            try
            {
                bool isNull = target == null;
                if (isNull)
                {
                    constructed = true;
                }
                else
                {
                    *(int*)target = *(int*)source;
                    constructed = true;
                }
            }
            finally
            {
                if (!constructed)
                {
                    Module1.delete(place, target);
                }
            }
            *(int*)((byte*)vector + 4) += 4;
        }
        else
        {
            // _Val lies outside the storage, so it is read directly after any growth.
            bool isFull = last == *(uint*)((byte*)vector + 8);
            if (isFull)
            {
                Module1.bub(vector, 1u);
            }
            void* target = *(void**)((byte*)vector + 4);
            void* place = target;
            bool constructed = false;
            try
            {
                bool isNull = target == null;
                if (isNull)
                {
                    constructed = true;
                }
                else
                {
                    *(int*)target = *(int*)_Val;
                    constructed = true;
                }
            }
            finally
            {
                if (!constructed)
                {
                    Module1.delete(place, target);
                }
            }
            *(int*)((byte*)vector + 4) += 4;
        }
    }

    /// <summary>
    /// Returns the constant 1 without reading bar.
    /// </summary>
    internal static int BarCount(IBar* bar)
    {
        return 1;
    }

    /// <summary>
    /// Returns the constant 0.0 without reading bar.
    /// </summary>
    internal static double BarValue(IBar* bar)
    {
        return 0.0;
    }

    /// <summary>
    /// Zeroes the first byte of the buffers at offsets 4 and 260, leaving both as empty
    /// zero-terminated strings. It also clears the flag bytes at 324, 325 and 340 to 342 and the
    /// ints at 328, 332 and 336, so every Has accessor below then reports false.
    /// </summary>
    internal static void ResetContSymbolParser(DalleZo.Avalanche.MivoLinSuite.ContSymbolNameParser* parser)
    {
        *(sbyte*)((byte*)parser + 4) = 0;
        *(sbyte*)((byte*)parser + 260) = 0;
        *(sbyte*)((byte*)parser + 324) = 0;
        *(sbyte*)((byte*)parser + 325) = 0;
        *(int*)((byte*)parser + 328) = 0;
        *(int*)((byte*)parser + 332) = 0;
        *(int*)((byte*)parser + 336) = 0;
        *(sbyte*)((byte*)parser + 340) = 0;
        *(sbyte*)((byte*)parser + 341) = 0;
        *(sbyte*)((byte*)parser + 342) = 0;
    }

    /// <summary>
    /// Address of the buffer at offset 4; the next field starts at 260, leaving it 256 bytes.
    /// </summary>
    internal static sbyte* ContSymbolNameBuffer(DalleZo.Avalanche.MivoLinSuite.ContSymbolNameParser* parser)
    {
        return (sbyte*)((byte*)parser + 4);
    }

    /// <summary>
    /// Address of the buffer at offset 260; the byte at 324 follows, leaving it 64 bytes.
    /// </summary>
    internal static sbyte* ContSymbolExpiryBuffer(DalleZo.Avalanche.MivoLinSuite.ContSymbolNameParser* parser)
    {
        return (sbyte*)((byte*)parser + 260);
    }

    /// <summary>
    /// Reads byte 324 as unsigned; any nonzero value counts as set.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasParsedFlag(DalleZo.Avalanche.MivoLinSuite.ContSymbolNameParser* parser)
    {
        return *((byte*)parser + 324) != 0;
    }

    /// <summary>
    /// True for any nonzero byte at 325, the same byte SignCharacter returns.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasSignFlag(DalleZo.Avalanche.MivoLinSuite.ContSymbolNameParser* parser)
    {
        return *(sbyte*)((byte*)parser + 325) != 0;
    }

    /// <summary>
    /// Returns the raw byte at 325; 0 there is what HasSignFlag reads as absent.
    /// </summary>
    internal static sbyte SignCharacter(DalleZo.Avalanche.MivoLinSuite.ContSymbolNameParser* parser)
    {
        return *(sbyte*)((byte*)parser + 325);
    }

    /// <summary>
    /// Only strictly positive values count, so 0 and negative numbers read as absent.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasFirstNumber(DalleZo.Avalanche.MivoLinSuite.ContSymbolNameParser* parser)
    {
        return *(int*)((byte*)parser + 328) > 0;
    }

    /// <summary>
    /// Returns the int at 328 as stored, even when HasFirstNumber is false.
    /// </summary>
    internal static int FirstNumber(DalleZo.Avalanche.MivoLinSuite.ContSymbolNameParser* parser)
    {
        return *(int*)((byte*)parser + 328);
    }

    /// <summary>
    /// Same positive-only test, on the int at 332.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasSecondNumber(DalleZo.Avalanche.MivoLinSuite.ContSymbolNameParser* parser)
    {
        return *(int*)((byte*)parser + 332) > 0;
    }

    internal static int SecondNumber(DalleZo.Avalanche.MivoLinSuite.ContSymbolNameParser* parser)
    {
        return *(int*)((byte*)parser + 332);
    }

    /// <summary>
    /// Same positive-only test, on the int at 336.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasThirdNumber(DalleZo.Avalanche.MivoLinSuite.ContSymbolNameParser* parser)
    {
        return *(int*)((byte*)parser + 336) > 0;
    }

    internal static int ThirdNumber(DalleZo.Avalanche.MivoLinSuite.ContSymbolNameParser* parser)
    {
        return *(int*)((byte*)parser + 336);
    }
}
