using System;
using System.IO;
using System.Text;
using System.Xml;

namespace DalleZo.Utility.Serialization
{
	/// <summary>
	/// An object graph in serialized form, kept as XML text:
	/// &lt;PackagedObjects&gt;&lt;ObjectEntry objectType="..." version="1.0" encoding="base64"
	/// lengthAsString="..."&gt;data&lt;/ObjectEntry&gt;&lt;/PackagedObjects&gt;.
	/// ObjectPackager writes and reads it.
	/// </summary>
	[Serializable]
	public class PackagedObjects
	{
		private const string RootElement = "PackagedObjects";
		private const string EntryElement = "ObjectEntry";

		private readonly string myContent;

		/// <summary>
		/// Takes the text given by Content.
		/// </summary>
		public PackagedObjects(string content)
		{
			Param.NotNull(content);
			myContent = content;
		}

		/// <summary>
		/// Packages the serialized bytes of an object of the given type.
		/// </summary>
		internal PackagedObjects(byte[] data, Type objectType)
		{
			Param.NotNull(data);
			StringBuilder sb = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				writer.WriteStartElement(RootElement);
				writer.WriteStartElement(EntryElement);
				if (objectType != null)
					writer.WriteAttributeString("objectType", objectType.FullName);
				writer.WriteAttributeString("version", "1.0");
				writer.WriteAttributeString("encoding", "base64");
				writer.WriteAttributeString("lengthAsString", data.Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
				writer.WriteBase64(data, 0, data.Length);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			myContent = sb.ToString();
		}

		/// <summary>
		/// The package as XML text.
		/// </summary>
		public string Content
		{
			get { return myContent; }
		}

		/// <summary>
		/// The serialized bytes held in the package.
		/// </summary>
		internal byte[] GetData()
		{
			using (XmlReader reader = XmlReader.Create(new StringReader(myContent)))
			{
				reader.ReadToFollowing(EntryElement);
				Param.Check(reader.NodeType == XmlNodeType.Element, "No " + EntryElement + " in packaged objects.");
				return Convert.FromBase64String(reader.ReadElementContentAsString());
			}
		}
	}
}
