/*
 * Client proxy for the query_option_chain XML-RPC call, offered as a blocking call and as
 * BeginQueryOptionChain/EndQueryOptionChain, with four string arguments.
 */
using System;
using CookComputing.XmlRpc;

namespace DalleZo.Utility.XMLRPC.Services
{
	public class QueryOptionChainProxy: XmlRpcClientProtocol
	{
		[XmlRpcMethod("query_option_chain")]
		public string[] QueryOptionChain(string username, string password, string sessionID, string query)
		{
			// The cast matches the declared string[] return type, which the library uses when it
			// deserializes the response.
			return (string[])Invoke("QueryOptionChain",new Object[4]{username,password,sessionID,query});
		}

		public IAsyncResult BeginQueryOptionChain(string username, string password, string sessionID, string query, AsyncCallback acb, Object state)
		{
			return BeginInvoke("QueryOptionChain",new Object[4]{username,password,sessionID,query}, acb, state);
		}

		public string[] EndQueryOptionChain(IAsyncResult asr)
		{
			return (string[])EndInvoke(asr);
		}
	}
}
