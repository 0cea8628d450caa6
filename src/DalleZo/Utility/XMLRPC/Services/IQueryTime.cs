/*
 * Declares the query_time XML-RPC call, which takes one code string and returns an array of longs.
 */
using CookComputing.XmlRpc;

namespace DalleZo.Utility.XMLRPC.Services
{
	interface IQueryTime
	{
		[XmlRpcMethod("query_time")]
		long[] Query_time(string code);
	}
}
