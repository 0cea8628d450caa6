/*
 * Client proxy for the is_exact_symbol XML-RPC call, which takes any number of symbols after the
 * three credential arguments.
 */
using System;
using CookComputing.XmlRpc;

namespace DalleZo.Utility.XMLRPC.Services
{
	public class QueryExactSymbolsProxy: XmlRpcClientProtocol
	{
		[XmlRpcMethod("is_exact_symbol")]
		public string[] QueryExactSymbols(string username,string password,string sessionID,params string[] symbols)
		{
			// The arguments are flattened: credentials fill slots 0 to 2 and symbols start at slot
			// 3. Two symbols give five parameters and no symbols give three. A null symbols array
			// throws here.
			object[] parameters = new Object[symbols.Length + 3];
			parameters[0] = username;
			parameters[1] = password;
			parameters[2] = sessionID;
			symbols.CopyTo(parameters, 3);

			return (string[])Invoke("QueryExactSymbols",parameters);
		}

		public IAsyncResult BeginQueryExactSymbols(string username,string password,string sessionID,string[] symbols, AsyncCallback cb, object state)
		{
			object[] parameters = new Object[symbols.Length + 3];
			parameters[0] = username;
			parameters[1] = password;
			parameters[2] = sessionID;
			symbols.CopyTo(parameters, 3);

			return BeginInvoke("QueryExactSymbols",parameters, cb, state);
		}

		public string[] EndQueryExactSymbols(IAsyncResult asr)
		{
			return (string[])EndInvoke(asr);
		}
	}
}
