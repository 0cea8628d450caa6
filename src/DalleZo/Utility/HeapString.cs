/*
 * Keeps a string as encoded bytes in a HeapByteArray, converting with the current Encoding (ASCII
 * by default) on each get and set. Serialization saves the decoded string under "Content".
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Security.Permissions;

namespace DalleZo.Utility {
	/// <summary>
	/// String stored on the native heap.
	/// </summary>
	[Serializable]
	public class HeapString: IDisposable, ISerializable {

		public HeapString() {
		}

		public HeapString(Encoding encoding) {
			this.Encoding = encoding;
		}

		public HeapString(string s) {
			this.Content = s;
		}

		public HeapString(string s, Encoding encoding) {
			// The encoding is set before the content because the setter encodes with whatever
			// encoding is current at that moment.
			this.Encoding = encoding;
			this.Content = s;
		}

		public HeapString(SerializationInfo info, StreamingContext context) {
			// The encoding is not serialized, so a deserialized instance decodes with the default
			// ASCII.
			this.Content = info.GetString("Content");
		}

		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			Param.NotNull(info, context);

			info.AddValue("Content", this.Content);
		}


		#region IDisposable Members
		public void Dispose() {
			this.myByteArray.Dispose();
		}
		#endregion

		public string Content {
			get {
				byte[] b = this.myByteArray.Content;
				if (b != null) {
					return this.myEncoding.GetString(b);
				}
				return null;
			}
			[ParametersChecked]
			set {
				// Null stays null. An empty string encodes to zero bytes but still gets a 4-byte
				// heap block, so IsNull is false for "".
				byte[] b = (value == null) ? null : this.myEncoding.GetBytes(value);
				this.myByteArray.Content = b;
			}
		}

		/// <summary>
		/// Counts encoded bytes, not characters.
		/// </summary>
		public int LengthInBytes {
			get {
				return this.myByteArray.Length;
			}
		}

		public bool IsNull {
			get {
				return this.myByteArray.IsNull;
			}
		}

		public Encoding Encoding {
			get {
				return myEncoding;
			}
			set {
				Param.NotNull(value);
				this.myEncoding = value;
			}
		}

		private Encoding myEncoding = Encoding.ASCII;
		private HeapByteArray myByteArray = new HeapByteArray();
	} // enf of class HeapString
} // end of namespace DalleZo.Utility
