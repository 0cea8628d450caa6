/*
 * Client proxy for the query_flash XML-RPC call. It returns an untyped object array, so callers
 * must cast each element themselves.
 */
using System;
using CookComputing.XmlRpc;

namespace DalleZo.Utility.XMLRPC.Services
{
	public class QueryFlashProxy: XmlRpcClientProtocol
	{
		[XmlRpcMethod("query_flash")]
		public object[] QueryFlash(string username,string password,string sessionID,string query,string attributes)
		{
			// Parameters go out in this order: username, password, sessionID, query, attributes.
			return (object[])Invoke("QueryFlash",new Object[5]{username,password,sessionID,query,attributes});
		}

		public IAsyncResult BeginQueryFlash(string username,string password,string sessionID,string query,string attributes, AsyncCallback cb, object state)
		{
			return BeginInvoke("QueryFlash",new Object[5]{username,password,sessionID,query,attributes}, cb, state);
		}

		public object[] EndQueryFlash(IAsyncResult asr)
		{
			return (object[])EndInvoke(asr);
		}
	}
}
