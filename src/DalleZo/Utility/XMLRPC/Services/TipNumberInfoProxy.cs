/*
 * Client proxy for the query_tip_number XML-RPC call, which takes user, password, session ID and
 * query strings and returns strings.
 */
using System;
using CookComputing.XmlRpc;

namespace DalleZo.Utility.XMLRPC.Services
{
	public class TipNumberInfoProxy: XmlRpcClientProtocol
	{
		[XmlRpcMethod("query_tip_number")]
		public string[] QueryTipNumber(string user, string password, string sessionID, string query)
		{
			return (string[])Invoke("QueryTipNumber",new Object[4]{user,password,sessionID,query});
		}

		public IAsyncResult BeginQueryTipNumber(string user, string password, string sessionID, string query, AsyncCallback acb, Object state)
		{
			// Passes the synchronous method's name so that its query_tip_number attribute supplies
			// the wire name.
			return BeginInvoke("QueryTipNumber",new Object[4]{user,password,sessionID,query}, acb, state);
		}

		public string[] EndQueryTipNumber(IAsyncResult asr)
		{
			return (string[])EndInvoke(asr);
		}
	}
}
