/*
 * Keeps a byte array compressed in native heap memory. The setter compresses it with Compression
 * into a HeapByteArray, and the getter decompresses a fresh copy on every read. Null is stored as
 * no block at all.
 */
using System;
using System.Security.Permissions;

namespace DalleZo.Utility {
	[Serializable]
	public class CompressedByteArrayOnHeap {

		public byte[] Content {
			get {
				if (myCompressedContent.IsNull) {
					return null;
				}
				return Compression.Decompress(myCompressedContent.Content);

			}
			[ParametersChecked]
			set {
				if (value == null) {
					myCompressedContent.Content = null;
				}
				else {
					myCompressedContent.Content = Compression.Compress(value);
				}
			}
		}

		private HeapByteArray myCompressedContent = new HeapByteArray();
	} // enf of class CompressedByteArrayOnHeap
} // end of namespace DalleZo.Utility
