/*
 * Provides low-level helpers that work on raw memory at fixed byte offsets: string-buffer resets,
 * 36-byte entry ranges that are copied, shifted, cleared and handed to sort routines, and
 * wide-string size and copy helpers. It also provides GCHandle wrappers through which native
 * listener objects reach managed snapshot, VWAP and time-series objects, plus wrappers over C
 * runtime time functions and a profile-string lookup. Narrow buffers keep capacity at offset 20,
 * length at 16 and inline characters or a heap pointer at 0, and a reset always leaves capacity
 * 15, length 0 and a zero first byte. Entries are walked by pointer difference divided by 36. Each
 * handle stores its GCHandle as a 32-bit value at offset 0, so it must be allocated before it is
 * read, set or freed.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal static partial class Module1
{
    /// <summary>
    /// Releases a narrow string buffer and puts it back into its empty inline state; the allocator
    /// argument is not read. A capacity of 16 or more means the characters live in a separately
    /// allocated block whose address sits at offset 0. Below that they are inline, so nothing is
    /// deleted.
    /// </summary>
    internal  unsafe static void ResetStringBuffer(std.EventSink* a, std.cz* _Ptr)
    {
        var b = (std.cz*)((long)_Ptr + 20L);
        // For example, capacity 15 leaves the inline bytes in place, while capacity 31 frees the
        // block first, before offset 0 is overwritten with the terminator.
        if (16u <= (uint)(*(int*)(void*) b))
        {
            delete(*(int*)((long)_Ptr + 0L));
        }

        *(int*)((long)_Ptr + 20L) = 15;
        *(int*)((long)_Ptr + 16L) = 0;
        *(sbyte*)((long)_Ptr + 0L) = 0;
    }

    internal  unsafe static void NoOpDeallocate(std.jh* a, int* _Ptr)
    {
    }

    /// <summary>
    /// Reads the 32-bit count kept at byte offset 8 of the object.
    /// </summary>
    internal  unsafe static uint GetStringCount(std.cx* a)
    {
        return (uint)(*(int*)((long)a + 8L));
    }

    internal  unsafe static std.bq* ResetToZero(std.bq* a)
    {
        *(int*)((long)a + 0L) = 0;
        return a;
    }

    internal  unsafe static std.bq* ConstructEmpty(std.bq* a)
    {
        cjz((std.es*)a);
        return a;
    }

    internal  unsafe static std.jd* ConstructAllocatorEmpty(std.jd* a)
    {
        ckc((std.jm*)a);
        return a;
    }

    /// <summary>
    /// Returns a fixed limit that ignores its argument; the other GetMax methods below work the
    /// same way.
    /// </summary>
    internal  unsafe static uint GetMaxStringSize(std.cx* a)
    {
        return 134217727u;
    }

    internal  unsafe static std.cy* ConstructEmptyBase(std.cy* a)
    {
        cjz((std.es*)a);
        return a;
    }

    internal  unsafe static std.es* InitZeroSize(std.es* a)
    {
        *(int*)((long)a + 0L) = 0;
        return a;
    }

    internal  unsafe static uint GetMaxCapacity(std.jg* a)
    {
        return 1073741823u;
    }

    internal  unsafe static uint GetMaxLength(std.EventSink* a)
    {
        return 134217727u;
    }

    internal  unsafe static uint GetMaxElements(std.jh* a)
    {
        return 1073741823u;
    }

    internal  unsafe static int* PassThroughInt(int* _Arg)
    {
        return _Arg;
    }

    internal  unsafe static std.cz* PassThroughBuffer(std.cz* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Returns a default tag value and never reads its arguments. The value only serves to pick an
    /// overload that takes this tag type.
    /// </summary>
    internal  unsafe static std._Nonscalar_ptr_iterator_tag MakeIteratorTag(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* a, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* b)
    {
        std._Nonscalar_ptr_iterator_tag dummy = default;
        return dummy;
    }

    /// <summary>
    /// Hands the range and allocator to clh, together with a zero and a default tag, and returns
    /// whatever clh returns.
    /// </summary>
    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* CopyRangeDefault(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _First, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Last, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Dest, std.LockToken* _Al)
    {
        std._Nonscalar_ptr_iterator_tag dummy = default;
        return clh(_First, _Last, _Dest, _Al, 0, dummy);
    }

    /// <summary>
    /// Resets the string inside each 36-byte entry in [_First, _Last), which begins 4 bytes into
    /// the entry. It frees a heap block only when the capacity field is 16 or more. An empty range
    /// does nothing.
    /// </summary>
    internal  unsafe static void DestroyStringRange(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _First, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Last, std.LockToken* _Al, std._Nonscalar_ptr_iterator_tag __unnamed003)
    {
        if (_First != _Last)
        {
            do
            {
                var a = (std.TextBuffer*)((long)_First + 4L);
                if (16u <= (uint)(*(int*)((long)a + 20L)))
                {
                    delete(*(int*)((long)a + 0L));
                }

                *(int*)((long)a + 20L) = 15;
                *(int*)((long)a + 16L) = 0;
                *(sbyte*)((long)a + 0L) = 0;
                // Steps to the next entry. The loop needs _Last - _First to be a multiple of 36,
                // or it never lands exactly on _Last.
                _First = (DalleZo.Avalanche.ESignalKitSuite.ContChainEntry*)((long)_First + 36L);
            } while (_First != _Last);
        }
    }

    /// <summary>
    /// Performs the same reset as ResetStringBuffer, but without an allocator parameter.
    /// </summary>
    internal  unsafe static void ClearStringBuffer(std.cz* _Ptr)
    {
        var a = (std.cz*)((long)_Ptr + 20L);
        if (16u <= (uint)(*(int*)(void*) a))
        {
            delete(*(int*)((long)_Ptr + 0L));
        }

        *(int*)((long)_Ptr + 20L) = 15;
        *(int*)((long)_Ptr + 16L) = 0;
        *(sbyte*)((long)_Ptr + 0L) = 0;
    }

    internal  unsafe static void NoOpRelease(int* _Ptr)
    {
    }

    internal  unsafe static std.jd* PassThroughAllocator(std.jd* _Arg)
    {
        return _Arg;
    }

    internal  unsafe static std.cy* PassThroughBase(std.cy* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies entry b into entry a field by field: first the string at offset 4, then the 32-bit
    /// value at offset 32. Returns a so calls can be chained.
    /// </summary>
    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* AssignEntry(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* a, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* b)
    {
        // Passes position 0 and count uint.MaxValue to bpd, together with the source string.
        bpd((std.TextBuffer*)((long)a + 4L), (std.TextBuffer*)((long)b + 4L), 0u, uint.MaxValue);
        *(int*)((long)a + 32L) = *(int*)((long)b + 32L);
        return a;
    }

    /// <summary>
    /// Resets the string like ClearStringBuffer. Then, if bit 0 of b is set, it also deletes the
    /// object itself and returns the now-freed address.
    /// </summary>
    internal  unsafe static void* DestroyStringBuffer(std.cz* a, uint b)
    {
        var d = (std.cz*)((long)a + 20L);
        if (16u <= (uint)(*(int*)(void*) d))
        {
            delete(*(int*)((long)a + 0L));
        }

        *(int*)((long)a + 20L) = 15;
        *(int*)((long)a + 16L) = 0;
        *(sbyte*)((long)a + 0L) = 0;
        // For example, b = 1 frees the object and b = 0 only empties the string; the higher bits
        // of b are ignored.
        if ((b & 1u) != 0u)
        {
            delete(a);
        }

        return a;
    }

    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.IContChainEntry* PassThroughInterface(DalleZo.Avalanche.ESignalKitSuite.IContChainEntry* a, DalleZo.Avalanche.ESignalKitSuite.IContChainEntry* b)
    {
        return a;
    }

    /// <summary>
    /// Calls clv only when the range holds at least two entries. The entry count is the byte
    /// distance divided by 36.
    /// </summary>
    internal  unsafe static void SortIfNeeded(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _First, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Last)
    {
        // For example, 72 bytes gives 2 entries and reaches clv, while 36 or 0 bytes gives 1 or 0
        // entries and returns at once.
        if (!(1 >= ((long)_Last - (long)_First) / 36L))
        {
            clv(_First, _Last, 0, 0);
        }
    }

    /// <summary>
    /// Calls cml on [_First, _Result) again and again, moving _Result back one entry after each
    /// call, until only one entry is left in front of it.
    /// </summary>
    internal  unsafe static void SortBackward(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _First, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Last)
    {
        var _Result = _Last;
        var _Count = (int)((long)_Last - (long)_First);
        // Trace for 3 entries (108 bytes): a call with _Last, then one with _Last - 36, then _Sz
        // falls to 36 and the loop stops, so cml runs twice. Fewer than 2 entries gives no call.
        if (1 < _Count / 36L)
        {
            var _Sz = _Count;
            do
            {
                cml(_First, _Result, 0);
                _Result = (DalleZo.Avalanche.ESignalKitSuite.ContChainEntry*)((long)_Result - 36L);
                _Sz = _Sz - 36;
            } while (1 < _Sz / 36L);
        }
    }

    internal  unsafe static void SortEntries(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _First, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Last)
    {
        clx(_First, _Last, 0);
    }

    /// <summary>
    /// Copies *_Src into *_Pdest when _Pdest is not null. A null destination is skipped silently.
    /// </summary>
    internal  unsafe static void ConstructIntAt(std.jh* _Alval, int* _Pdest, int* _Src)
    {
        var _Tmp = _Pdest;
        var Unwind = false;
        try
        {
            if (_Pdest != null)
            {
                *_Pdest = *_Src;
            }

            Unwind = true;
        }
        finally
        {
            // Unwind is set only after the copy finishes, so delete runs only if the copy throws
            // first.
            if (!Unwind)
            {
                delete(_Tmp, _Pdest);
            }
        }
    }

    internal  unsafe static void ConstructStringAt(std.EventSink* _Alval, std.cz* _Pdest, std.cz* _Src)
    {
        clo(_Alval, _Pdest, _Src);
    }

    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* PassThroughEntry(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Arg)
    {
        return _Arg;
    }

    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* GetNullEntry(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* a)
    {
        return null;
    }

    /// <summary>
    /// Resets the string held at offset 4 of one entry, the same way DestroyStringRange does for
    /// each element. The int at offset 32 is left as it is.
    /// </summary>
    internal  unsafe static void ResetEntryString(std.LockToken* _Alval, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Pdest)
    {
        var _Ptr = (std.TextBuffer*)((long)_Pdest + 4L);
        if (16u <= (uint)(*(int*)((long)_Ptr + 20L)))
        {
            delete(*(int*)((long)_Ptr + 0L));
        }

        *(int*)((long)_Ptr + 20L) = 15;
        *(int*)((long)_Ptr + 16L) = 0;
        *(sbyte*)((long)_Ptr + 0L) = 0;
    }

    internal  unsafe static std.jd* ForwardAllocator(std.jd* _Arg)
    {
        return _Arg;
    }

    internal  unsafe static std.cy* ForwardBase(std.cy* _Arg)
    {
        return _Arg;
    }

    internal  unsafe static void ResetEntryBuffer(std.LockToken* a, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Ptr)
    {
        var _Ptr2 = (std.TextBuffer*)((long)_Ptr + 4L);
        if (16u <= (uint)(*(int*)((long)_Ptr2 + 20L)))
        {
            delete(*(int*)((long)_Ptr2 + 0L));
        }

        *(int*)((long)_Ptr2 + 20L) = 15;
        *(int*)((long)_Ptr2 + 16L) = 0;
        *(sbyte*)((long)_Ptr2 + 0L) = 0;
    }

    /// <summary>
    /// Does the same as ConstructIntAt: a null target is skipped, and delete runs only on the
    /// exception path.
    /// </summary>
    internal  unsafe static void ConstructIntValueAt(std.jh* _Alval, int* _Ptr, int* _Val)
    {
        var _Tmp = _Ptr;
        var Unwind = false;
        try
        {
            if (_Ptr != null)
            {
                *_Ptr = *_Val;
            }

            Unwind = true;
        }
        finally
        {
            if (!Unwind)
            {
                delete(_Tmp, _Ptr);
            }
        }
    }

    /// <summary>
    /// Picks comparison points for cmb. Ranges of 40 entries or fewer get one call on first, middle
    /// and last. Larger ranges get three spaced groups, one near each end and one around _Mid, and
    /// then a final call on their centres.
    /// </summary>
    internal  unsafe static void MedianOfThree(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _First, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Mid, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Last)
    {
        var _Count = (int)(((long)_Last - (long)_First) / 36L);
        if (40 < _Count)
        {
            // For example, 47 entries gives _Step 6, so _Step1 is 216 bytes (6 entries) and _Step2
            // is 432 bytes (12 entries), each measured from _First, _Mid or _Last.
            var _Step = (uint)((_Count + 1) / 8);
            var _Step2 = (int)_Step * 72;
            var _Step1 = (int)_Step * 36;
            cmb(_First, (DalleZo.Avalanche.ESignalKitSuite.ContChainEntry*)((long)_First + _Step1), (DalleZo.Avalanche.ESignalKitSuite.ContChainEntry*)((long)_First + _Step2));
            cmb((DalleZo.Avalanche.ESignalKitSuite.ContChainEntry*)((long)_Mid - _Step1), _Mid, (DalleZo.Avalanche.ESignalKitSuite.ContChainEntry*)((long)_Mid + _Step1));
            var _Last1 = (DalleZo.Avalanche.ESignalKitSuite.ContChainEntry*)((long)_Last - _Step1);
            cmb((DalleZo.Avalanche.ESignalKitSuite.ContChainEntry*)((long)_Last - _Step2), _Last1, _Last);
            cmb((DalleZo.Avalanche.ESignalKitSuite.ContChainEntry*)((long)_First + _Step1), _Mid, _Last1);
        }
        else
        {
            cmb(_First, _Mid, _Last);
        }
    }

    internal  unsafe static void SortPair(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Left, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Right)
    {
        cmc(_Left, _Right);
    }

    /// <summary>
    /// Stores the two 32-bit pointer values one after the other, at offsets 0 and 4 of the pair,
    /// and returns the pair.
    /// </summary>
    internal  unsafe static std.fi* MakeEntryPair(std.fi* a, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry** _Val1, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry** _Val2)
    {
        *(int*)a = *(int*)_Val1;
        *(int*)((long)a + 4L) = *(int*)_Val2;
        return a;
    }

    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* ForwardEntry2(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Src)
    {
        return _Src;
    }

    internal  unsafe static int* GetNullIntPointer(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* a)
    {
        return null;
    }

    /// <summary>
    /// Works like SortBackward, but moves _Last itself down by one entry after each cml call, so
    /// the end handed to cml shrinks until only one entry remains.
    /// </summary>
    internal  unsafe static void ReverseSortRange(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _First, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Last)
    {
        var _Count = (int)((long)_Last - (long)_First);
        if (1 < _Count / 36L)
        {
            var _Sz = _Count;
            do
            {
                cml(_First, _Last, 0);
                _Last = (DalleZo.Avalanche.ESignalKitSuite.ContChainEntry*)((long)_Last - 36L);
                _Sz = _Sz - 36;
            } while (1 < _Sz / 36L);
        }
    }

    internal  unsafe static void ClearEntryBuffer(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Ptr)
    {
        var _Ptr2 = (std.TextBuffer*)((long)_Ptr + 4L);
        if (16u <= (uint)(*(int*)((long)_Ptr2 + 20L)))
        {
            delete(*(int*)((long)_Ptr2 + 0L));
        }

        *(int*)((long)_Ptr2 + 20L) = 15;
        *(int*)((long)_Ptr2 + 16L) = 0;
        *(sbyte*)((long)_Ptr2 + 0L) = 0;
    }

    /// <summary>
    /// Same as DestroyStringBuffer, but for an entry whose string starts 4 bytes in. Reading offset
    /// 4 of the entry gives the same heap pointer as reading offset 0 of d.
    /// </summary>
    internal  unsafe static void* DestroyEntryBuffer(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* a, uint b)
    {
        var d = (std.TextBuffer*)((long)a + 4L);
        if (16u <= (uint)(*(int*)((long)d + 20L)))
        {
            delete(*(int*)((long)a + 4L));
        }

        *(int*)((long)d + 20L) = 15;
        *(int*)((long)d + 16L) = 0;
        *(sbyte*)((long)d + 0L) = 0;
        if ((b & 1u) != 0u)
        {
            delete(a);
        }

        return a;
    }

    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ContChainEntry** PassThroughEntryPtr(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry** _Arg)
    {
        return _Arg;
    }

    internal  unsafe static std.fj* MakeEntryPtrPair(std.fj* a, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry** _Val1, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry** _Val2)
    {
        *(int*)a = *(int*)_Val1;
        *(int*)((long)a + 4L) = *(int*)_Val2;
        return a;
    }

    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* ForwardEntryRef(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Arg)
    {
        return _Arg;
    }

    internal  unsafe static void SortRangeDescending(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _First, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Last)
    {
        cml(_First, _Last, 0);
    }

    /// <summary>
    /// Passes a default tag, which selects the tagged overload below.
    /// </summary>
    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* MoveRangeBackward(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _First, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Last, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Dest)
    {
        std._Nonscalar_ptr_iterator_tag dummy = default;
        return MoveRangeBackward(_First, _Last, _Dest, dummy);
    }

    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ContChain** PassThroughContChainPtr(DalleZo.Avalanche.ESignalKitSuite.ContChain** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies [_First, _Last) into the 36-byte slots that end at _Dest, starting with the last
    /// entry, and returns the new start of the destination. Copying back to front keeps the source
    /// intact when the destination overlaps it further to the right.
    /// </summary>
    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* MoveRangeBackward(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _First, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Last, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Dest, std._Nonscalar_ptr_iterator_tag __unnamed003)
    {
        if (_First != _Last)
        {
            // _Srcptr2 tracks the int field at offset 32. It starts at that field of the slot just
            // past _Last and moves back 36 bytes before each copy.
            var _Srcptr2 = (DalleZo.Avalanche.ESignalKitSuite.ContChainEntry*)((long)_Last + 32L);
            do
            {
                _Srcptr2 = (DalleZo.Avalanche.ESignalKitSuite.ContChainEntry*)((long)_Srcptr2 - 36L);
                _Dest = (DalleZo.Avalanche.ESignalKitSuite.ContChainEntry*)((long)_Dest - 36L);
                // _Srcptr2 - 28 is offset 4 of the same source entry, where its string lives. The
                // loop ends once _Srcptr2 - 32, the start of the entry just copied, equals _First.
                bpd((std.TextBuffer*)((long)_Dest + 4L), (std.TextBuffer*)((long)_Srcptr2 - 28L), 0u, uint.MaxValue);
                *(int*)((long)_Dest + 32L) = *(int*)_Srcptr2;
            } while ((long)_Srcptr2 - 32L != (long)_First);
        }

        // For example, with 2 entries and _Dest = D, the entries go to D - 36 and D - 72, and D -
        // 72 is returned. For an empty range _Dest comes back unchanged.
        return _Dest;
    }

    /// <summary>
    /// Copies entry _First into _Dest, then calls cmg with _First, 0, the entry count of [_First,
    /// _Last) and _Val. The trailing int pointer is not read.
    /// </summary>
    internal  unsafe static void CopyEntryAndFill(DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _First, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Last, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Dest, DalleZo.Avalanche.ESignalKitSuite.ContChainEntry* _Val, int* __unnamed004)
    {
        bpd((std.TextBuffer*)((long)_Dest + 4L), (std.TextBuffer*)((long)_First + 4L), 0u, uint.MaxValue);
        *(int*)((long)_Dest + 32L) = *(int*)((long)_First + 32L);
        // The count is the byte distance divided by 36, so 3 entries (108 bytes) pass 3.
        cmg(_First, 0, (int)(((long)_Last - (long)_First) / 36L), _Val);
    }

    /// <summary>
    /// This method and the next five pass their arguments unchanged to the C runtime or Win32
    /// routine they call and return its result.
    /// </summary>
    internal  unsafe static sbyte* FormatTime32(int* _Time)
    {
        return _ctime32(_Time);
    }

    internal  unsafe static sbyte* FindCharInString(sbyte* _Str, int _Ch)
    {
        return ConvertToTimeString(_Str, _Ch);
    }

    internal  unsafe static uint GetPrivateProfileString(sbyte* lpAppName, sbyte* lpKeyName, sbyte* lpDefault, sbyte* lpReturnedString, uint nSize, sbyte* lpFileName)
    {
        return GetPrivateProfileStringA(lpAppName, lpKeyName, lpDefault, lpReturnedString, nSize, lpFileName);
    }

    internal  unsafe static int GetTime32(int* _Time)
    {
        return _time32(_Time);
    }

    internal  unsafe static TimeStruct* GetUtcTime32(int* _Time)
    {
        return _gmtime32(_Time);
    }

    internal  unsafe static int MakeTime32(TimeStruct* _Tm)
    {
        return _mktime32(_Tm);
    }

    /// <summary>
    /// Bar and tic listener callbacks ignore every event except back-fill completion. That one is
    /// forwarded to the snapshot whose GCHandle sits 4 bytes into the listener.
    /// </summary>
    internal  unsafe static void OnBackFillStart(DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot.MyBarSetListener* a, IBarSet* bs)
    {
    }

    internal  unsafe static void OnBackFillComplete2(DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot.MyBarSetListener* a, IBarSet* bs)
    {
        // GetSnapshot casts the handle target. A handle that is empty or freed therefore yields
        // null here, and calling through it throws.
        GetSnapshot((SnapshotHandle*)((long)a + 4L)).OnBackFillComplete();
    }

    internal  unsafe static void OnBarUpdate2(DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot.MyBarSetListener* a, IBarSet* bs, IBar* b)
    {
    }

    internal  unsafe static void OnBarError2(DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot.MyBarSetListener* a, IBarSet* bs, int nCode)
    {
    }

    internal  unsafe static void OnBarSetReset(DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot.MyBarSetListener* a, IBarSet* bs)
    {
    }

    internal  unsafe static void OnBarSetClosed(DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot.MyBarSetListener* a, IBarSet* bs)
    {
    }

    internal  unsafe static void OnTicSetStart(DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot.MyTicSetListener* a, ITicSet* bs)
    {
    }

    internal  unsafe static void OnTicBackFillComplete2(DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot.MyTicSetListener* a, ITicSet* bs)
    {
        GetSnapshot((SnapshotHandle*)((long)a + 4L)).OnTicBackFillComplete();
    }

    internal  unsafe static void OnTicUpdate2(DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot.MyTicSetListener* a, ITicSet* bs, ITic* b)
    {
    }

    internal  unsafe static void OnTicError2(DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot.MyTicSetListener* a, ITicSet* ts, int nCode)
    {
    }

    internal  unsafe static void OnTicAdded(DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot.MyTicSetListener* a, ITicSet* ts, ITic* b)
    {
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and stores it as a 32-bit value at offset 0. It
    /// must be released later with FreeSnapshotHandle.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal  unsafe static SnapshotHandle* AllocateEmptyHandle(SnapshotHandle* a)
    {
        var t = (IntPtr)GCHandle.Alloc(null);
        *(int*)a = (int)t;
        return a;
    }

    /// <summary>
    /// Allocates a GCHandle that keeps t reachable for the garbage collector until the handle is
    /// freed.
    /// </summary>
    internal  unsafe static SnapshotHandle* AllocateSnapshotHandle(SnapshotHandle* a, DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot t)
    {
        var p = (IntPtr)GCHandle.Alloc(t);
        *(int*)a = (int)p;
        return a;
    }

    /// <summary>
    /// Frees the GCHandle and writes 0 so the handle reads as cleared. Freeing a second time would
    /// build a GCHandle from 0 instead of the freed value.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal  unsafe static void FreeSnapshotHandle(SnapshotHandle* a)
    {
        var p = new IntPtr(*(int*)a);
        var gch = (GCHandle)p;
        gch.Free();
        *(int*)a = 0;
    }

    /// <summary>
    /// Makes a's handle point at the object that r's handle holds. Both handles then refer to the
    /// same snapshot, and each must still be freed on its own.
    /// </summary>
    internal  unsafe static SnapshotHandle* SetSnapshotTarget(SnapshotHandle* a, SnapshotHandle* r)
    {
        IntPtr p;
        var cs = ReadSnapshot(r);
        p = new IntPtr(*(int*)a);
        var gch = (GCHandle)p;
        gch.Target = cs;
        return a;
    }

    /// <summary>
    /// GetSnapshot and ReadSnapshot have the same body. A handle whose target is some other type
    /// throws InvalidCastException.
    /// </summary>
    [SecuritySafeCritical]
    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot GetSnapshot(SnapshotHandle* a)
    {
        var p = new IntPtr(*(int*)a);
        var gch = (GCHandle)p;
        return (DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot)gch.Target;
    }

    [SecuritySafeCritical]
    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot ReadSnapshot(SnapshotHandle* a)
    {
        var p = new IntPtr(*(int*)a);
        var gch = (GCHandle)p;
        return (DalleZo.Avalanche.ESignalKitSuite.ESignalTimeSeriesSnapshot)gch.Target;
    }

    /// <summary>
    /// Forwards b and d to the managed VWAP object only while its handle still has a target. A null
    /// target drops the update without raising an error.
    /// </summary>
    internal  unsafe static void NotifyVwapCalcUpdate(DalleZo.Avalanche.ESignalKitSuite.VWAPCalculation* a, double b, [MarshalAs(UnmanagedType.U1)] bool d)
    {
        // The handle is read twice, once for this check and once for the call.
        if (GetVwapCalc((VwapCalcHandle*)a) != null)
        {
            ReadVwapCalc((VwapCalcHandle*)a).OnVWAPCalcUpdate(b, d);
        }
    }

    [SecuritySafeCritical]
    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ESignalVWAPCalc GetVwapCalc(VwapCalcHandle* a)
    {
        var p = new IntPtr(*(int*)a);
        var gch = (GCHandle)p;
        return (DalleZo.Avalanche.ESignalKitSuite.ESignalVWAPCalc)gch.Target;
    }

    [SecuritySafeCritical]
    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.ESignalVWAPCalc ReadVwapCalc(VwapCalcHandle* a)
    {
        var p = new IntPtr(*(int*)a);
        var gch = (GCHandle)p;
        return (DalleZo.Avalanche.ESignalKitSuite.ESignalVWAPCalc)gch.Target;
    }

    /// <summary>
    /// The random-access listeners below always forward to the time series whose handle sits at
    /// offset 4, passing on the bar or error code where one is given.
    /// </summary>
    internal  unsafe static void OnBarBackFill2(DalleZo.Avalanche.ESignalKitSuite.EsigRandomAccessBarSetListener* a, IBarSet* bs)
    {
        GetTimeSeries((TimeSeriesHandle*)((long)a + 4L)).OnBarBackFill();
    }

    internal  unsafe static void OnBarBackFillEnd(DalleZo.Avalanche.ESignalKitSuite.EsigRandomAccessBarSetListener* a, IBarSet* bs)
    {
        GetTimeSeries((TimeSeriesHandle*)((long)a + 4L)).OnBarBackFillComplete();
    }

    internal  unsafe static void OnBarUpdateRandom(DalleZo.Avalanche.ESignalKitSuite.EsigRandomAccessBarSetListener* a, IBarSet* bs, IBar* b)
    {
        GetTimeSeries((TimeSeriesHandle*)((long)a + 4L)).OnBarUpdate(b);
    }

    internal  unsafe static void OnBarErrorRandom(DalleZo.Avalanche.ESignalKitSuite.EsigRandomAccessBarSetListener* a, IBarSet* bs, int nCode)
    {
        GetTimeSeries((TimeSeriesHandle*)((long)a + 4L)).OnBarError(nCode);
    }

    internal  unsafe static void OnBarSetReset(DalleZo.Avalanche.ESignalKitSuite.EsigRandomAccessBarSetListener* a, IBarSet* bs)
    {
        GetTimeSeries((TimeSeriesHandle*)((long)a + 4L));
    }

    internal  unsafe static void OnBarSetClosed(DalleZo.Avalanche.ESignalKitSuite.EsigRandomAccessBarSetListener* a, IBarSet* bs)
    {
        GetTimeSeries((TimeSeriesHandle*)((long)a + 4L));
    }

    [SecuritySafeCritical]
    internal  unsafe static DalleZo.Avalanche.ESignalKitSuite.EsigRandomAccessTimeSeries GetTimeSeries(TimeSeriesHandle* a)
    {
        var p = new IntPtr(*(int*)a);
        var gch = (GCHandle)p;
        return (DalleZo.Avalanche.ESignalKitSuite.EsigRandomAccessTimeSeries)gch.Target;
    }

    /// <summary>
    /// Returns whole seconds since 1970-01-01 00:00. The DateTime Kind is ignored, and the double
    /// is truncated toward zero.
    /// </summary>
    internal static int ToTimeT(DateTime t)
    {
        var start = new DateTime(1970, 1, 1);
        var diff = t.Subtract(start);
        // For example, 1970-01-02 12:00 gives 129600, and a time before 1970 gives a negative
        // result.
        return (int)diff.TotalSeconds;
    }

    /// <summary>
    /// Same pattern as AllocateEmptyHandle, but for IDisposable targets. SetDisposableTarget fills
    /// the handle in later.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal  unsafe static DisposableHandle* AllocateDisposableHandle(DisposableHandle* a)
    {
        var t = (IntPtr)GCHandle.Alloc(null);
        *(int*)a = (int)t;
        return a;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal  unsafe static void FreeDisposableHandle(DisposableHandle* a)
    {
        var p = new IntPtr(*(int*)a);
        var gch = (GCHandle)p;
        gch.Free();
        *(int*)a = 0;
    }

    /// <summary>
    /// Replaces the target of an already allocated handle. If the handle has already been freed,
    /// setting the target is not possible.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal  unsafe static DisposableHandle* SetDisposableTarget(DisposableHandle* a, IDisposable t)
    {
        var p = new IntPtr(*(int*)a);
        var gch = (GCHandle)p;
        gch.Target = t;
        return a;
    }

    [SecuritySafeCritical]
    internal  unsafe static IDisposable GetDisposable(DisposableHandle* a)
    {
        var p = new IntPtr(*(int*)a);
        var gch = (GCHandle)p;
        return (IDisposable)gch.Target;
    }

    [SecuritySafeCritical]
    internal  unsafe static IDisposable ReadDisposable(DisposableHandle* a)
    {
        var p = new IntPtr(*(int*)a);
        var gch = (GCHandle)p;
        return (IDisposable)gch.Target;
    }

    /// <summary>
    /// Builds one TradingSession from the clock times of startTime and endTime, in minutes after
    /// midnight, and lets CanonicalSession.BreakDown split it. The dates and the symbol and market
    /// arguments are not read. An intradayMinutes of 0 throws DivideByZeroException.
    /// </summary>
    internal  unsafe static DalleZo.Avalanche.TimeSeriesSuite.CanonicalSession[] BuildCanonicalSessions(DalleZo.Avalanche.SymbolName symbolName, IMarketInfo* marketInfo, DateTime startTime, DateTime endTime, int intradayMinutes)
    {
        int beginTotalMinutes, endTotalMinutes;
        var sessions = new DalleZo.Avalanche.TimeSeriesSuite.TradingSession[1];
        var startMinutes = startTime.Hour * 60;
        beginTotalMinutes = startTime.Minute + startMinutes;
        var endMinutes = endTime.Hour * 60;
        endTotalMinutes = endTime.Minute + endMinutes;
        // If the span is not a whole number of intervals, the end is pushed forward to the next
        // boundary. For example, 09:30 to 16:10 with 60 gives 570 and 970; 400 % 60 = 40, so the
        // end becomes 990 (16:30).
        var extraMinutes = (endTotalMinutes - beginTotalMinutes) % intradayMinutes;
        if (extraMinutes != 0)
        {
            endTotalMinutes = intradayMinutes - extraMinutes + endTotalMinutes;
            // Integer division by -1440 truncates toward zero, so 1500 gives -1 * 1440 + 1500 =
            // 60. An end of exactly 1440 is kept, because the test is strictly greater.
            if (endTotalMinutes > 1440)
            {
                endTotalMinutes = endTotalMinutes / -1440 * 1440 + endTotalMinutes;
            }
        }

        // The first constructor argument is passed as the fixed value 127.
        DalleZo.Avalanche.TimeSeriesSuite.TradingSession item = new DalleZo.Avalanche.TimeSeriesSuite.TradingSession(127, beginTotalMinutes, endTotalMinutes);
        sessions[0] = item;
        // A zero offset is passed, so BreakDown applies no shift.
        var canonicalOffset = TimeSpan.FromMinutes(0.0d);
        return DalleZo.Avalanche.TimeSeriesSuite.CanonicalSession.BreakDown(sessions, canonicalOffset);
    }

    [SpecialName]
    internal  unsafe static std._Exception_ptr* AssignExceptionPtr(std._Exception_ptr* a, std._Exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy(a, _Rhs);
        return a;
    }

    /// <summary>
    /// Converts the character count to bytes by shifting left once, since each char is 2 bytes; for
    /// example, 5 chars move 10 bytes. memmove copes with overlapping ranges.
    /// </summary>
    internal  unsafe static char* wmemmove(char* _S1, char* _S2, uint _N)
    {
        return (char*)memmove(_S1, _S2, _N << 1);
    }

    internal  unsafe static char* CopyWideChars(char* _First1, char* _First2, uint _Count)
    {
        return (char*)memmove(_First1, _First2, _Count << 1);
    }

    /// <summary>
    /// Copies a single 16-bit character as raw bits.
    /// </summary>
    internal  unsafe static void CopyWideChar(char* _Left, char* _Right)
    {
        *(ushort*)_Left = *(ushort*)_Right;
    }

    /// <summary>
    /// Copies the first 32-bit field of the parent into the iterator. A null parent leaves the
    /// iterator unchanged.
    /// </summary>
    internal  unsafe static void AssignContainerParent(std._Iterator_base12* a, std._Container_base12* _Parent)
    {
        if (_Parent != null)
        {
            *(int*)a = *(int*)_Parent;
        }
    }

    [SpecialName]
    internal  unsafe static std.kn* CopyAssignKn(std.kn* a, std.kn* b)
    {
        return a;
    }

    internal  unsafe static void DestroyRuntimeError(std.runtime_error* a)
    {
        DestroyException((std.exception*)a);
    }

    /// <summary>
    /// Copies the facet pointer and then adds a reference to that facet, which both locales now
    /// share.
    /// </summary>
    [SpecialName]
    internal  unsafe static std.locale* AssignLocale(std.locale* a, std.locale* _Right)
    {
        var t = *(int*)_Right;
        *(int*)a = t;
        AddRefLocaleFacet(t);
        return a;
    }

    internal  unsafe static void DestroySystemError(std.system_error* a)
    {
        DestroyException((std.exception*)a);
    }

    internal  unsafe static void DestroyIosFailure(std.ios_base.failure* a)
    {
        DestroyException((std.exception*)a);
    }

    [SpecialName]
    internal  unsafe static std.kx* AssignString(std.kx* a, std.kx* _Right)
    {
        *(int*)((long)a + 20L) = 7;
        *(int*)((long)a + 16L) = 0;
        *(short*)((long)a + 0L) = 0;
        // The target is first set to an empty inline wide string (capacity 7, length 0, terminator
        // 0). After that, cpa copies _Right from position 0 with count uint.MaxValue.
        cpa(a, _Right, 0u, uint.MaxValue);
        return a;
    }

    /// <summary>
    /// Wide-string version of the reset. A capacity of 8 or more means a heap block, and the reset
    /// leaves capacity 7, length 0 and a zero first char.
    /// </summary>
    internal  unsafe static void ClearString(std.kx* a)
    {
        if (8u <= (uint)(*(int*)((long)a + 20L)))
        {
            delete(*(int*)((long)a + 0L));
        }

        *(int*)((long)a + 20L) = 7;
        *(int*)((long)a + 16L) = 0;
        *(short*)((long)a + 0L) = 0;
    }

    internal  unsafe static uint GetStringLength(std.kx* a)
    {
        return (uint)(*(int*)((long)a + 16L));
    }

    internal  unsafe static std.lz* InitWithAllocator(std.lz* a, std.lu* _Al)
    {
        return a;
    }

    internal  unsafe static void NoOpDestroy(std.lz* a)
    {
    }

    [SpecialName]
    internal  unsafe static std.lu* AssignAllocator(std.lu* a, std.lu* b)
    {
        return a;
    }

    /// <summary>
    /// Sets the length and writes a 16-bit zero just after the last character. It does not check
    /// _Newsize against the capacity.
    /// </summary>
    internal  unsafe static void SetStringSize(std.kx* a, uint _Newsize)
    {
        *(int*)((long)a + 16L) = (int)_Newsize;
        char* buffer;
        // Capacity decides where the characters are: at the heap pointer when it is 8 or more,
        // otherwise inline at the start of the object.
        if (8u <= (uint)(*(int*)((long)a + 20L)))
        {
            buffer = (char*)(*(int*)((long)a + 0L));
        }
        else
        {
            buffer = (char*)a;
        }

        *(short*)((int)(_Newsize * 2u) + (long)buffer) = 0;
    }

    /// <summary>
    /// The element count is not used; delete gets only the pointer.
    /// </summary>
    internal  unsafe static void DeallocateBuffer(std.lu* a, char* _Ptr, uint __unnamed001)
    {
        delete(_Ptr);
    }

    internal  unsafe static uint GetMaxStringLength(std.kx* a)
    {
        return 2147483646u;
    }

    /// <summary>
    /// Passes the count to cpq with a zero second argument and returns the pointer it gives back.
    /// </summary>
    internal  unsafe static char* AllocateChars(std.lu* a, uint _Count)
    {
        return cpq(_Count, 0);
    }

    internal  unsafe static uint GetMaxAllocSize(std.lu* a)
    {
        return 2147483647u;
    }

    /// <summary>
    /// Reports false only while the stored reason still equals uint.MaxValue; every other value,
    /// including 0, counts as initialized.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainInitialized()
    {
        int num;
        if (__native_dllmain_reason == uint.MaxValue)
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        return (byte)num != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsProcessAttach()
    {
        // Compares against 1, the Windows DllMain reason for process attach.
        return (byte)((__native_dllmain_reason == 1u) ? 1 : 0) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsProcessDetach()
    {
        // Compares against 0, the Windows DllMain reason for process detach.
        return (byte)((__native_dllmain_reason == 0u) ? 1 : 0) != 0;
    }
}
