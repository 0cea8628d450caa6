/*
 * Gathers, in one unsafe static class, the fixed-address state shared with native code, the native
 * entry points the managed side calls, and small helpers that read native structures at fixed byte
 * offsets. The imports cover Windows profile-file and pointer-encoding calls, calls taking bar and
 * tic sets, lock objects, C runtime string, file and time functions, and C++ exception support.
 * The helpers need a call order: AssignAnsiString allocates before GetAnsiStringPointer reads and
 * FreeAnsiString releases, and InitBarSetNotifier zeroes a notifier before ResetBarSetNotifier may
 * free its storage. The bar getters other than GetBarReservedValue all read one IntradayBar
 * layout, with an int at offset 4 and doubles from offset 8 to 40.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using AgentOperations;
using DalleZo.Avalanche.ESignalKitSuite;
using DalleZo.Avalanche.ESignalKitSuite.BarSetFactory;

/// <summary>
/// Declared unsafe, so every member can take, store and return raw pointers without a separate
/// unsafe block around each use.
/// </summary>
internal unsafe class Module1
{
	/// <summary>
	/// Static fields with FixedAddressValueType keep one stable address, so native code holding a
	/// pointer to them sees updates made from managed code.
	/// </summary>
	[FixedAddressValueType]
	internal static int PendingStateCount;

	[FixedAddressValueType]
	internal static Progress.State CurrentProgressState;

	[FixedAddressValueType]
	internal static bool IsCancelled;

	[FixedAddressValueType]
	internal static Progress.State PreviousProgressState;

	[FixedAddressValueType]
	internal static int RetryCount;

	[FixedAddressValueType]
	internal static Progress.State LastProgressState;

	[FixedAddressValueType]
	internal static Progress.State FinalProgressState;

	/// <summary>
	/// The two pointers that follow are typed as pointers to parameterless unmanaged function
	/// pointers, so entries between them can be called directly with no delegate marshalling.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	[FixedAddressValueType]
	internal static delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// The buffer is untyped and its length sits in a separate field, so nothing ties the two
	/// together; code that replaces one has to update the other to keep them consistent.
	/// </summary>
	[FixedAddressValueType]
	internal static void* PointerBuffer;

	[FixedAddressValueType]
	internal static int BufferLength;

	/// <summary>
	/// The ANSI form is used so that section, key, value and file name are marshalled as
	/// single-byte strings.
	/// </summary>
	[DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
	public static extern int WritePrivateProfileStringA([In][MarshalAs(UnmanagedType.LPStr)] string lpAppName, [In] [MarshalAs(UnmanagedType.LPStr)] string lpKeyName, [In] [MarshalAs(UnmanagedType.LPStr)] string val, [In] [MarshalAs(UnmanagedType.LPStr)] string lpFileName);

	/// <summary>
	/// The returned text lands in a byte array of up to 256 bytes; nSize must not exceed the array
	/// length passed in, or the native call writes past it.
	/// </summary>
	[DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
	public static extern int GetPrivateProfileString([In] [MarshalAs(UnmanagedType.LPStr)] string lpAppName, [In] [MarshalAs(UnmanagedType.LPStr)] string lpKeyName, [In] [MarshalAs(UnmanagedType.LPStr)] string lpDefault, [In][MarshalAs(UnmanagedType.LPArray, SizeConst = 256)] byte[] returnedString, [In] int nSize, [In] [MarshalAs(UnmanagedType.LPStr)] string lpFileName);

	/// <summary>
	/// Reverses EncodePointer; a value encoded in one process does not decode to the same pointer
	/// in another, so encoded pointers must never be persisted or shared across processes.
	/// </summary>
	[DllImport("KERNEL32.dll")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public static extern void* DecodePointer(void* Ptr);

	/// <summary>
	/// Imported from the MSVCR100 C runtime with Cdecl and returns the encoded form of a null
	/// pointer, so a stored encoded slot is tested for emptiness against this value rather than
	/// against zero.
	/// </summary>
	[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl)]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public static extern void* _encoded_null();

	/// <summary>
	/// The reliability contract marks this and DecodePointer as callable inside constrained
	/// execution regions without corrupting state on success.
	/// </summary>
	[DllImport("KERNEL32.dll")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	public static extern void* EncodePointer(void* Ptr);

	/// <summary>
	/// ThisCall passes the bar set as the implicit this argument, and the same pointer type comes
	/// back, so the call can be chained in an expression.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern IBarSet* AddRefBarSet(IBarSet* barSet);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern ITicSet* AddRefTicSet(ITicSet* ticSet);

	/// <summary>
	/// Takes the tic set as the this argument and returns nothing, so the pointer should be treated
	/// as invalid once this returns.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ReleaseTicSet(ITicSet* ticSet);

	/// <summary>
	/// Both container bases are passed by pointer with target as this; source is read into target,
	/// and both must point at live, constructed containers.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void CopyContainerBase(std._Container_base0* target, std._Container_base0* source);

	/// <summary>
	/// No buffer length is passed, so the caller must supply a buffer large enough for the longest
	/// text any int can produce plus its terminator.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int SnprintfInt(int value, sbyte* buffer);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int ComputeStatusCode(int code);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void UnlockAutoLock(IAutoLock* autoLock);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern ILock* CreateLock();

	/// <summary>
	/// Binds the caller-provided autolock storage, passed as this, to an existing lock from
	/// CreateLock and returns that same storage.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern IAutoLock* BindAutoLock(IAutoLock* autoLock, ILock* lockObject);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ReportError(sbyte* message);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void LogMessage(sbyte* message);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* AllocateMemory(uint size);

	/// <summary>
	/// The message arrives as a pointer to a pointer to the text, and the exception is built in
	/// place in caller-provided storage given as this.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern std.exception* ConstructExceptionFromMessage(std.exception* target, sbyte** message);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void DestroyException(std.exception* target);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern std.exception* AssignException(std.exception* target, std.exception* source);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* memmove(void* destination, void* source, uint count);

	/// <summary>
	/// StdCall entry that raises a native C++ exception; throwInfo describes the thrown object's
	/// type so catch clauses and destructors can match and clean it up.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ClearContainer(std._Container_base0* container);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern ILock* ReleaseLock(ILock* lockObject);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void FreeRawBuffer(void* buffer);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void delete(void* pointer);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void AcquireLock(ILock* lockObject);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ReleaseBarSet(IBarSet* barSet);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __CxxUnregisterExceptionObject(void* exceptionObject, int state);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxDetectRethrow(void* exceptionPointers);

	/// <summary>
	/// This group of four calls lets managed filters and handlers take part in native C++ exception
	/// matching, registration and rethrow detection.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxExceptionFilter(void* exceptionPointers, void* type, int adjectives, void* handler);

	/// <summary>
	/// If end is non-null it receives the first unparsed character; out-of-range text clamps to the
	/// int limits, so the result alone cannot tell overflow from a real extreme value.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int strtol(sbyte* text, sbyte** end, int radix);

	/// <summary>
	/// The C classification functions accept only EOF or values in the unsigned char range, so an
	/// sbyte above 127 must be widened as unsigned before the call, not sign-extended.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int isdigit(int character);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int isspace(int character);

	/// <summary>
	/// Compares without regard to letter case and returns 0 for equal strings, a negative number
	/// when first sorts earlier, a positive one otherwise.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int _stricmp(sbyte* first, sbyte* second);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* strstr(sbyte* text, sbyte* search);

	/// <summary>
	/// If source has count or more characters, destination receives no terminating zero, so a copy
	/// that fills the whole count must be terminated by the caller.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* strncpy(sbyte* destination, sbyte* source, uint count);

	/// <summary>
	/// Keeps its position in hidden static state: the first call passes the text, later calls pass
	/// null to continue, and any interleaved tokenisation of other text breaks the sequence.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* strtok(sbyte* text, sbyte* delimiters);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void GenerateTestMiniDumpException();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ResetRuntime();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int CompareBuffers(byte* first, byte* second, int length, int offset, int mode);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* AllocateRaw(uint size);

	/// <summary>
	/// Returns 0 both for the text 0 and for text with no leading digits, so a zero result does not
	/// prove that parsing succeeded.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int atoi(sbyte* text);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern EManager* GetEventManager();

	/// <summary>
	/// The returned text lives in a buffer shared by the runtime and is overwritten by the next
	/// call, so it has to be copied before another time conversion.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* _ctime32(int* time);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* ConvertToTimeString(sbyte* buffer, int time);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int fclose(_iobuf* stream);

	/// <summary>
	/// Reads at most count minus 1 characters, keeps a trailing newline if one fits, always
	/// terminates the buffer, and returns null at end of file or on error.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern sbyte* fgets(sbyte* buffer, int count, _iobuf* stream);

	/// <summary>
	/// Returns null when the file cannot be opened, and each non-null stream must be closed with
	/// fclose.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern _iobuf* fopen(sbyte* fileName, sbyte* mode);

	/// <summary>
	/// Pointer form of the profile read; returns the number of characters copied without the
	/// terminator, and size bounds how many bytes may be written to returnedString.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetPrivateProfileStringA(sbyte* appName, sbyte* keyName, sbyte* defaultValue, sbyte* returnedString, uint size, sbyte* fileName);

	/// <summary>
	/// Returns seconds since the Unix epoch as a 32-bit value and also stores it through time when
	/// that pointer is non-null.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int _time32(int* time);

	/// <summary>
	/// The returned structure is shared runtime storage that the next conversion overwrites;
	/// _mktime32 below reads a structure as local time, normalises out-of-range fields, and returns
	/// -1 when the time cannot be represented.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern TimeStruct* _gmtime32(int* time);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int _mktime32(TimeStruct* time);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void AddRefLocaleFacet(std.locale.facet* facet);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __ExceptionPtrCopy(void* destination, void* source);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void* _getFiberPtrId();

	/// <summary>
	/// Ends the process with a runtime error for the given code instead of returning to the caller.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _amsg_exit(int code);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[DllImport("", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint milliseconds);

	/// <summary>
	/// Runs the runtime's exit handlers and flushes streams without terminating the process.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	/// <summary>
	/// Each call allocates a new unmanaged block with StringToHGlobalAnsi and stores its address in
	/// the first 4 bytes of str; that block belongs to str until FreeAnsiString releases it.
	/// </summary>
	internal static AnsiString* AssignAnsiString(AnsiString* str, string value)
	{
		// A null value gives a zero pointer, which FreeHGlobal later accepts without error.
		*(int*)str = (int)Marshal.StringToHGlobalAnsi(value).ToPointer();
		// Returning str lets the assignment be used inside a larger expression.
		return str;
	}

	internal static void FreeAnsiString(AnsiString* str)
	{
		// Rebuilds the pointer from the 32-bit slot written by AssignAnsiString; the string must
		// have come from that method, and freeing it twice or after another assignment releases
		// memory that is no longer owned.
		Marshal.FreeHGlobal(new IntPtr(*(int*)str));
	}

	internal static sbyte* GetAnsiStringPointer(AnsiString* str)
	{
		// Returns the raw pointer held in the first slot; it stays valid only until FreeAnsiString
		// is called on the same AnsiString.
		return (sbyte*)(*(int*)str);
	}

	internal static StlBarIteratorTimeTComparer* GetBarIteratorComparer(StlBarIteratorTimeTComparer* comparer)
	{
		// Returns its argument unchanged; no state of the comparer is read or set.
		return comparer;
	}

	/// <summary>
	/// Same pass-through as GetBarIteratorComparer, for the tic comparer.
	/// </summary>
	internal static StlTicIteratorTimeTComparer* GetTicIteratorComparer(StlTicIteratorTimeTComparer* comparer)
	{
		return comparer;
	}

	/// <summary>
	/// Example: for a proxy at address 4096 the handle is read from address 4140 and, in
	/// GetBarSetCount, the count from address 4144.
	/// </summary>
	internal static IBarSet* GetBarSetHandle(BarSetProxy* proxy)
	{
		// The bar-set handle is stored as a 32-bit value at byte offset 44 of the proxy, so this
		// layout and the truncation to int assume a 32-bit process; on 64-bit the upper half of
		// the pointer would be lost.
		return (IBarSet*)(*(int*)((nint)proxy + 44));
	}

	internal static int GetBarSetCount(BarSetProxy* proxy)
	{
		// The count sits right after the handle at offset 48, so both reads depend on the same
		// proxy layout and must move together if it changes.
		return *(int*)((nint)proxy + 48);
	}

	/// <summary>
	/// Zeroes three consecutive 4-byte slots, 12 bytes in all; for a notifier at address 2000 the
	/// writes land at 2000, 2004 and 2008, leaving the zero storage pointer that
	/// ResetBarSetNotifier checks before freeing.
	/// </summary>
	internal static BarsetNotifier* InitBarSetNotifier(BarsetNotifier* notifier)
	{
		*(int*)notifier = 0;
		*(int*)((nint)notifier + 4) = 0;
		*(int*)((nint)notifier + 8) = 0;
		// Returns the same pointer so initialisation can be used like a constructor call in an
		// expression.
		return notifier;
	}

	/// <summary>
	/// On return all three slots are zero again, the same state InitBarSetNotifier leaves, so the
	/// notifier can be refilled or reset once more.
	/// </summary>
	internal static void ResetBarSetNotifier(BarsetNotifier* notifier)
	{
		// The first slot holds the container's storage pointer; zero means nothing was allocated,
		// so clearing and deleting are skipped and reset can run repeatedly without
		// double-freeing.
		if (*(int*)notifier != 0)
		{
			// The container is cleared before its storage is deleted, because clearing still reads
			// the storage that delete releases.
			ClearContainer((std._Container_base0*)notifier);
			// Only the pointer in the first slot is passed to delete; the values at offsets 4 and
			// 8 are overwritten below without being freed.
			delete((void*)(*(int*)notifier));
		}
		*(int*)notifier = 0;
		*(int*)((nint)notifier + 4) = 0;
		*(int*)((nint)notifier + 8) = 0;
	}

	/// <summary>
	/// Reads a 4-byte int at offset 4; the 4 bytes at offset 0 are not read by any of these
	/// getters.
	/// </summary>
	internal static int GetBarTickCount(IntradayBar* bar)
	{
		return *(int*)((nint)bar + 4);
	}

	/// <summary>
	/// Doubles start at offset 8, right after the int at 4; for a bar at address 1000, open is read
	/// at 1008, high at 1016, low at 1024, close at 1032 and adjusted at 1040.
	/// </summary>
	internal static double GetBarOpenPrice(IntradayBar* bar)
	{
		return *(double*)((nint)bar + 8);
	}

	internal static double GetBarClosePrice(IntradayBar* bar)
	{
		// Close and settlement both read offset 32, so the two getters always return the same
		// number for a bar.
		return *(double*)((nint)bar + 32);
	}

	internal static double GetBarReservedValue(IntradayBar* bar)
	{
		// Always 0.0 whatever the bar holds; the bar pointer is never read, so a null bar is
		// accepted here.
		return 0.0;
	}

	internal static double GetBarSettlementPrice(IntradayBar* bar)
	{
		return *(double*)((nint)bar + 32);
	}

	/// <summary>
	/// High and low sit in adjacent 8-byte slots at 16 and 24, between open and close.
	/// </summary>
	internal static double GetBarHighPrice(IntradayBar* bar)
	{
		return *(double*)((nint)bar + 16);
	}

	internal static double GetBarLowPrice(IntradayBar* bar)
	{
		return *(double*)((nint)bar + 24);
	}

	internal static double GetBarAdjustedPrice(IntradayBar* bar)
	{
		// Offset 40 is the last 8-byte field in this layout, so a bar must span at least 48 bytes
		// for this read to stay in bounds.
		return *(double*)((nint)bar + 40);
	}
}
