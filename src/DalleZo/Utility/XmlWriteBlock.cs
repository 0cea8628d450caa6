using System;
using System.Xml;

namespace DalleZo.Utility {
	
	/// <summary>An IDisposable structure for writing XML blocks</summary>
	public struct XmlWriteBlock : IDisposable {
		
		private XmlWriter myWriter;
		
		/// <summary>construct an XmlWriteBlock</summary>
		/// <param name="writer">The writer on which the block starts and is ended</param>
		/// <param name="localName">The name of the block</param>
		public XmlWriteBlock (XmlWriter writer, string localName) {
			// The start element is written at construction, so put the block in a using statement
			// to make sure the matching end element is written.
			Param.NotNull(writer);
			Param.NotEmpty(localName);
			writer.WriteStartElement(localName);
			myWriter = writer;
		}
		
		/// <summary>Dispose of the block, ending it</summary>
		public void Dispose() {
			// Writes the end element of whatever element is open on the writer, so nested blocks
			// must be disposed in reverse order.
			myWriter.WriteEndElement();
		}
	}
}
