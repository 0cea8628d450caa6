// Stand-in for the XML-RPC client library's XmlRpcClientProtocol: the base of the generated
// proxies. A proxy method passes its own .NET name to Invoke/BeginInvoke; the remote name comes
// from that method's [XmlRpcMethod] attribute and the reply is mapped to its return type.
using System;
using System.IO;
using System.Net;
using System.Reflection;

namespace CookComputing.XmlRpc
{
	/// <summary>
	/// XML-RPC client: sends a methodCall by HTTP POST to Url and reads the methodResponse.
	/// </summary>
	public class XmlRpcClientProtocol
	{
		private string myUrl;

		/// <summary>
		/// The server's address, for example http://host:port.
		/// </summary>
		public string Url
		{
			get { return myUrl; }
			set { myUrl = value; }
		}

		/// <summary>
		/// Calls the remote method of the proxy method named methodName and waits for the reply.
		/// A fault reply throws XmlRpcFaultException; a transport error throws WebException.
		/// </summary>
		public object Invoke(string methodName, object[] parameters)
		{
			MethodInfo method = FindMethod(methodName);
			return Send(CreateRequest(), XmlRpcSerializer.SerializeRequest(RemoteName(method), parameters), method.ReturnType);
		}

		/// <summary>
		/// Starts the call of Invoke without waiting; the result is an XmlRpcAsyncResult.
		/// </summary>
		public IAsyncResult BeginInvoke(string methodName, object[] parameters, AsyncCallback callback, object asyncState)
		{
			MethodInfo method = FindMethod(methodName);
			byte[] body = XmlRpcSerializer.SerializeRequest(RemoteName(method), parameters);
			XmlRpcAsyncResult result = new XmlRpcAsyncResult(CreateRequest(), body, method.ReturnType, callback, asyncState);
			result.Start();
			return result;
		}

		/// <summary>
		/// Waits for a call started by BeginInvoke and gives its reply, or throws its error.
		/// </summary>
		public object EndInvoke(IAsyncResult asyncResult)
		{
			XmlRpcAsyncResult result = asyncResult as XmlRpcAsyncResult;
			if (result == null)
				throw new ArgumentException("Not the result of BeginInvoke", "asyncResult");
			return result.End();
		}

		private MethodInfo FindMethod(string methodName)
		{
			foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
			{
				if (method.Name == methodName && method.IsDefined(typeof(XmlRpcMethodAttribute), true))
					return method;
			}
			throw new MissingMethodException(GetType().FullName, methodName);
		}

		private static string RemoteName(MethodInfo method)
		{
			XmlRpcMethodAttribute attr = (XmlRpcMethodAttribute)method.GetCustomAttributes(typeof(XmlRpcMethodAttribute), true)[0];
			return String.IsNullOrEmpty(attr.Method) ? method.Name : attr.Method;
		}

		private HttpWebRequest CreateRequest()
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(myUrl);
			request.Method = "POST";
			request.ContentType = "text/xml";
			return request;
		}

		internal static object Send(HttpWebRequest request, byte[] body, Type returnType)
		{
			request.ContentLength = body.Length;
			using (Stream stream = request.GetRequestStream())
				stream.Write(body, 0, body.Length);
			using (WebResponse response = request.GetResponse())
			using (Stream stream = response.GetResponseStream())
				return XmlRpcSerializer.DeserializeResponse(stream, returnType);
		}
	}
}
