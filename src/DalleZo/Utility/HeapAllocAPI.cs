using System;
using System.Runtime.InteropServices;

namespace DalleZo.Utility {

	/// <summary>
	/// P/Invoke declarations for the Win32 heap functions. A pointer must be freed or reallocated
	/// on the same heap it came from.
	/// </summary>
	public class HeapAllocAPI {
		/// <summary>
		/// A nonzero maximum size makes the heap fixed-size. Allocations beyond it fail instead of
		/// growing the heap.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern IntPtr HeapCreate(uint flOptions, uint dwInitialSize, uint dwMaximumSize);

		[DllImport("kernel32.dll")]
		public static extern bool HeapDestroy(IntPtr hHeap);

		[DllImport("kernel32.dll")]
		unsafe public static extern void* HeapAlloc(IntPtr hHeap, uint dwFlags, uint dwBytes);

		[DllImport("kernel32.dll")]
		unsafe public static extern void* HeapReAlloc(IntPtr hHeap, 
			uint dwFlags, void* lpMem, uint dwBytes);

		[DllImport("kernel32.dll")]
		unsafe public static extern bool HeapFree(IntPtr hHeap, uint dwFlags, void* lpMem);

		[DllImport("kernel32.dll")]
		public static extern bool HeapLock(IntPtr hHeap);

		[DllImport("kernel32.dll")]
		public static extern bool HeapUnlock(IntPtr hHeap);

	} // end of class HeapAllocAPI

	
	/// <summary>
	/// Native heap wrapper. [Singleton]
	/// </summary>
	public class Heap: IDisposable {

		private const uint KB = 1024;
		private const uint MB = 1024 * 1024;

		// 1MB - initial size of a heap
		private const uint DEFAULT_INIT_SIZE = 1 * MB;

		// 50MB - maximum size of a heap
		private const uint DEFAULT_MAX_SIZE = 50 * MB; 


		/// <summary>
		/// Pointer to a Heap
		/// </summary>
		private IntPtr myHeapHandle;

		/// <summary>
		/// Instance singleton
		/// </summary>
		private static Heap ourInstance;

		/// <summary>
		/// Default Ctor
		/// </summary>
		public Heap() : 
			this(DEFAULT_INIT_SIZE, DEFAULT_MAX_SIZE) {
		}
		
		/// <summary>
		/// Creates a heap via HeapAPI
		/// </summary>
		/// <param name="initSize"></param>
		/// <param name="maxSize"></param>
		public Heap(uint initSize, uint maxSize) {

			// The defaults give a 1 MB start and a 50 MB fixed ceiling. Flags 0 means failures
			// return null or zero instead of raising exceptions. A failed create leaves
			// IsInitialized false.
			this.myHeapHandle = HeapAllocAPI.HeapCreate(0, initSize, maxSize);
			
		}


		#region IDisposable Members

		/// <summary>
		/// Destroys the heap
		/// </summary>
		public void Dispose() {
			// Zeroing the handle makes a second Dispose do nothing. Every block from this heap is
			// invalid afterwards.
			if (this.myHeapHandle != IntPtr.Zero) {
				HeapAllocAPI.HeapDestroy(this.myHeapHandle);

				this.myHeapHandle = IntPtr.Zero;
			}
		}

		#endregion

		public bool IsInitialized {
			get{ 
				return myHeapHandle != IntPtr.Zero; 
			}
		}


		/// <summary>
		/// Allocates a memory block (buffer)
		/// </summary>
		/// <param name="size"></param>
		/// <returns></returns>
		unsafe public void* Alloc(uint size) {
			// Returns a null pointer when the heap cannot supply size bytes.
			return HeapAllocAPI.HeapAlloc(this.myHeapHandle, 0, size);
		}

		/// <summary>
		/// Reallocs a memory block (buffer)
		/// </summary>
		/// <param name="newSize"></param>
		/// <returns></returns>
		unsafe public void* ReAlloc(void* buffer, uint newSize) {
			Param.Check(buffer != (void*)0);
			// The block may move. On failure null is returned and the original block stays valid.
			return HeapAllocAPI.HeapReAlloc(this.myHeapHandle, 0, buffer, newSize);
		}

		/// <summary>
		/// Frees a memory block (buffer)
		/// </summary>
		/// <param name="buffer"></param>
		unsafe public void Free(void* buffer) {
			Param.Check(buffer != (void*)0);
			HeapAllocAPI.HeapFree(this.myHeapHandle, 0, buffer);

		}
		
		/// <summary>
		/// Locks heap
		/// </summary>
		public void Lock() {
			// Each Lock must be matched by Unlock.
			HeapAllocAPI.HeapLock(this.myHeapHandle);
		}

		/// <summary>
		/// Unlocks heap
		/// </summary>
		public void Unlock() {
			HeapAllocAPI.HeapUnlock(this.myHeapHandle);
		}

		public static Heap Instance {
			get {
				// Created on first use with the 1 MB / 50 MB defaults.
				if (ourInstance == null) {
					ourInstance = new Heap();
				}
				return ourInstance;
			}
		}

	} // end of class Heap
} // end of namespace
