/*
 * Makes the same choice between compressed and plain storage as CompressedString, but keeps both
 * forms in native heap memory. The plain text goes into a HeapString with that class's default
 * encoding, and the compressed bytes into a HeapByteArray. Every read copies data back out of the
 * heap, and reading compressed content also decompresses it. Content assignment updates this
 * class's own static size totals the same way: it subtracts old sizes before storing and adds new
 * ones after. The finalizer assigns null, which releases both blocks.
 */
using System;
using System.Security.Permissions;

namespace DalleZo.Utility {
	/// <summary>
	/// Specifies recorded string (compressed or not)
	/// </summary>
	[Serializable]
	public class CompressedStringOnHeap {

		public CompressedStringOnHeap() {
		}

		public CompressedStringOnHeap(bool enableCompression) {
			this.CompressionEnabled = enableCompression;
		}

		public CompressedStringOnHeap(string content) {
			this.Content = content;
		}

		/// <summary>
		/// Goes through the Content getters and setters, so the copy gets its own heap blocks
		/// rather than sharing the other's; the size statistics are not copied.
		/// </summary>
		public CompressedStringOnHeap(CompressedStringOnHeap other) {
			this.myContent.Content = other.myContent.Content;
			this.myCompressedContent.Content = other.myCompressedContent.Content;
		}

		~CompressedStringOnHeap() {
			this.Content = null;
		}

		public string Content {
			get {
				if (! myContent.IsNull) {
					return myContent.Content;
				}
				if (! myCompressedContent.IsNull) {
					return Compression.DecompressString(this.myCompressedContent.Content);
				}
				return null;
			}

			[ParametersChecked]
			set {
				// calculation bytes used
				this.BeforeClearContent();

				if (value == null) {
					this.myContent.Content = null;
					this.myCompressedContent.Content = null;
				}
				else {
					byte[] bArray = Compression.CompressString(value);
					// As in CompressedString, a 100-char string is compared against 200 bytes.
					if (bArray.Length < value.Length*2) {
						// compression is ok
						this.myContent.Content = null;
						this.myCompressedContent.Content = bArray;
					}
					else {
						// compression is bad
						this.myContent.Content = value;
						this.myCompressedContent.Content = null;
					}
				}

				// calculate bytes used
				this.myOriginalSize = 
					value != null ?
					value.Length*2 :
					0;

				// For a plain fallback BytesUsed is the encoded byte count, one per char with the
				// default ASCII encoding. So a 100-char string records 200 original and 100 stored
				// bytes.
				this.myCompressedSize = this.BytesUsed;
				this.AfterAssignContent();
			}
		}

		public bool IsNull {
			get {
				return this.myContent.IsNull && this.myCompressedContent.IsNull;
			}
		}

		public long BytesUsed {
			get {
				// trivial cases
				if (! this.myContent.IsNull) {
					// Reads only the 4-byte length header from the heap block, without copying the
					// string out.
					return this.myContent.LengthInBytes;
				}
				if (! this.myCompressedContent.IsNull) {
					return this.myCompressedContent.Length;
				}
				return 0;
			}
		}

		public bool CompressionEnabled {
			get {
				return ! this.myCompressionDisabled;
			}
			set {
				this.myCompressionDisabled = ! value;
			}
		}

		private void BeforeClearContent() {
			ourTotalOriginalSize -= myOriginalSize;
			ourTotalCompressedSize -= myCompressedSize;
		}

		private void AfterAssignContent() {
			ourTotalOriginalSize += myOriginalSize;
			ourTotalCompressedSize += myCompressedSize;
		}

		private string ByteCountToString(long cnt) {
			if (cnt < 1024) {
				return cnt.ToString() + "B";
			}
			double mb = 1024 * 1024;
			if (cnt < mb) {
				double n = (cnt/1024d);
				return n.ToString("####.##") + "KB";
			}
			return (cnt/mb).ToString("####.##") + "MB";
		}

		private HeapString myContent = new HeapString();
		private HeapByteArray myCompressedContent = new HeapByteArray();

		// statistics
		private bool myCompressionDisabled;
		private long myOriginalSize;
		private long myCompressedSize;

		// global statistics
		private static long ourTotalOriginalSize;
		private static long ourTotalCompressedSize;

	} // enf of class CompressedStringOnHeap
} // end of namespace DalleZo.Utility
