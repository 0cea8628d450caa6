/*
 * Stores a byte array in one native heap block, laid out as a 4-byte big-endian length followed by
 * the bytes. Setting Content frees any previous block first, then allocates and fills a new one.
 * Null leaves no block, which is exactly what IsNull reports. The getter copies the bytes into a
 * new managed array on each call. Serialization moves the content as a plain byte array under the
 * key "Content".
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace DalleZo.Utility {
	/// <summary>
	/// Byte array stored on the native heap.
	/// </summary>
	[Serializable]
	public class HeapByteArray: IDisposable, ISerializable {

		public HeapByteArray() {
			this.Content = null;
		}

		public HeapByteArray(byte[] bArray) {
			this.Content = bArray;
		}

		public HeapByteArray(SerializationInfo info, StreamingContext context) { 
			object o = info.GetValue("Content", typeof(byte[]));
			// A serialized null leaves the instance with no block, since Content is assigned only
			// for a non-null value.
			if (o != null) this.Content = (byte[])o;
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			Param.NotNull(info, context);

#pragma warning disable 219
			byte[] content = this.Content;
#pragma warning restore 219
			
			info.AddValue("Content", this.Content); 
		}
			

		#region IDisposable Members
		public void Dispose() {
			this.Content = null;
		}
		#endregion

		unsafe public byte[] Content {
			get {
				if (myHeapBlock == null) {
					return null;
				}
				return read(myHeapBlock.Ptr);
			}
			[ParametersChecked]
			set {
				// release buffer
				if (myHeapBlock != null) {
					myHeapBlock.Dispose();
					myHeapBlock = null;
				}
				if (value == null) {
					return;
				}

				// The block holds the 4-byte header plus the data, so a 10-byte array needs 14
				// bytes.
				myHeapBlock = new HeapBlock((uint)this.calcBufferSize(value));
				// If allocation returns a null pointer, the new block is dropped and the instance
				// reads as null instead of being written to.
				if (myHeapBlock.Ptr == (void*)0) {
					myHeapBlock.Dispose();
					myHeapBlock = null;
					return;
				}
				write(myHeapBlock.Ptr, value);
			}
		}


		unsafe public int Length {
			get {
				if (myHeapBlock == null) {
					return 0;
				}
				return readLength(myHeapBlock.Ptr);
			}
		}
			
		public bool IsNull {
			get {
				return myHeapBlock == null;
			}
		}

		#region private members
		/// <summary>
		/// Writes the most significant byte first: 300 gives {0, 0, 1, 44}, since 300 = 1 × 256 +
		/// 44.
		/// </summary>
		private byte[] splitInt(int val) {

			byte[] b = new byte[4];
			for (int n = 3; n >=0; n --) {
				b[n] = (byte)(val % BYTE_MOD);
				val = val / BYTE_MOD;
			}

			return b;
		}

		/// <summary>
		/// Inverse of splitInt: {0, 0, 1, 44} gives 1 × 256 + 44 = 300.
		/// </summary>
		private int composeInt(byte[] b) {

			int val = 0;
			for (int n=0; n < 4; n++) {
				val = val*BYTE_MOD;
				val += b[n];
			}

			return val;
		}

		private int calcBufferSize(byte[] b) {
			
			if (b == null) {
				return 0;
			}
			return b.Length + 4;
		}
		
		unsafe private void write(void* ptr, byte[] content) { 

			// First: length of content
			byte* p = (byte*)ptr;

			byte[] b = splitInt(content.Length);
			foreach(byte lengthByte in b) {
				*p = lengthByte;
				p++;
			}
			
			for(int n = 0; n < content.Length; n++) {
				*p = content[n];
				p ++;

			}
		} 

		unsafe private byte[] read(void* ptr) {

			byte* p = (byte*)ptr;

			byte[] b = new byte[4];
			for(int n=0; n<b.Length; n++) {
				b[n] = *p;
				p ++;
			}
			
			int contentLength = composeInt(b);
			byte[] content = new byte[contentLength];

			for(int n=0; n<contentLength; n++) {
				content[n] = *p;
				p ++;
			}
			
			return content;
			
		}

		/// <summary>
		/// Decodes only the header, so Length never copies the content.
		/// </summary>
		unsafe private int readLength(void* ptr) {

			byte* p = (byte*)ptr;

			byte[] b = new byte[4];
			for(int n=0; n<b.Length; n++) {
				b[n] = *p;
				p ++;
			}
			
			return composeInt(b);
		}
		#endregion

		private HeapBlock myHeapBlock;

		private const int BYTES_IN_INT = 4; 
		private const int BYTE_MOD = 256; // number of values in one byte

	} // enf of class HeapByteArray
} // end of namespace DalleZo.Utility
