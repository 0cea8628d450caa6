/*
 * Client proxy for the query_category_items_by_symbolsearchtext XML-RPC call, offered as a
 * blocking call and as a Begin/End asynchronous pair.
 */
using System;
using CookComputing.XmlRpc;

namespace DalleZo.Utility.XMLRPC.Services
{
	public class CategorySymbolSearchProxy: XmlRpcClientProtocol
	{
		[XmlRpcMethod("query_category_items_by_symbolsearchtext")]
		public string[] QueryCategory(string user, string password, string sessionID, string query, string method)
		{
			// Invoke finds this C# method by the name string and sends the wire name from its
			// attribute, so the string and the method name must stay in step.
			return (string[])Invoke("QueryCategory",new Object[5]{user,password,sessionID,query,method});
		}

		public IAsyncResult BeginQueryCategory(string user, string password, string sessionID, string query, string method, AsyncCallback acb, Object state)
		{
			return BeginInvoke("QueryCategory",new Object[5]{user,password,sessionID,query,method}, acb, state);
		}

		public string[] EndQueryCategory(IAsyncResult asr)
		{
			return (string[])EndInvoke(asr);
		}
	}
}
