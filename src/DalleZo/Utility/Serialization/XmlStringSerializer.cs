/*
 * Wraps a HierarchicalXmlFormatter to write objects to an XML string and to read them back. The
 * writer begins a write in its constructor, optionally under a named root node, passes each
 * Serialize call to the formatter and ends the write when Content is read. The reader hands the
 * whole content to BeginRead in its constructor, so Deserialize can be called right away. The
 * overloads that take info and context build the formatter with them.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace DalleZo.Utility.Serialization
{
	/// <summary>
	/// Modeled after XMLSerializer.  But provides some helpful
	/// abstractions for our usage.  i.e., you want to turn 
	/// an IControlDescriptor into an XML string. and conversely
	/// go from an XML string to an IControlDescriptor.
	/// </summary>

	public class XmlStringSerializer
	{
		private HierarchicalXmlFormatter myFormatter;

        public XmlStringSerializer()
        {
            myFormatter = new HierarchicalXmlFormatter();
            BeginWrite(null);
		}
        public XmlStringSerializer(string rootXmlNodeName)
        {
            myFormatter = new HierarchicalXmlFormatter();
            BeginWrite(rootXmlNodeName);
		}

        public XmlStringSerializer(SerializationInfo info, StreamingContext context)
        {
            myFormatter = new HierarchicalXmlFormatter(info, context);
            BeginWrite(null);
        }
        public XmlStringSerializer(SerializationInfo info, StreamingContext context, string rootXmlNodeName)
        {
            myFormatter = new HierarchicalXmlFormatter(info, context);
            BeginWrite(rootXmlNodeName);
        }

		public void Serialize(object tree)
		{
			myFormatter.Serialize(tree);
		}
        public void Serialize(object tree, string xmlNodeName)
        {
            myFormatter.Serialize(tree, xmlNodeName);
        }

		public IFormatter Formatter
		{
			get
			{
				return myFormatter;
			}
		}

		public Stream Stream
		{
			get
			{
				return myFormatter.WriteStream;
			}
		}

		/// <summary>
		/// Each read calls EndWrite before returning the formatter's XML.
		/// </summary>
		public string Content
		{
			get
			{
                EndWrite();
				return myFormatter.ContentAsXml;
			}
		}

        /// <summary>
        /// A null name selects the formatter's parameterless BeginWrite.
        /// </summary>
        private void BeginWrite(string rootXmlNodeName)
        {
            if (rootXmlNodeName != null)
                myFormatter.BeginWrite(rootXmlNodeName);
            else
                myFormatter.BeginWrite();
        }
        private void EndWrite()
        {
            myFormatter.EndWrite();
        }
    }

	public class XmlStringDeserializer
	{
        private HierarchicalXmlFormatter myFormatter;
		public XmlStringDeserializer(string content)
		{
			myFormatter = new HierarchicalXmlFormatter();
            myFormatter.BeginRead(content);
		}

        public XmlStringDeserializer (string content, SerializationInfo info, StreamingContext context)
        {
            myFormatter = new HierarchicalXmlFormatter(info, context);
            myFormatter.BeginRead(content);
        }

		public object Deserialize()
		{
            return myFormatter.Deserialize();
		}

		public IFormatter Formatter
		{
			get
			{
				return myFormatter;
			}
		}
		public Stream Stream
		{
			get
			{
				return myFormatter.ReadStream;
			}
		}
    }
}
