using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace DalleZo.FixedPages
{
	/// <summary>
	/// The encoded form of a fixed page text: an EncodedFixedPage element whose content is the
	/// page text, UTF-8 bytes compressed with deflate and written as base64. Page texts that do
	/// not start with that element are plain and are used as they are.
	/// </summary>
	public static class FixedPagesXmlEncoder
	{
		public const string ELEMENT_NAME = "EncodedFixedPage";
		private const string ENCODING_ATTRIBUTE = "encoding";
		private const string ENCODING_NAME = "deflate-base64";

		/// <summary>
		/// True when text is an encoded page.
		/// </summary>
		public static bool IsEncoded(string text)
		{
			return text != null && text.TrimStart().StartsWith("<" + ELEMENT_NAME, StringComparison.Ordinal);
		}

		/// <summary>
		/// Encodes a page text; Decode gives it back unchanged.
		/// </summary>
		public static string Encode(string text)
		{
			if (text == null)
				throw new ArgumentNullException("text");
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			using (MemoryStream packed = new MemoryStream())
			{
				using (DeflateStream deflate = new DeflateStream(packed, CompressionMode.Compress, true))
					deflate.Write(bytes, 0, bytes.Length);
				return "<" + ELEMENT_NAME + " " + ENCODING_ATTRIBUTE + "=\"" + ENCODING_NAME + "\">"
					+ Convert.ToBase64String(packed.ToArray()) + "</" + ELEMENT_NAME + ">";
			}
		}

		/// <summary>
		/// Decodes an encoded page. Throws FormatException when text is not an encoded page or its
		/// content is damaged.
		/// </summary>
		public static string Decode(string text)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(text.Trim());
			}
			catch (XmlException e)
			{
				throw new FormatException("Encoded fixed page is not well formed: " + e.Message, e);
			}
			XmlElement element = doc.DocumentElement;
			if (element == null || element.Name != ELEMENT_NAME)
				throw new FormatException("Not an encoded fixed page");
			string encoding = element.GetAttribute(ENCODING_ATTRIBUTE);
			if (encoding.Length > 0 && encoding != ENCODING_NAME)
				throw new FormatException("Unknown fixed page encoding " + encoding);
			byte[] packed = Convert.FromBase64String(element.InnerText.Trim());
			try
			{
				using (DeflateStream deflate = new DeflateStream(new MemoryStream(packed), CompressionMode.Decompress))
				using (StreamReader reader = new StreamReader(deflate, Encoding.UTF8))
					return reader.ReadToEnd();
			}
			catch (InvalidDataException e)
			{
				throw new FormatException("Encoded fixed page is damaged: " + e.Message, e);
			}
		}
	}
}
