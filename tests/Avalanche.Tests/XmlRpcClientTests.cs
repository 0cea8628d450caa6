/*
 * Tests the XML-RPC client proxies against a local HTTP server that answers exactly one request
 * with a canned methodResponse. Each test starts a OneShotServer, points a proxy's Url at it and
 * makes one call. It then checks the decoded return value and, where needed, the request XML the
 * server captured. The server must exist before the call, because its thread blocks waiting for
 * that single request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using CookComputing.XmlRpc;
using DalleZo.Utility.XMLRPC.Services;
using Xunit;

namespace Avalanche.Tests
{
	public class XmlRpcClientTests
	{
		/// <summary>
		/// Answers one POST on 127.0.0.1 with the given methodResponse and keeps the request body.
		/// </summary>
		private sealed class OneShotServer: IDisposable
		{
			private readonly HttpListener myListener = new HttpListener();
			private readonly Thread myThread;
			public string Url;
			public string RequestBody;

			public OneShotServer(string reply)
			{
				// Binding to port 0 lets the OS pick a free port; the probe is stopped at once so
				// HttpListener can register the same port in its prefix.
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				Url = "http://127.0.0.1:" + port + "/";
				myListener.Prefixes.Add(Url);
				myListener.Start();
				// Handles one context only: it stores the raw request body for later assertions,
				// then writes the reply with an explicit length and closes the response.
				myThread = new Thread(delegate()
				{
					HttpListenerContext ctx = myListener.GetContext();
					using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
						RequestBody = reader.ReadToEnd();
					byte[] body = Encoding.UTF8.GetBytes(reply);
					ctx.Response.ContentType = "text/xml";
					ctx.Response.ContentLength64 = body.Length;
					ctx.Response.OutputStream.Write(body, 0, body.Length);
					ctx.Response.Close();
				});
				// A background thread cannot keep the test process alive if no request ever
				// arrives.
				myThread.IsBackground = true;
				myThread.Start();
			}

			public void Dispose()
			{
				// The join is bounded so a thread still waiting for a request cannot hang the
				// test.
				myThread.Join(5000);
				myListener.Close();
			}
		}

		[Fact]
		public void FlashQueryPostsPositionalParamsAndMapsArraysAndStructs()
		{
			// The outer array holds two values. The first is a nested array whose middle value has
			// no type tag, which XML-RPC reads as a string, and whose last value is
			// entity-escaped. The second is a struct with int, boolean and double members.
			string reply = "<?xml version=\"1.0\"?><methodResponse><params><param><value><array><data>" +
				"<value><array><data><value><string>IBM</string></value><value>Q1</value><value><string>Q&amp;0</string></value></data></array></value>" +
				"<value><struct><member><name>Quid</name><value><i4>42</i4></value></member>" +
				"<member><name>Live</name><value><boolean>1</boolean></value></member>" +
				"<member><name>Last</name><value><double>-1.5</double></value></member></struct></value>" +
				"</data></array></value></param></params></methodResponse>";
			using (OneShotServer server = new OneShotServer(reply))
			{
				QueryFlashProxy proxy = new QueryFlashProxy();
				proxy.Url = server.Url;
				// The proxy is passed as the async state so EndQueryFlash can be called on the
				// object recovered from the IAsyncResult.
				IAsyncResult asr = proxy.BeginQueryFlash("joe", "pw", "SID:7", "fs IBM", "ErgonomicSymbol Quid UnderlyerQuid", null, proxy);
				object[] result = ((QueryFlashProxy)asr.AsyncState).EndQueryFlash(asr);

				Assert.Equal(2, result.Length);
				Assert.Equal(new object[] { "IBM", "Q1", "Q&0" }, (object[])result[0]);
				Dictionary<string, object> fields = (Dictionary<string, object>)result[1];
				Assert.Equal(42, fields["Quid"]);
				Assert.Equal(true, fields["Live"]);
				Assert.Equal(-1.5, fields["Last"]);

				XmlDocument call = new XmlDocument();
				call.LoadXml(server.RequestBody);
				Assert.Equal("query_flash", call.SelectSingleNode("/methodCall/methodName").InnerText);
				// Five positional string params are expected; index 3 is the fourth argument, the
				// query text.
				XmlNodeList values = call.SelectNodes("/methodCall/params/param/value/string");
				Assert.Equal(5, values.Count);
				Assert.Equal("fs IBM", values[3].InnerText);
			}
		}

		[Fact]
		public void FaultReplyThrowsFaultExceptionAndWrongReplyTypeFailsCast()
		{
			string fault = "<?xml version=\"1.0\"?><methodResponse><fault><value><struct>" +
				"<member><name>faultCode</name><value><int>4</int></value></member>" +
				"<member><name>faultString</name><value><string>Too many parameters.</string></value></member>" +
				"</struct></value></fault></methodResponse>";
			using (OneShotServer server = new OneShotServer(fault))
			{
				DirectoryProxy proxy = new DirectoryProxy();
				proxy.Url = server.Url;
				// The fault struct's faultCode and faultString come back as properties of the
				// thrown exception.
				XmlRpcFaultException ex = Assert.Throws<XmlRpcFaultException>(() => proxy.GetDataServer("quote", "joe", "pw"));
				Assert.Equal(4, ex.FaultCode);
				Assert.Equal("Too many parameters.", ex.FaultString);
			}

			string number = "<?xml version=\"1.0\"?><methodResponse><params><param><value><int>1</int></value></param></params></methodResponse>";
			using (OneShotServer server = new OneShotServer(number))
			{
				CategorySymbolSearchProxy proxy = new CategorySymbolSearchProxy();
				proxy.Url = server.Url;
				// The reply decodes to an int, which QueryCategory cannot cast to its result type.
				Assert.Throws<InvalidCastException>(() => proxy.QueryCategory("joe", "pw", "SID:7", "fs IB", "by_id"));
			}
		}
	}
}
