using System;
using System.Xml;

namespace DalleZo.Utility {
	/// <summary>An IDisposable structure for reading XML blocks</summary>
	public struct XmlReadBlock : IDisposable {
		private XmlReader myReader;
		private bool myIsEmptyElement;
		/// <summary>the name, value pairs of my attributes</summary>
		private string[] myAttributes;

		/// <summary>construct a XmlReadBlock</summary>
		/// <param name="reader">The reader from which the block ends</param>
		/// <param name="localName">The name of the block</param>
		public XmlReadBlock (XmlReader reader, string localName) {
			Param.NotNull(reader);
			Param.NotEmpty(localName);
			reader.MoveToContent();
			// Read before ReadStartElement, which moves the reader past the element; an empty
			// element has no end tag to read on dispose.
			myIsEmptyElement = reader.IsEmptyElement;
			if (reader.HasAttributes) {
				// Attributes are copied now because they can no longer be read once the reader has
				// moved into the content.
				myAttributes = new string[reader.AttributeCount * 2];
				int i = 0;
				while (reader.MoveToNextAttribute()) {
					myAttributes[i++] = reader.Name;
					myAttributes[i++] = reader.Value;
				}
				reader.MoveToElement();
			} else
				myAttributes = null;
			// Throws if the current element is not named localName.
			reader.ReadStartElement(localName);
			myReader = reader;
		}
		
		/// <summary>dispose of the block, ending it</summary>
		public void Dispose() {
			if (!myIsEmptyElement)
				myReader.ReadEndElement();
		}
		
		/// <summary>Get an attribute for the current element</summary>
		public string GetAttribute(string name) {
			Param.NotNull(name);
			// Name comparison is exact and case-sensitive; a missing attribute throws rather than
			// returning null.
			if (myAttributes != null)
				for (int i = 0; i < myAttributes.Length; i += 2)
					if (myAttributes[i] == name)
						return myAttributes[i+1];
			throw new XmlException ("Attribute "+name+" not found.");
		}
	}
}
