using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Collections;

using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;

using DalleZo.Utility;

using DalleZo.Utility.XMLRPC;
using CookComputing.XmlRpc;


namespace DalleZo.Avalanche.QuantumKitSuite
{
	internal class SymbolsBelongToQuantum : RefCountedStatusSource
	{
		private QuantumKit myKit;

		private RoutesTraverser myRoutes;

		private string myUsername;
		private string myPassword;
		private ArrayList mySymbols;
		private SymbolBelongsToQuantum[] myQueries;
		private bool[] myResults;
		private RouteMap myRouteMap;

		// This is for servicing the async callback (even cancelling uses async callback!)
		IAsyncResult myAsr;

		public SymbolsBelongToQuantum(QuantumKit kit, RouteMap routeMap, string[] symbols, SymbolBelongsToQuantum[] queries)
			: base(StatusCode.DOWNLOAD, new SimpleStatusDescription("Downloading"))
		{
#if DEBUG
			System.Diagnostics.Debug.Write("Created ");
			System.Diagnostics.Debug.WriteLine(this);
#endif
			myKit = kit;
			myRouteMap = routeMap;

			mySymbols = new ArrayList(symbols);
			myQueries = queries;
			myResults = new bool[mySymbols.Count];

			for (int i = 0; i < myQueries.Length; i++) IncrementRefCount();

			if (myKit.ExactSymbolsParameters != null)
			{
				myRoutes = new RoutesTraverser(routeMap, myKit.ExactSymbolsParameters.ServerAddress);

				myUsername = myKit.ExactSymbolsParameters.Username;
				myPassword = myKit.ExactSymbolsParameters.Password;
				
				PostRequest();
			}
			else
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Service parameters are unavailable"));
		}

		~SymbolsBelongToQuantum()
		{
#if DEBUG
			System.Diagnostics.Debug.Write("Destroyed ");
			System.Diagnostics.Debug.WriteLine(this);
#endif
			CancelQuery();
		}

		public void CancelQuery()
		{
			if (myAsr != null)
			{
				((XmlRpcAsyncResult)myAsr).Abort();
				myAsr = null;
			}
		}

		/// <summary>
		/// Returns result of the query if results are available.
		/// </summary>
		/// <param name="symbol">symbol to ask about</param>
		/// <returns>true of false depending of whether symbol belongs to quantum or not</returns>

		public bool IsMySymbol(string symbol)
		{
			return myResults[mySymbols.IndexOf(symbol)];
		}

		public void RemoveQuery(string symbol)
		{
			if (mySymbols.Contains(symbol))
				myQueries[mySymbols.IndexOf(symbol)] = null;
		}

		//*******************************************************************
		// helper private methods
		//*******************************************************************
		
		protected override void dispose()
		{
#if DEBUG
			System.Diagnostics.Debug.Write("Destroyed ");
			System.Diagnostics.Debug.WriteLine(this.GetType().FullName + base.ToString() + "(" + RefCount + ")");
#endif
			CancelQuery();
		}

		private void PostRequest()
		{
			if (myKit.ExactSymbolsParameters == null)
			{
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Service parameters are unavailable"));
				return;
			}

			if (myRoutes.Route == null)
			{
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("No route for the service"));
				return;
			}

			DalleZo.Utility.XMLRPC.Services.QueryExactSymbolsProxy proxy = null;

			while (true)
			{
				try
				{
					proxy = new DalleZo.Utility.XMLRPC.Services.QueryExactSymbolsProxy();

					proxy.Url = "http://" + myRoutes.Route + ":" +
						myKit.ExactSymbolsParameters.ServerPort;

					string[] allSymbols = (string[])mySymbols.ToArray(typeof(string));

					for (int i = 0; i < allSymbols.Length; i++)
						if (allSymbols[i].Length > 0 && allSymbols[i][0] == '%'/*SPECIAL_SYMBOL_FOR_CONTINUATION*/)
							allSymbols[i] = GetContinuationAsRoot(allSymbols[i]);

					myAsr = proxy.BeginQueryExactSymbols(
						myUsername, PasswordEncoder.EncodePassword(myPassword), "SID:" + EnablementsHandler.Instance.SessionID, allSymbols,
						new AsyncCallback(Requestcb), proxy);
				}
				catch (Exception)
				{
					myRoutes.SignalRouteDown();
					if (myRoutes.IsLastRoute)
						MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("ExactSymbol: Invalid URL"));
					else
					{
						myRoutes.MoveToNextRoute();
						continue;
					}
				}
				break;
			}
		}

		private string GetContinuationAsRoot(string symbol)
		{
			string s = symbol.Substring(1);

			int semicolon = s.IndexOf(";");
			if (semicolon >= 0) s = s.Substring(0, semicolon).Trim();
			if (s.EndsWith("!") && s.Length > 2)
			{
				if (char.IsLetter(s, s.Length - 2))
					s = s.Substring(0, s.Length - 2);
				else
				{
					s = s.Substring(0, s.Length - 1);
					while (s.Length > 0 && char.IsDigit(s, s.Length - 1))
						s = s.Substring(0, s.Length - 1);
		}
			}

			return "%" + s;
		}

		private void OnSyncSetStatus(object scode, object sdesc)
		{ SetStatus((StatusCode)scode, sdesc as StatusDescription); }

		private void Requestcb(IAsyncResult asr)
		{
			string[] result = null;

			try
			{
				DalleZo.Utility.XMLRPC.Services.QueryExactSymbolsProxy proxy = (DalleZo.Utility.XMLRPC.Services.QueryExactSymbolsProxy)asr.AsyncState;
				result = proxy.EndQueryExactSymbols(asr);
			}
			catch (System.Net.WebException e)
			{
				if (e.Status == System.Net.WebExceptionStatus.RequestCanceled)
					MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Query cancelled."));
				else
				{
					myRoutes.SignalRouteDown();
					if (myRoutes.IsLastRoute)
						MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Communications error."));
					else
					{
						myAsr = null;
						myRoutes.MoveToNextRoute();
						MessageQueuePoster.Post(new VoidFunction(PostRequest));
						return;
					}
				}
				myAsr = null;
				return;
			}
			catch (Exception)
			{
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Query error."));
				myAsr = null;
				return;
			}

			if (result.Length > 0)
			{
				if (result[0].ToLower().IndexOf("error:") >= 0)
				{
					MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Query " + result[0]));
					myAsr = null;
					return;
				}

				if (result[0].Length != mySymbols.Count)
				{
					MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Query returned mismatched number of results"));
					myAsr = null;
					return;
				}

				for (int i = 0; i < result[0].Length; i++)
					if (result[0][i] == 'F')
					{
						if (myQueries[i] != null)
							myQueries[i].SetResult(true);
					}
					else if (!(result[0][i] == 'U' || result[0][i] == 'E'))
					{
						MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Error processing reply: " + result[0]));
						myAsr = null;
						return;
					}

				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.DONE, new SimpleStatusDescription(StatusCode.DONE));
				myAsr = null;
				return;
			}
		}
	}
}
