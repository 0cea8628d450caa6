// Part of the stand-in servers (stubs/Servers): the XML-RPC side of the stand-ins for the FS kit's
// directory services and the entitlement server. A methodCall comes in by HTTP POST; the method of
// that name answers with a methodResponse, or a fault for an unknown method or bad parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace StandInServers
{
	/// <summary>
	/// Serves XML-RPC methods on http://ADDRESS:PORT/ for one or more ports. Values map both ways
	/// between string, int (i4), long (i8), boolean, double, array and struct and string, int,
	/// long, bool, double, arrays and dictionaries.
	/// </summary>
	public class XmlRpcServer : IDisposable
	{
		private const int FAULT_UNKNOWN_METHOD = 1;
		private const int FAULT_BAD_PARAMETERS = 2;

		private readonly HttpListener myListener = new HttpListener();
		private readonly Dictionary<string, Func<object[], object>> myMethods;

		public XmlRpcServer(string address, IEnumerable<int> ports, Dictionary<string, Func<object[], object>> methods)
		{
			myMethods = methods;
			foreach (int port in new HashSet<int>(ports))
				myListener.Prefixes.Add("http://" + address + ":" + port + "/");
			myListener.Start();
			myListener.BeginGetContext(OnRequest, null);
		}

		public void Dispose()
		{
			myListener.Close();
		}

		private void OnRequest(IAsyncResult result)
		{
			HttpListenerContext context;
			try
			{
				context = myListener.EndGetContext(result);
				myListener.BeginGetContext(OnRequest, null);
			}
			catch (Exception)
			{
				// The listener was closed.
				return;
			}
			try
			{
				byte[] reply = Encoding.UTF8.GetBytes(Call(context.Request.InputStream));
				context.Response.ContentType = "text/xml";
				context.Response.ContentLength64 = reply.Length;
				context.Response.OutputStream.Write(reply, 0, reply.Length);
				context.Response.Close();
			}
			catch (Exception e)
			{
				Trace.WriteLine("XML-RPC server: " + e);
				context.Response.Abort();
			}
		}

		/// <summary>
		/// Reads one methodCall and gives the methodResponse text.
		/// </summary>
		public string Call(Stream request)
		{
			XmlDocument call = new XmlDocument();
			call.XmlResolver = null;
			call.Load(request);
			string name = call.SelectSingleNode("/methodCall/methodName").InnerText.Trim();
			List<object> parameters = new List<object>();
			foreach (XmlElement value in call.SelectNodes("/methodCall/params/param/value"))
				parameters.Add(ReadValue(value));

			Func<object[], object> method;
			if (!myMethods.TryGetValue(name, out method))
				return Fault(FAULT_UNKNOWN_METHOD, "Unknown method " + name);
			object answer;
			try
			{
				answer = method(parameters.ToArray());
			}
			catch (Exception e)
			{
				if (e is InvalidCastException || e is IndexOutOfRangeException || e is FormatException)
					return Fault(FAULT_BAD_PARAMETERS, "Bad parameters for " + name);
				throw;
			}
			return Document(w =>
			{
				w.WriteStartElement("params");
				w.WriteStartElement("param");
				WriteValue(w, answer);
				w.WriteEndElement();
				w.WriteEndElement();
			});
		}

		private static string Fault(int code, string message)
		{
			Hashtable fault = new Hashtable();
			fault["faultCode"] = code;
			fault["faultString"] = message;
			return Document(w =>
			{
				w.WriteStartElement("fault");
				WriteValue(w, fault);
				w.WriteEndElement();
			});
		}

		private static string Document(Action<XmlWriter> body)
		{
			// The declaration is written by hand: a writer on a string would call it UTF-16.
			StringBuilder text = new StringBuilder("<?xml version=\"1.0\"?>");
			using (XmlWriter w = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				w.WriteStartElement("methodResponse");
				body(w);
				w.WriteEndElement();
			}
			return text.ToString();
		}

		private static object ReadValue(XmlElement value)
		{
			XmlElement typed = null;
			foreach (XmlNode node in value.ChildNodes)
			{
				if (node is XmlElement)
				{
					typed = (XmlElement)node;
					break;
				}
			}
			if (typed == null)
				return value.InnerText;
			switch (typed.Name)
			{
				case "string":
					return typed.InnerText;
				case "int":
				case "i4":
					return int.Parse(typed.InnerText.Trim(), CultureInfo.InvariantCulture);
				case "i8":
					return long.Parse(typed.InnerText.Trim(), CultureInfo.InvariantCulture);
				case "boolean":
					return typed.InnerText.Trim() == "1";
				case "double":
					return double.Parse(typed.InnerText.Trim(), CultureInfo.InvariantCulture);
				case "array":
					List<object> items = new List<object>();
					foreach (XmlElement item in typed.SelectNodes("data/value"))
						items.Add(ReadValue(item));
					return items.ToArray();
				case "struct":
					Dictionary<string, object> members = new Dictionary<string, object>();
					foreach (XmlElement member in typed.SelectNodes("member"))
						members[member.SelectSingleNode("name").InnerText] = ReadValue((XmlElement)member.SelectSingleNode("value"));
					return members;
				// A dateTime.iso8601 or base64 value comes back here as its raw text, although
				// XML-RPC defines the first as a date and time and the second as base64-encoded
				// bytes.
				default:
					return typed.InnerText;
			}
		}

		private static void WriteValue(XmlWriter w, object value)
		{
			w.WriteStartElement("value");
			if (value is string)
				w.WriteElementString("string", (string)value);
			else if (value is int)
				w.WriteElementString("int", ((int)value).ToString(CultureInfo.InvariantCulture));
			else if (value is long)
				w.WriteElementString("i8", ((long)value).ToString(CultureInfo.InvariantCulture));
			else if (value is bool)
				w.WriteElementString("boolean", (bool)value ? "1" : "0");
			else if (value is double)
				w.WriteElementString("double", ((double)value).ToString("R", CultureInfo.InvariantCulture));
			else if (value is IDictionary)
			{
				w.WriteStartElement("struct");
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					w.WriteStartElement("member");
					w.WriteElementString("name", entry.Key.ToString());
					WriteValue(w, entry.Value);
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
			else
			{
				w.WriteStartElement("array");
				w.WriteStartElement("data");
				foreach (object item in (IEnumerable)value)
					WriteValue(w, item);
				w.WriteEndElement();
				w.WriteEndElement();
			}
			w.WriteEndElement();
		}
	}
}
