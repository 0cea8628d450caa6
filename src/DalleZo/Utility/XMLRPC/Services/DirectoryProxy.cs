/*
 * Client proxy for the Avalanche.getDataServer XML-RPC call, which takes a service name plus
 * credentials and returns strings.
 */
using System;
using CookComputing.XmlRpc;

namespace DalleZo.Utility.XMLRPC.Services
{
	public class DirectoryProxy: XmlRpcClientProtocol
	{
		[XmlRpcMethod("Avalanche.getDataServer")]
		public string[] GetDataServer(string service,string user,string password)
		{
			return (string[])Invoke("GetDataServer",new Object[3]{service,user,password});
		}

		public IAsyncResult BeginGetDataServer(string service,string user,string password, AsyncCallback acb, Object state)
		{
			return BeginInvoke("GetDataServer",new Object[3]{service,user,password}, acb,state);
		}

		public string[] EndGetDataServer(IAsyncResult asr)
		{
			// The IAsyncResult passed here must come from BeginGetDataServer on this proxy.
			return (string[])EndInvoke(asr);
		}
	}
}
