/*
 * Client proxy for the query_user_rights_info XML-RPC call, offered as a blocking call and as a
 * Begin/End pair that share one four-argument list.
 */
using System;
using CookComputing.XmlRpc;

namespace DalleZo.Utility.XMLRPC.Services
{
	public class UserRightsInfoProxy: XmlRpcClientProtocol
	{
		[XmlRpcMethod("query_user_rights_info")]
		public string[] QueryUserRights(string user, string password, string sessionID, string query)
		{
			return (string[])Invoke("QueryUserRights",new Object[4]{user,password,sessionID,query});
		}

		public IAsyncResult BeginQueryUserRights(string user, string password, string sessionID, string query, AsyncCallback acb, Object state)
		{
			return BeginInvoke("QueryUserRights",new Object[4]{user,password,sessionID,query}, acb, state);
		}

		public string[] EndQueryUserRights(IAsyncResult asr)
		{
			// Pass the IAsyncResult returned by BeginQueryUserRights. EndInvoke waits for that
			// request to finish and returns its string array.
			return (string[])EndInvoke(asr);
		}
	}
}
