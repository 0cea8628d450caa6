/*
 * Client proxy for two XML-RPC calls, GetServiceBits and GetSalt, each offered as a blocking call
 * and as a Begin/End pair. Both return loosely typed object arrays, so the caller must interpret
 * the element types.
 */
using System;
using CookComputing.XmlRpc;

namespace DalleZo.Utility.XMLRPC.Services
{
	public class ESignalEntitlementsProxy: XmlRpcClientProtocol
	{
		[XmlRpcMethod("GetServiceBits")]
		public object[] GetServiceBits(string username,string hshpassword,string salt)
		{
			// Arguments go out in signature order: username, hshpassword, salt.
			return (object[])Invoke("GetServiceBits",new Object[3]{username,hshpassword,salt});
		}

		public IAsyncResult BeginGetServiceBits(string username, string hshpassword, string salt, AsyncCallback acb, Object state)
		{
			return BeginInvoke("GetServiceBits",new Object[3]{username,hshpassword,salt}, acb, state);
		}

		public object[] EndGetServiceBits(IAsyncResult iar)
		{
			return (object[])EndInvoke(iar);
		}

		[XmlRpcMethod("GetSalt")]
		public object[] GetSalt()
		{
			// GetSalt takes no arguments, so an empty parameter array is sent.
			return (object[])Invoke("GetSalt", new object[]{});
		}

		public IAsyncResult BeginGetSalt(AsyncCallback acb, Object state)
		{
			return BeginInvoke("GetSalt",new Object[]{}, acb, state);
		}

		public object[] EndGetSalt(IAsyncResult iar)
		{
			return (object[])EndInvoke(iar);
		}
	}
}
