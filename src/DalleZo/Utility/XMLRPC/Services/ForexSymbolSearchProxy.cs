/*
 * Client proxy for the query_forex_symbol_search XML-RPC call, which sends user, password, session
 * ID and query and returns strings.
 */
using System;
using CookComputing.XmlRpc;

namespace DalleZo.Utility.XMLRPC.Services
{
	public class ForexSymbolSearchProxy: XmlRpcClientProtocol
	{
		[XmlRpcMethod("query_forex_symbol_search")]
		public string[] QueryForex(string user, string password, string sessionID, string query)
		{
			return (string[])Invoke("QueryForex",new Object[4]{user,password,sessionID,query});
		}

		public IAsyncResult BeginQueryForex(string user, string password, string sessionID, string query, AsyncCallback acb, Object state)
		{
			// The array order must match QueryForex's parameters, because the library maps the
			// values onto that signature by position.
			return BeginInvoke("QueryForex",new Object[4]{user,password,sessionID,query}, acb, state);
		}

		public string[] EndQueryForex(IAsyncResult asr)
		{
			return (string[])EndInvoke(asr);
		}
	}
}
