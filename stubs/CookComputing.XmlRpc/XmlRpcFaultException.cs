// Stand-in for the XML-RPC client library's XmlRpcFaultException: a fault reply from the server.
using System;

namespace CookComputing.XmlRpc
{
	/// <summary>
	/// Thrown when the server answers a call with a fault struct (faultCode, faultString).
	/// </summary>
	public class XmlRpcFaultException: ApplicationException
	{
		private int myFaultCode;
		private string myFaultString;

		public XmlRpcFaultException(int faultCode, string faultString)
			: base("Server returned a fault exception: [" + faultString + "]")
		{
			myFaultCode = faultCode;
			myFaultString = faultString;
		}

		public int FaultCode
		{
			get { return myFaultCode; }
		}

		public string FaultString
		{
			get { return myFaultString; }
		}
	}
}
