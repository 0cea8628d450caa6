/*
 * Client proxy for the query_category_items_details XML-RPC call, usable as a blocking call or by
 * calling BeginQueryDetails and then EndQueryDetails with the returned IAsyncResult.
 */
using System;
using CookComputing.XmlRpc;

namespace DalleZo.Utility.XMLRPC.Services
{
	public class DetailsSymbolSearchProxy: XmlRpcClientProtocol
	{
		[XmlRpcMethod("query_category_items_details")]
		public string[] QueryDetails(string user, string password, string sessionID, string query, string expiration, int exactmatch, int querynumber)
		{
			return (string[])Invoke("QueryDetails", new Object[7]{user,password,sessionID,query,expiration,exactmatch,querynumber});
		}

		public IAsyncResult BeginQueryDetails(string user, string password, string sessionID, string query, string expiration, int exactmatch, int querynumber, AsyncCallback acb, Object state)
		{
			// Begin methods carry no attribute. Passing the synchronous method's name lets the
			// library use that method's wire name and seven-parameter signature.
			return BeginInvoke("QueryDetails",new Object[7]{user,password,sessionID,query,expiration,exactmatch,querynumber}, acb, state);
		}

		public string[] EndQueryDetails(IAsyncResult asr)
		{
			return (string[])EndInvoke(asr);
		}
	}
}
