/*
 * Holds a string either as zip-compressed UTF-8 bytes or as the plain string, whichever takes
 * fewer bytes, and keeps class-wide totals of original and stored sizes. Each Content assignment
 * first subtracts this instance's previous sizes from the static totals. It then stores the new
 * value with at most one of the two fields set, and adds the new sizes back. The finalizer assigns
 * null so that this instance's share leaves the totals.
 */
using System;

namespace DalleZo.Utility {
	[Serializable]
	public class CompressedString {
		public CompressedString() {
		}

		public CompressedString(bool enableCompression) {
			this.CompressionEnabled = enableCompression;
		}

		public CompressedString(string content) {
			this.Content = content;
		}

		/// <summary>
		/// Shares the other instance's string and byte array references; the copy's own size fields
		/// stay zero.
		/// </summary>
		public CompressedString(CompressedString other) {
			this.myContent = other.myContent;
			this.myCompressedContent = other.myCompressedContent;
		}

		~CompressedString() {
			this.Content = null;
		}

		public string Content {
			get {
				if (this.myContent != null) {
					return this.myContent;
				}
				if (this.myCompressedContent != null) {
					return Compression.DecompressString(this.myCompressedContent);
				}
				return null;
			}

			[ParametersChecked]
			set {
				// calculation bytes used
				this.BeforeClearContent();

				if (value == null) {
					this.myContent = null;
					this.myCompressedContent = null;
				}
				else {
					byte[] bArray = Compression.CompressString(value);
					// Compares against two bytes per char. A 100-char string costs 200 bytes
					// plain, so a 150-byte compressed result is kept and a 200-byte one is not. An
					// empty string compresses to an empty array, 0 is not below 0, and "" is kept
					// plain.
					if (bArray.Length < value.Length*2) {
						// compression is ok
						this.myContent = null;
						this.myCompressedContent = bArray;
					}
					else {
						// compression is bad
						this.myContent = value;
						this.myCompressedContent = null;
					}

					
				}

				// calculate bytes used
				this.myOriginalSize = 
					value != null ?
					value.Length*2 :
					0;

				// For a plain fallback both recorded sizes are equal, since BytesUsed also counts
				// two bytes per char.
				this.myCompressedSize = this.BytesUsed;
				this.AfterAssignContent();
			}
		}

		public bool IsNull {
			get {
				return this.myContent == null && this.myCompressedContent == null;
			}
		}

		public long BytesUsed {
			get {
				// trivial cases
				if (this.myContent != null) {
					return this.myContent.Length*2;
				}
				if (this.myCompressedContent != null) {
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

		/// <summary>
		/// Example: 512 gives "512B", 1536 gives 1536/1024 = 1.5 and "1.5KB", and 2097152 gives
		/// "2MB". The "####.##" format drops trailing zeros and uses the current culture's decimal
		/// separator.
		/// </summary>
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

		// content
		private string myContent;
		private byte[] myCompressedContent;
		private bool myCompressionDisabled;

		// statistics
		private long myOriginalSize;
		private long myCompressedSize;

		// global statistics
		private static long ourTotalOriginalSize;
		private static long ourTotalCompressedSize;
	}
} // end of namespace DalleZo.Utility
