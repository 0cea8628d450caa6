// Part of the stand-in for the XML-RPC client library: writes methodCall documents and reads
// methodResponse documents, mapping XML-RPC values to and from .NET types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace CookComputing.XmlRpc
{
	/// <summary>
	/// XML-RPC encoding. string, int, boolean, double, dateTime.iso8601, base64, array and struct
	/// values go to string, int (i8 to long), bool, double, DateTime, byte[], arrays and classes or
	/// structs (members by name). A struct read as object becomes a Dictionary of string to object.
	/// </summary>
	internal static class XmlRpcSerializer
	{
		private const string DateFormat = "yyyyMMdd'T'HH':'mm':'ss";
		private static readonly string[] ourDateFormats = { DateFormat, "yyyy'-'MM'-'dd'T'HH':'mm':'ss", "yyyyMMdd'T'HH':'mm':'ss'Z'", "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'" };

		#region Writing

		/// <summary>
		/// The real XML-RPC.NET XmlRpcSerializer is a public class used through instances that
		/// write an XmlRpcRequest to a stream. This stub is an internal static class that takes a
		/// method name and an argument array and returns bytes.
		/// </summary>
		public static byte[] SerializeRequest(string methodName, object[] parameters)
		{
			MemoryStream stream = new MemoryStream();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = new UTF8Encoding(false);
			using (XmlWriter writer = XmlWriter.Create(stream, settings))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("methodCall");
				writer.WriteElementString("methodName", methodName);
				writer.WriteStartElement("params");
				foreach (object parameter in parameters)
				{
					writer.WriteStartElement("param");
					WriteValue(writer, parameter);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
			return stream.ToArray();
		}

		private static void WriteValue(XmlWriter writer, object value)
		{
			if (value == null)
				throw new ArgumentNullException("value", "XML-RPC has no null value");
			writer.WriteStartElement("value");
			if (value is string)
				writer.WriteElementString("string", (string)value);
			else if (value is int || value is short || value is byte)
				writer.WriteElementString("int", Convert.ToInt32(value).ToString(CultureInfo.InvariantCulture));
			else if (value is long)
				writer.WriteElementString("i8", ((long)value).ToString(CultureInfo.InvariantCulture));
			else if (value is bool)
				writer.WriteElementString("boolean", (bool)value ? "1" : "0");
			else if (value is double || value is float || value is decimal)
				writer.WriteElementString("double", Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
			else if (value is DateTime)
				writer.WriteElementString("dateTime.iso8601", ((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture));
			else if (value is byte[])
				writer.WriteElementString("base64", Convert.ToBase64String((byte[])value));
			else if (value is IDictionary)
			{
				writer.WriteStartElement("struct");
				foreach (DictionaryEntry entry in (IDictionary)value)
					WriteMember(writer, entry.Key.ToString(), entry.Value);
				writer.WriteEndElement();
			}
			else if (value is IEnumerable)
			{
				writer.WriteStartElement("array");
				writer.WriteStartElement("data");
				foreach (object item in (IEnumerable)value)
					WriteValue(writer, item);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			else
			{
				writer.WriteStartElement("struct");
				foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
					WriteMember(writer, field.Name, field.GetValue(value));
				foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					if (property.CanRead && property.GetIndexParameters().Length == 0)
						WriteMember(writer, property.Name, property.GetValue(value, null));
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		private static void WriteMember(XmlWriter writer, string name, object value)
		{
			writer.WriteStartElement("member");
			writer.WriteElementString("name", name);
			WriteValue(writer, value);
			writer.WriteEndElement();
		}

		#endregion

		#region Reading

		/// <summary>
		/// Reads a methodResponse. A fault throws XmlRpcFaultException; otherwise the single
		/// param's value is mapped to returnType.
		/// </summary>
		public static object DeserializeResponse(Stream stream, Type returnType)
		{
			XmlDocument doc = new XmlDocument();
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Prohibit;
			using (XmlReader reader = XmlReader.Create(stream, settings))
				doc.Load(reader);

			XmlElement root = doc.DocumentElement;
			if (root == null || root.Name != "methodResponse")
				throw new XmlException("Reply is not an XML-RPC methodResponse");

			XmlElement fault = Child(root, "fault");
			if (fault != null)
			{
				object faultValue = ReadValue(Required(fault, "value"), typeof(object));
				IDictionary<string, object> members = faultValue as IDictionary<string, object>;
				if (members == null || !members.ContainsKey("faultCode") || !members.ContainsKey("faultString"))
					throw new XmlException("Malformed XML-RPC fault");
				throw new XmlRpcFaultException(Convert.ToInt32(members["faultCode"], CultureInfo.InvariantCulture), Convert.ToString(members["faultString"], CultureInfo.InvariantCulture));
			}

			XmlElement param = Required(Required(root, "params"), "param");
			XmlElement value = Required(param, "value");
			if (returnType == typeof(void))
				return null;
			return ReadValue(value, returnType);
		}

		private static object ReadValue(XmlElement valueElement, Type target)
		{
			XmlElement typed = FirstChildElement(valueElement);
			string kind = typed == null ? "string" : typed.Name;
			string text = typed == null ? valueElement.InnerText : typed.InnerText;

			object result;
			switch (kind)
			{
				case "string":
					result = text;
					break;
				case "int":
				case "i4":
					result = Int32.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
					break;
				case "i8":
					result = Int64.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
					break;
				case "boolean":
					string b = text.Trim();
					if (b != "0" && b != "1")
						throw new XmlException("Invalid XML-RPC boolean: " + b);
					result = b == "1";
					break;
				case "double":
					result = Double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
					break;
				case "dateTime.iso8601":
					result = DateTime.ParseExact(text.Trim(), ourDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
					break;
				case "base64":
					result = Convert.FromBase64String(text.Trim());
					break;
				case "nil":
					return null;
				case "array":
					return ReadArray(Required(typed, "data"), target);
				case "struct":
					return ReadStruct(typed, target);
				default:
					throw new XmlException("Unknown XML-RPC value type: " + kind);
			}
			return Coerce(result, target);
		}

		private static object Coerce(object value, Type target)
		{
			if (target == typeof(object) || target.IsInstanceOfType(value))
				return value;
			// Widening number conversions only: an int fits a long or a double.
			if (value is int && (target == typeof(long) || target == typeof(double)))
				return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
			if (value is long && target == typeof(double))
				return Convert.ToDouble(value);
			throw new InvalidCastException("XML-RPC " + value.GetType().Name + " value does not map to " + target.FullName);
		}

		private static object ReadArray(XmlElement data, Type target)
		{
			Type elementType;
			if (target == typeof(object))
				elementType = typeof(object);
			else if (target.IsArray)
				elementType = target.GetElementType();
			else
				throw new InvalidCastException("XML-RPC array does not map to " + target.FullName);

			List<object> items = new List<object>();
			foreach (XmlNode node in data.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element != null && element.Name == "value")
					items.Add(ReadValue(element, elementType));
			}
			Array array = Array.CreateInstance(elementType, items.Count);
			for (int i = 0; i < items.Count; ++i)
				array.SetValue(items[i], i);
			return array;
		}

		private static object ReadStruct(XmlElement structElement, Type target)
		{
			bool untyped = target == typeof(object) || typeof(IDictionary<string, object>).IsAssignableFrom(target);
			if (!untyped && (target.IsArray || target.IsPrimitive || target == typeof(string)))
				throw new InvalidCastException("XML-RPC struct does not map to " + target.FullName);

			// An untyped struct becomes a Dictionary<string, object> in this stub, while
			// XML-RPC.NET returns an XmlRpcStruct.
			Dictionary<string, object> members = untyped ? new Dictionary<string, object>() : null;
			object instance = untyped ? null : Activator.CreateInstance(target);
			foreach (XmlNode node in structElement.ChildNodes)
			{
				XmlElement member = node as XmlElement;
				if (member == null || member.Name != "member")
					continue;
				string name = Required(member, "name").InnerText;
				XmlElement value = Required(member, "value");
				if (untyped)
				{
					members[name] = ReadValue(value, typeof(object));
					continue;
				}
				FieldInfo field = target.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				PropertyInfo property = field == null ? target.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) : null;
				if (field != null)
					field.SetValue(instance, ReadValue(value, field.FieldType));
				else if (property != null && property.CanWrite)
					property.SetValue(instance, ReadValue(value, property.PropertyType), null);
			}
			return untyped ? members : instance;
		}

		private static XmlElement FirstChildElement(XmlElement parent)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node is XmlElement)
					return (XmlElement)node;
			}
			return null;
		}

		private static XmlElement Child(XmlElement parent, string name)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (node is XmlElement && node.Name == name)
					return (XmlElement)node;
			}
			return null;
		}

		private static XmlElement Required(XmlElement parent, string name)
		{
			XmlElement child = Child(parent, name);
			if (child == null)
				throw new XmlException("XML-RPC reply lacks <" + name + "> in <" + parent.Name + ">");
			return child;
		}

		#endregion
	}
}
