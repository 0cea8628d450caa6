// Stand-in for the XML-RPC client library's XmlRpcMethodAttribute: names the remote method
// that a proxy's .NET method calls.
using System;

namespace CookComputing.XmlRpc
{
	/// <summary>
	/// Marks a proxy method with the name of the remote method it calls.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class XmlRpcMethodAttribute: Attribute
	{
		private string myMethod;

		public XmlRpcMethodAttribute(string method)
		{
			myMethod = method;
		}

		/// <summary>
		/// The remote method name sent in methodCall/methodName.
		/// </summary>
		public string Method
		{
			get { return myMethod; }
		}
	}
}
