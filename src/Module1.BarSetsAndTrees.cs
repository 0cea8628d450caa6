/*
 * Lets native structures hold managed objects. A GCHandle value is stored as a 32-bit int in a raw
 * slot and is converted back and cast to the expected type when read. The rest of the module works
 * on raw pointers at fixed byte offsets. It covers a date type that counts whole days since the
 * epoch and a vector of 36-byte entries that grows and destroys its contents. It also has
 * accessors for tree and set nodes, which keep link words at offsets 0, 4 and 8 and a nil flag
 * that stops teardown. Bar-set proxy calls go through the word at offset 44. A repository
 * singleton is created lazily in a static field. A handle must be allocated before it is read or
 * retargeted, and FreeHandle zeroes the slot after freeing.
 */
using System;

using System.Security;
using System.Runtime.InteropServices;
using System.Diagnostics;

using DalleZo.Avalanche.MivoLinSuite;
using std;


unsafe partial class Module1
{
	/// <summary>
	/// Allocates a normal GCHandle with no target and writes its value into the first four bytes of
	/// the slot, so SetHandleTarget can aim it at an object later.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal static HandleSlot* AllocNullHandle(HandleSlot* a)
	{
		IntPtr h = (IntPtr)GCHandle.Alloc(null);
		*(int*)a = (int)h.ToPointer();
		return a;
	}
	/// <summary>
	/// Same as AllocNullHandle, but the handle keeps t reachable until FreeHandle releases it.
	/// </summary>
	internal static HandleSlot* AllocNewsHandle(HandleSlot* a, VelleMexNewsCollection t)
	{
		IntPtr h = (IntPtr)GCHandle.Alloc(t);
		*(int*)a = (int)h.ToPointer();
		return a;
	}
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void FreeHandle(HandleSlot* a)
	{
		// Rebuilds the handle from the stored int and frees it; the slot is then zeroed so the
		// stale handle value cannot be read again.
		IntPtr h = new IntPtr(*(int*)a);
		GCHandle i = (GCHandle)h;
		i.Free();
		*(int*)a = 0;
	}
	/// <summary>
	/// Resolves the object behind r and retargets a's existing handle to it, so two separate
	/// handles end up referring to the same collection without allocating a new one.
	/// </summary>
	internal static HandleSlot* SetHandleTarget(HandleSlot* a, HandleSlot* r)
	{
		IntPtr i;
		VelleMexNewsCollection t = ResolveNewsCollection(r);
		i = new IntPtr(*(int*)a);
		GCHandle h = (GCHandle)i;
		h.Target = t;
		return a;
	}
	/// <summary>
	/// Each getter below reads the int in the slot, converts it back to a GCHandle and casts the
	/// target; a handle with no target gives null, and a target of another type makes the cast
	/// throw.
	/// </summary>
	[SecuritySafeCritical]
	internal static VelleMexNewsCollection GetNewsCollection(HandleSlot* a)
	{
		IntPtr h = new IntPtr(*(int*)a);
		GCHandle i = (GCHandle)h;
		return (VelleMexNewsCollection)i.Target;
	}
	[SecuritySafeCritical]
	internal static VelleMexMarketDepth GetMarketDepth(MarketDepthHandle* a)
	{
		IntPtr h = new IntPtr(*(int*)a);
		GCHandle i = (GCHandle)h;
		return (VelleMexMarketDepth)i.Target;
	}
	[SecuritySafeCritical]
	internal static ConnectionStatusConverter GetConnectionStatusConverter2(ConnectionStatusHandle* a)
	{
		IntPtr h = new IntPtr(*(int*)a);
		GCHandle i = (GCHandle)h;
		return (ConnectionStatusConverter)i.Target;
	}
	[SecuritySafeCritical]
	internal static MivoLin GetKit2(KitHandle* a)
	{
		IntPtr h = new IntPtr(*(int*)a);
		GCHandle i = (GCHandle)h;
		return (MivoLin)i.Target;
	}
	[SecuritySafeCritical]
	internal static VelleMexRecord GetRecord2(RecordHandle* a)
	{
		IntPtr h = new IntPtr(*(int*)a);
		GCHandle i = (GCHandle)h;
		return (VelleMexRecord)i.Target;
	}
	[SecuritySafeCritical]
	internal static VelleMexHistoricRecord GetHistoricRecord2(HistoricRecordHandle* a)
	{
		IntPtr h = new IntPtr(*(int*)a);
		GCHandle i = (GCHandle)h;
		return (VelleMexHistoricRecord)i.Target;
	}
	/// <summary>
	/// Performs the same read as GetNewsCollection; SetHandleTarget uses it to get the source
	/// object.
	/// </summary>
	[SecuritySafeCritical]
	internal static VelleMexNewsCollection ResolveNewsCollection(HandleSlot* a)
	{
		IntPtr h = new IntPtr(*(int*)a);
		GCHandle i = (GCHandle)h;
		return (VelleMexNewsCollection)i.Target;
	}

	internal static void OnStatusChanged(IStatusListener* a, int iStatus)
	{
	}
	internal static void HandleStatusEvent(IStatusListener* a, int iStatus)
	{
	}
	/// <summary>
	/// Reports that quotes are accepted, whatever the listener.
	/// </summary>
	internal static int CanReceiveQuotes(IQuoteListener* a)
	{
		return 1;
	}
	internal static void OnQuoteEvent(IQuoteListener* a, IQuote* q, CidEvents.IEvent* pCID)
	{
	}
	/// <summary>
	/// Zeroes a 2-byte field at offset 0, a byte at offset 2 and ints at offsets 4 and 8; the byte
	/// at offset 3 is not written.
	/// </summary>
	internal static CidEvents.Identifier* ResetIdentifier(CidEvents.Identifier* a)
	{
		*(short*)a = 0;
		*(sbyte*)((int)a + 2) = 0;
		*(int*)((int)a + 4) = 0;
		*(int*)((int)a + 8) = 0;
		return a;
	}
	/// <summary>
	/// The notifier is embedded at offset 28 of the proxy, and the proxy itself is passed as the
	/// bar set; DetachBarsetNotifier uses the same embedded notifier.
	/// </summary>
	internal static void AttachBarsetNotifier(OneMinuteBarSetProxy* a)
	{
		bsj((BarsetNotifier*)((int)a + 28), (IBarSet*)a);
	}
	internal static void DetachBarsetNotifier(OneMinuteBarSetProxy* a)
	{
		bse((BarsetNotifier*)((int)a + 28), (IBarSet*)a);
	}
	/// <summary>
	/// Reports the bar set as ready unconditionally.
	/// </summary>
	internal static int IsBarsetReady(OneMinuteBarSetProxy* a)
	{
		return 1;
	}
	/// <summary>
	/// This query and the ones below all pass the word at offset 44 first and the proxy second, so
	/// their behaviour depends on what that word holds.
	/// </summary>
	internal static int GetBarCount(OneMinuteBarSetProxy* a)
	{
		return cbe(*(int*)((int)a + 44), a);
	}
	internal static int GetBarsetSize(OneMinuteBarSetProxy* a)
	{
		return cbh(*(int*)((int)a + 44), a);
	}
	internal static IBar* GetBarAt(OneMinuteBarSetProxy* a, int i)
	{
		return cbi(*(int*)((int)a + 44), a, i);
	}
	internal static int RequestBackfill(OneMinuteBarSetProxy* a, int nBackfill)
	{
		return cbk(*(int*)((int)a + 44), a, nBackfill);
	}
	internal static void SwapBarsetAtTime(OneMinuteBarSetProxy* a, int time, int forceSwap)
	{
		cbl(*(int*)((int)a + 44), a, time, forceSwap);
	}
	internal static void SwapBarsetByCount(OneMinuteBarSetProxy* a, uint count, int forceSwap)
	{
		cbm(*(int*)((int)a + 44), a, count, forceSwap);
	}

	/// <summary>
	/// Copies the head pointer at offset 4 into b and returns b, the out-parameter style used by
	/// every iterator helper here.
	/// </summary>
	internal static std.ListProxy* CopyIteratorTarget(std.SetOwner* a, std.ListProxy* b)
	{
		*(int*)b = *(int*)((int)a + 4);
		return b;
	}
	/// <summary>
	/// The node value starts 12 bytes in, after three link words; GetNodeKeyAddress returns the
	/// same address.
	/// </summary>
	internal static std.MapValue* GetNodeValueAddress(std.ListIterator* a)
	{
		return (std.MapValue*)(*(int*)a + 12);
	}
	internal static std.ListProxy* FindBarsetIterator(std.SetOwner* a,
		std.ListProxy* b, OneMinuteBarSetProxy** _Keyval)
	{
		*(int*)b = (int)cvo(a, _Keyval);
		return b;
	}
	internal static std.MapValue* GetNodeKeyAddress(std.ListIterator* a)
	{
		return (std.MapValue*)(*(int*)a + 12);
	}

	/// <summary>
	/// Divides by 86400 to count whole days, e.g. 172800 becomes 2 and 86399 becomes 0; any
	/// negative input stores -1, the invalid marker IsDateValid tests.
	/// </summary>
	internal static EasyDate* SetDateFromSeconds(EasyDate* a, int t)
	{
		int d;
		if (t >= 0)
			d = t / 86400;
		else
			d = -1;
		*(int*)a = d;
		return a;
	}
	[return : MarshalAs(UnmanagedType.U1)]
	internal static bool IsDateValid(EasyDate* a)
	{
		int t = *(int*)a;
		return t >= 0;
	}

	/// <summary>
	/// _mktime32 reads the struct as local time and returns -1 on failure, which becomes the
	/// invalid day -1.
	/// </summary>
	internal static void SetDateFromTm(EasyDate* a, TimeStruct* t)
	{
		int d;
		int i = _mktime32(t);
		if (i >= 0) {
			d = i / 86400;
		} else {
			d = -1;
		}
		*(int*)a = d;
	}
	internal static void SetDateFromUnixTime(EasyDate* a, int t)
	{
		int d;
		if (t >= 0)
			d = t / 86400;
		else
			d = -1;
		*(int*)a = d;
	}
	/// <summary>
	/// Rebuilds seconds from the day and time of day, e.g. day 2 at 1:00:30 gives
	/// ((2*24+1)*60+0)*60+30 = 176430; h, m and s are not range-checked, and an invalid date gives
	/// -1.
	/// </summary>
	internal static int ToTotalSeconds(EasyDate* a, int h, int m, int s)
	{
		int d = *(int*)a;
		if (d < 0)
			return -1;
		else
			return ((d*24+h)*60+m)*60+s;
	}
	/// <summary>
	/// An invalid date is left unchanged and returns false. Otherwise the sum is stored even if
	/// negative, e.g. day 3 plus -5 stores -2, returns false and leaves the date invalid.
	/// </summary>
	[return : MarshalAs(UnmanagedType.U1)]
	internal static bool AddDays(EasyDate* a, int nDays)
	{
		int d;
		int t = *(int*)a;
		if (t < 0)
			return false;

		d = nDays+t;
		*(int*)a = d;
		return d >= 0;
	}
	internal static EasyDate* SetDateToNow(EasyDate* a)
	{
		int d;
		// _time32(null) returns the current time in seconds, which is then reduced to a day count
		// as in SetDateFromSeconds.
		int t = _time32(null);
		if (t >= 0)
			d = t / 86400;
		else
			d = -1;
		*(int*)a = d;
		return a;
	}

	internal static int GetEntryCount(ContChain* a)
	{
		// Begin and end pointers sit at offsets 32 and 36, and entries are 36 bytes, so pointers
		// 108 bytes apart give 3 entries.
		return (*(int*)((int)a + 32 + 4) - *(int*)((int)a + 32)) / 36;
	}
	internal static void ClearEntry(ContChainEntry* a)
	{
		// The entry's string starts at offset 4. A value of 16 or more at offset 20 means the
		// first word is a heap pointer to delete. The string then becomes empty: 15 at offset 20,
		// length 0 at offset 16 and a zero first byte.
		std.TextBuffer* s = (std.TextBuffer*)((int)a + 4);
		if (16u <= (uint)*(int*)((int)s + 20)) {
			delete((void*)*(int*)s);
		}
		*(int*)((int)s + 20) = 15;
		*(int*)((int)s + 16) = 0;
		*(sbyte*)s = 0;
	}
	internal static void RegisterChain(
		ContChainRepository* a, sbyte* root, sbyte* symbol, int exp)
	{
		// The result of cdq on the repository and root becomes the object cdc registers symbol and
		// exp with.
		cdc(cdq(a, root), symbol, exp);
	}
	internal static void ResetContainer(std.cc* a)
	{
		cev((std.cx*)a);
	}
	internal static ContChainRepository* GetRepositoryInstance()
	{
		// Builds the singleton in a 24-byte block through cdi. If cdi throws, the finally frees
		// the block and agk stays null, as it does when allocation returns null, so a later call
		// tries again.
		if (agk == null) {
			ContChainRepository* buffer = (ContChainRepository*)AllocateMemory(24u);
			bool constructed = false;
			ContChainRepository* instance;
			try {
				if (buffer != null)
					instance = cdi(buffer);
				else
					instance = null;
				constructed = true;
			} finally {
				if (!constructed)
					delete((void*)buffer);
			}
			agk = instance;
		}
		return agk;
	}
	internal static sbyte GetSymbolFlag(sbyte* symbolName)
	{
		sbyte a;
		// Returns the second byte of ConvertToTimeString's result for length 32, or 0 when that
		// result is null.
		sbyte* a2 = ConvertToTimeString(symbolName, 32);
		if (a2 != null)
			a = *(sbyte*)((int)a2+1);
		else
			a = 0;
		return a;
	}
	internal static void ResetWorkdayChecker(WorkdayChecker* a)
	{
		cdx((std.jf*)((int)a + 4));
	}
	internal static void ReleaseManager(EManager* eManager)
	{
	}
	/// <summary>
	/// The three words are begin, end and end of capacity; all zero means an empty vector with no
	/// storage.
	/// </summary>
	internal static std.cw* InitializeEntryVector(std.cw* a)
	{
		*(int*)a = 0;
		*(int*)((int)a+4) = 0;
		*(int*)((int)a+8) = 0;
		return a;
	}
	internal static void AppendEntry(std.cw* a, ContChainEntry* _Val)
	{
		// When _Val points into this vector's own storage, its index is taken before cfj may
		// reallocate, and src is rebuilt from the new begin. For example, _Val at begin+72 has
		// index 2 and becomes newBegin+72.
		uint last = (uint)*(int*)((int)a + 4);
		bool inside = (uint)_Val < last && (uint)*(int*)a <= (uint)_Val;
		ContChainEntry* src = _Val;
		if (inside) {
			int index = ((int)_Val - *(int*)a) / 36;
			// Growth by at least one slot happens only when end has reached end of capacity.
			if ((int)last == *(int*)((int)a + 8))
				cfj(a, 1u);
			src = (ContChainEntry*)(index * 36 + *(int*)a);
		} else if ((int)last == *(int*)((int)a + 8)) {
			cfj(a, 1u);
		}
		ContChainEntry* dest = (ContChainEntry*)*(int*)((int)a + 4);
		bool constructed = false;
		// The end pointer advances by 36 only after aus has copied the entry; if aus throws, the
		// finally runs delete on dest and end stays put.
		try {
			if (dest != null)
				aus(dest, src);
			constructed = true;
		} finally {
			if (!constructed)
				delete((void*)dest, (void*)dest);
		}
		*(int*)((int)a + 4) = *(int*)((int)a + 4) + 36;
	}
	internal static void ClearEntryVector(std.cw* a)
	{
		// Storage exists only when begin is nonzero. In that case the live entries [begin, end)
		// are destroyed with the allocator at offset 12 before the block is deleted. All three
		// words are then zeroed; ReleaseEntryVector does the same steps.
		if (*(int*)a != 0) {
			ClearContainer((std._Container_base0*)a);
			std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
			DestroyStringRange((ContChainEntry*)*(int*)a, (ContChainEntry*)*(int*)((int)a + 4),
				(std.LockToken*)((int)a + 12), tag);
			delete((void*)*(int*)a);
		}
		*(int*)a = 0;
		*(int*)((int)a + 4) = 0;
		*(int*)((int)a + 8) = 0;
	}
	internal static uint GetEntryVectorCount(std.cw* a)
	{
		// Live entry count, end minus begin over 36; GetEntryVectorSize uses offset 8 instead and
		// so gives capacity.
		return (uint)((*(int*)((int)a + 4) - *(int*)a) / 36);
	}
	internal static std.cy* GetTreeHead(std.cx* a, std.cy* b)
	{
		*(int*)b = *(int*)((int)a + 4);
		return b;
	}
	internal static std.cz* GetTreeHeadValue(std.cy* a)
	{
		return (std.cz*)(*(int*)a + 12);
	}
	[return : MarshalAs(UnmanagedType.U1)]
	internal static bool IsEqual(std.bq* a, std.bq* _Right)
	{
		return *(int*)a == *(int*)_Right;
	}
	[return : MarshalAs(UnmanagedType.U1)]
	internal static bool IsNotEqual(std.bq* a, std.bq* _Right)
	{
		return *(int*)a != *(int*)_Right;
	}
	internal static std.jd* GetListBegin(std.jg* a, std.jd* b)
	{
		*(int*)b = *(int*)((int)a + 4);
		return b;
	}
	[return : MarshalAs(UnmanagedType.U1)]
	internal static bool IsNotEqualIterator(std.jd* a, std.jd* _Right)
	{
		return *(int*)a != *(int*)_Right;
	}
	internal static void ResetStringBuffer(std.cz* a)
	{
		// Same short-string reset as ClearEntry, for a string at the start of the value.
		int* reserved = (int*)((int)a + 20);
		if (16u <= (uint)*reserved) {
			delete((void*)*(int*)a);
		}
		*reserved = 15;
		*(int*)((int)a + 16) = 0;
		*(sbyte*)a = 0;
	}
	internal static void ResetSecondaryBuffer(std.ds* a)
	{
		int* reserved = (int*)((int)a + 20);
		if (16u <= (uint)*reserved) {
			delete((void*)*(int*)a);
		}
		*reserved = 15;
		*(int*)((int)a + 16) = 0;
		*(sbyte*)a = 0;
	}
	[return : MarshalAs(UnmanagedType.U1)]
	internal static bool IsInVectorRange(std.cw* a, ContChainEntry* _Ptr)
	{
		// Half-open test begin <= _Ptr < end, the same test AppendEntry makes inline.
		return (uint)_Ptr < (uint)*(int*)((int)a + 4) && (uint)*(int*)a <= (uint)_Ptr;
	}
	internal static void ReleaseEntryVector(std.cw* a)
	{
		if (*(int*)a != 0) {
			ClearContainer((std._Container_base0*)a);
			std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
			DestroyStringRange((ContChainEntry*)*(int*)a, (ContChainEntry*)*(int*)((int)a + 4),
				(std.LockToken*)((int)a + 12), tag);
			delete((void*)*(int*)a);
		}
		*(int*)a = 0;
		*(int*)((int)a + 4) = 0;
		*(int*)((int)a + 8) = 0;
	}
	internal static void OnEntryRangeInserted(std.cw* a, ContChainEntry* b, ContChainEntry* d)
	{
	}
	internal static std.em* InitializeBuffer(std.em* a, std.LockToken* _Al)
	{
		*(int*)a = 0;
		*(int*)((int)a + 4) = 0;
		*(int*)((int)a + 8) = 0;
		return a;
	}
	internal static void DisposeBuffer(std.em* a)
	{
	}
	internal static std.LockToken* GetAllocator(std.LockToken* a)
	{
		return a;
	}
	internal static std.cy* FindTreeNode(std.cx* a, std.cy* b, std.TextBuffer* _Keyval)
	{
		*(int*)b = (int)cgq(a, _Keyval);
		return b;
	}
	internal static void FreeListNode(std.eq* a)
	{
		delete((void*)*(int*)((int)a + 4));
	}
	internal static std.TextBuffer* GetTreeNodeValue(std.er._Node* _Pnode)
	{
		return (std.TextBuffer*)((int)_Pnode + 12);
	}
	internal static std.EventSink* GetAllocatorRef(std.EventSink* a)
	{
		return a;
	}
	internal static std.cy* InitializeTreeIterator(std.cy* a, std.er._Node* _Pnode, std.eq* _Plist)
	{
		*(int*)a = (int)_Pnode;
		return a;
	}
	internal static std.cz* GetIteratorValueAddress(std.cy* a)
	{
		return (std.cz*)(*(int*)a + 12);
	}
	internal static std.er._Node* GetIteratorNode(std.es* a)
	{
		return (std.er._Node*)*(int*)a;
	}
	internal static std.jd* FindListNode(std.jg* a, std.jd* b, int* _Keyval)
	{
		*(int*)b = (int)cgz(a, _Keyval);
		return b;
	}
	internal static void FreeListAllocatorNode(std.jk* a)
	{
		delete((void*)*(int*)((int)a + 4));
	}
	internal static int* GetListNodeValue(std.jl._Node* _Pnode)
	{
		return (int*)((int)_Pnode + 12);
	}
	internal static std.jh* GetListAllocator(std.jh* a)
	{
		return a;
	}
	[return : MarshalAs(UnmanagedType.U1)]
	internal static bool IsLessInt(std.je* a, int* _Left, int* _Right)
	{
		return *_Left < *_Right;
	}
	internal static std.jd* InitializeListIterator(std.jd* a, std.jl._Node* _Pnode, std.jk* _Plist)
	{
		*(int*)a = (int)_Pnode;
		return a;
	}
	[return : MarshalAs(UnmanagedType.U1)]
	internal static bool IsEqualListIterator(std.jd* a, std.jd* _Right)
	{
		return *(int*)a == *(int*)_Right;
	}
	internal static std.jl._Node* GetListIteratorNode(std.jm* a)
	{
		return (std.jl._Node*)*(int*)a;
	}
	internal static uint GetEntryVectorSize(std.cw* a)
	{
		return (uint)((*(int*)((int)a + 8) - *(int*)a) / 36);
	}
	internal static uint GetEntryVectorMaxSize(std.cw* a)
	{
		// Fixed maximum entry count; CalculateGrowthCapacity and GetAllocatorMaxSize use the same
		// limit.
		return 119304647u;
	}
	internal static void CopyEntriesInRange(std.cw* a, ContChainEntry* _First, ContChainEntry* _Last)
	{
		std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
		DestroyStringRange(_First, _Last, (std.LockToken*)((int)a + 12), tag);
	}
	internal static uint CalculateGrowthCapacity(std.cw* a, uint _Count)
	{
		// Grows capacity by half, e.g. 10 becomes 15. If that would pass the limit, grown is set
		// to 0 and then raised to _Count. The result is never below _Count, e.g. capacity 4 with
		// _Count 7 gives 6, then 7.
		uint capacity = (uint)((*(int*)((int)a + 8) - *(int*)a) / 36);
		uint half = capacity >> 1;
		uint grown;
		if (119304647u - half < capacity)
			grown = 0u;
		else
			grown = half + capacity;
		if (grown < _Count)
			grown = _Count;
		return grown;
	}
	internal static void DeallocateEntry(std.LockToken* a, ContChainEntry* _Ptr, uint __unnamed001)
	{
		delete((void*)_Ptr);
	}
	internal static std.cz* GetTreeNodeMetadata(std.er._Node* _Pnode)
	{
		return (std.cz*)((int)_Pnode + 12);
	}
	internal static void DeallocateTreeNode(std.ex* a, std.er._Node* _Ptr, uint __unnamed001)
	{
		delete((void*)_Ptr);
	}
	internal static std.bq* InitializeTreeNodeIterator(std.bq* a, std.er._Node* _Pnode, std.eq* _Plist)
	{
		*(int*)a = (int)_Pnode;
		return a;
	}
	internal static std.cz* GetTreeNodeIteratorValue(std.bq* a)
	{
		return (std.cz*)(*(int*)a + 12);
	}
	internal static int* GetListNodeAddress(std.jl._Node* _Pnode)
	{
		return (int*)((int)_Pnode + 12);
	}
	internal static int* GetIntIdentity(int* _Val)
	{
		return _Val;
	}
	internal static std.jh* AssignListAllocator(std.jh* a, std.jh* b)
	{
		return a;
	}
	internal static void DeallocateListNode(std.jo* a, std.jl._Node* _Ptr, uint __unnamed001)
	{
		delete((void*)_Ptr);
	}
	internal static std.jm* InitializeListNodeIterator(std.jm* a, std.jl._Node* _Pnode, std.jk* _Plist)
	{
		*(int*)a = (int)_Pnode;
		return a;
	}
	internal static ContChainEntry* AllocateEntries(std.LockToken* a, uint _Count)
	{
		// Allocates room for _Count 36-byte entries through cjd; nothing is constructed here.
		return cjd(_Count, null);
	}
	internal static uint GetAllocatorMaxSize(std.LockToken* a)
	{
		return 119304647u;
	}
	internal static std.er._Node** GetTreeRootPtr(std.cx* a)
	{
		return (std.er._Node**)*(int*)((int)a + 4);
	}
	internal static std.er._Node** GetTreeEndPtr(std.cx* a)
	{
		return (std.er._Node**)(*(int*)((int)a + 4) + 4);
	}
	internal static sbyte* GetTreeNodeColorFlag(std.er._Node* _Pnode)
	{
		// Tree nodes hold a 32-byte value from offset 12 to 44, then a color byte at 44 and a nil
		// byte at 45; set nodes use offsets 16 and 17 after a 4-byte int.
		return (sbyte*)((int)_Pnode + 44);
	}
	internal static sbyte* GetTreeNodeIsNilFlag(std.er._Node* _Pnode)
	{
		return (sbyte*)((int)_Pnode + 45);
	}
	internal static std.er._Node** GetTreeNodeLeftLink(std.er._Node* _Pnode)
	{
		return (std.er._Node**)_Pnode;
	}
	internal static std.er._Node** GetTreeNodeRightLink(std.er._Node* _Pnode)
	{
		return (std.er._Node**)((int)_Pnode + 4);
	}
	internal static std.er._Node** GetTreeNodeParentLink(std.er._Node* _Pnode)
	{
		return (std.er._Node**)((int)_Pnode + 8);
	}
	internal static std.er* ConstructTreeWithComparer(std.er* a,
		ContChainRepository.ltstr* _Parg, std.EventSink* _Al)
	{
		// Returns a unchanged; no construction work is done for the tree, and the same applies to
		// the other comparer constructors here.
		return a;
	}
	internal static std.er._Node* AllocateTreeNodes(std.ex* a, uint _Count)
	{
		return cjh(_Count, null);
	}
	internal static std.es* InitializeTreeNodePointer(std.es* a, std.er._Node* _Pnode, std.eq* _Plist)
	{
		*(int*)a = (int)_Pnode;
		return a;
	}
	internal static std.jl._Node** GetListRootPtr(std.jg* a)
	{
		return (std.jl._Node**)*(int*)((int)a + 4);
	}
	internal static std.jl._Node** GetListEndPtr(std.jg* a)
	{
		return (std.jl._Node**)(*(int*)((int)a + 4) + 4);
	}
	internal static sbyte* GetListNodeColorFlag(std.jl._Node* _Pnode)
	{
		return (sbyte*)((int)_Pnode + 16);
	}
	internal static sbyte* GetListNodeIsNilFlag(std.jl._Node* _Pnode)
	{
		return (sbyte*)((int)_Pnode + 17);
	}
	internal static std.jl._Node** GetListNodeLeftLink(std.jl._Node* _Pnode)
	{
		return (std.jl._Node**)_Pnode;
	}
	internal static std.jl._Node** GetListNodeRightLink(std.jl._Node* _Pnode)
	{
		return (std.jl._Node**)((int)_Pnode + 4);
	}
	internal static std.jl._Node** GetListNodeParentLink(std.jl._Node* _Pnode)
	{
		return (std.jl._Node**)((int)_Pnode + 8);
	}
	internal static std.jl* ConstructListWithComparer(std.jl* a, std.je* _Parg, std.jh* _Al)
	{
		return a;
	}
	internal static std.jl._Node* AllocateListNodes(std.jo* a, uint _Count)
	{
		return cjl(_Count, null);
	}
	internal static void DestroyTreeNodes(std.cx* a, std.er._Node* _Rootnode)
	{
		std.er._Node* node = _Rootnode;
		// A nonzero nil byte at offset 45 ends the walk. The subtree at offset 8 is destroyed
		// recursively, while the link at offset 0 is followed in the loop, so recursion depth
		// grows along one side only. Each node's string is reset before the node is deleted.
		while (*(sbyte*)((int)node + 45) == 0) {
			DestroyTreeNodes(a, (std.er._Node*)*(int*)((int)node + 8));
			std.er._Node* next = (std.er._Node*)*(int*)node;
			ResetStringBuffer((std.cz*)((int)node + 12));
			delete((void*)node);
			node = next;
		}
	}
	internal static std.er._Node** GetTreeHeadLinkPtr(std.cx* a)
	{
		return (std.er._Node**)(*(int*)((int)a + 4) + 8);
	}
	internal static std.fa* CopyStringComparer(std.fa* a, ContChainRepository.ltstr _Parg)
	{
		return a;
	}
	internal static std.bq* ResetTreeIteratorState(std.bq* a)
	{
		cis((std.es*)a);
		return a;
	}
	internal static void DestroyListNodes(std.jg* a, std.jl._Node* _Rootnode)
	{
		std.jl._Node* node = _Rootnode;
		// Same teardown as DestroyTreeNodes, but with the nil byte at offset 17 and no string to
		// reset, since set values are plain ints.
		while (*(sbyte*)((int)node + 17) == 0) {
			DestroyListNodes(a, (std.jl._Node*)*(int*)((int)node + 8));
			std.jl._Node* next = (std.jl._Node*)*(int*)node;
			delete((void*)node);
			node = next;
		}
	}
	internal static std.jl._Node** GetListHeadLinkPtr(std.jg* a)
	{
		return (std.jl._Node**)(*(int*)((int)a + 4) + 8);
	}
	internal static std.jn* ConstructListComparer(std.jn* a, std.je _Parg)
	{
		return a;
	}
	internal static std.jd* ResetListIterator(std.jd* a)
	{
		cit((std.jm*)a);
		return a;
	}
	internal static std.jp* InsertUniqueListValue(std.jg* a, std.jp* b, int* _Val)
	{
		// ckj builds a node from _Val and cjp inserts it, writing the result into b.
		cjp(a, b, ckj((std.jk*)a, _Val), false);
		return b;
	}
	internal static ContChainEntry* GetEntryIdentity(ContChainEntry* _Val)
	{
		return _Val;
	}
	internal static ContChainEntry* ForwardEntry(ContChainEntry* _Arg)
	{
		return _Arg;
	}
	internal static void ConstructEntryAt(std.LockToken* _Alval, ContChainEntry* _Pdest, ContChainEntry* _Src)
	{
		// Copy-constructs only at a nonnull destination; if aus throws, the finally calls delete
		// on the destination, as AppendEntry does.
		bool constructed = false;
		try {
			if (_Pdest != null)
				aus(_Pdest, _Src);
			constructed = true;
		} finally {
			if (!constructed)
				delete((void*)_Pdest, (void*)_Pdest);
		}
	}
	internal static std.cy* InsertTreeValueAt(std.cx* a, std.cy* b, std.bq _Where, std.cz* _Val)
	{
		// ckl builds a node holding a copy of _Val, and cjn inserts it using _Where as the
		// position hint.
		cjn(a, b, _Where, ckl((std.eq*)a, _Val));
		return b;
	}
	internal static std.TextBuffer* GetTreeNodeBaseCast(std.cz* _Val)
	{
		return (std.TextBuffer*)_Val;
	}
	internal static ContChain** GetContChainHandle(ContChain** _Arg)
	{
		return _Arg;
	}
	internal static ContChainEntry* EraseEntriesInRange(std.cw* a,
		ContChainEntry* _First, ContChainEntry* _Last, ContChainEntry* _Ptr)
	{
		std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
		// clh works on the range with the vector's allocator at offset 12 and returns its result.
		return clh(_First, _Last, _Ptr, (std.LockToken*)((int)a + 12), 0, tag);
	}
	internal static void DestroyEntryRange(ContChainEntry* _First, ContChainEntry* _Last, std.LockToken* _Al)
	{
		std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
		DestroyStringRange(_First, _Last, _Al, tag);
	}
	internal static std.cz* GetTreeNodeIdentity(std.cz* _Val)
	{
		return _Val;
	}
	internal static void ResetTreeNodeBuffer(std.EventSink* _Alval, std.cz* _Pdest)
	{
		// Same short-string reset as ResetStringBuffer, applied to the destination value.
		int* reserved = (int*)((int)_Pdest + 20);
		if (16u <= (uint)*reserved) {
			delete((void*)*(int*)_Pdest);
		}
		*reserved = 15;
		*(int*)((int)_Pdest + 16) = 0;
		*(sbyte*)_Pdest = 0;
	}
	internal static std.ex* GetTreeAllocatorRef(std.ex* a, std.EventSink* b)
	{
		return a;
	}
	internal static int* GetIntPointerIdentity(int* _Val)
	{
		return _Val;
	}
	internal static void DestroyIntAllocatorSlot(std.jh* _Alval, int* _Pdest)
	{
	}
	internal static std.jo* GetListAllocatorRef(std.jo* a, std.jh* b)
	{
		return a;
	}
	internal static void ConstructEntryInPlace(std.LockToken* a, ContChainEntry* _Ptr, ContChainEntry* _Val)
	{
		// Same guarded copy construction as ConstructEntryAt.
		bool constructed = false;
		try {
			if (_Ptr != null)
				aus(_Ptr, _Val);
			constructed = true;
		} finally {
			if (!constructed)
				delete((void*)_Ptr, (void*)_Ptr);
		}
	}
}
