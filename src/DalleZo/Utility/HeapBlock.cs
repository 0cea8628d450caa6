using System;

namespace DalleZo.Utility {

	/// <summary>
	/// Memory block allocated on the native heap.
	/// </summary>
	public class HeapBlock: IDisposable {

		/// <summary>
		/// Ptr to buffer
		/// </summary>
		unsafe private void* myPtr;

		/// <summary>
		/// Default Ctor
		/// </summary>
		/// <param name="size"></param>
		unsafe public HeapBlock(uint size) {
			// Ptr is null if allocation failed, so callers must check it before writing.
			myPtr = Heap.Instance.Alloc(size);
		}
	
		/// <summary>
		/// Destructor
		/// </summary>
		~HeapBlock() {
			// release object memory
			clear();
		}

		/// <summary>
		/// Realloc
		/// </summary>
		/// <param name="newSize"></param>
		/// <returns></returns>
		unsafe public bool ReAlloc(uint newSize) {
			// On failure the old pointer and its data are kept.
			void* p = Heap.Instance.ReAlloc(myPtr, newSize);
			if (p == (void*)0) {
				return false;
			}

			myPtr = p;
			return true;
		}
		
		#region IDisposable Members

		/// <summary>
		/// IDisposable implementation
		/// </summary>
		public void Dispose() {
			clear();
		}

		#endregion

		/// <summary>
		/// Ptr
		/// </summary>
		unsafe public void* Ptr {
			get {
				return myPtr;
			}
		}

		/// <summary>
		/// Called by both Dispose and the finalizer.
		/// </summary>
		private unsafe void clear() {
			
			// release memory
			if (myPtr != (void*)0) {
				Heap.Instance.Free(myPtr);
				// Set to null so a later Dispose or finalizer call does not free the block twice.
				myPtr = null;
			}
		}
	}
} // end of namespace
