using System;
using System.Collections;

using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.KitSupport;

using DalleZo.Utility;

using DalleZo.Utility.XMLRPC;
using CookComputing.XmlRpc;


namespace DalleZo.Avalanche.QuantumKitSuite
{
	internal class QuantumOptionChainSearch : SimpleStatusSource, LiveOptionChainSearch
	{
		private QuantumKit myKit;
		private RoutesTraverser myRoutes;

		private string myQuery;
		private string myUsername;
		private string myPassword;
		private string myUnderlyer = "";

		private SearchedOption[] myHits;

		private int myRefCount = 1;
		private StopWatch myStopWatch = new StopWatch();

		// This is for servicing the async callback (even cancelling uses async callback!)
		IAsyncResult myAsr;

		public QuantumOptionChainSearch(QuantumKit kit, RouteMap routeMap, string query)
			: base(StatusCode.DOWNLOAD, new SimpleStatusDescription(StatusCode.DOWNLOAD))
		{
#if DEBUG
			System.Diagnostics.Debug.Write("Created ");
			System.Diagnostics.Debug.WriteLine(this);
#endif
			myKit = kit;
			myQuery = query.ToUpper();

			if (myKit.OptionChainSearchParameters != null)
			{
				myRoutes = new RoutesTraverser(routeMap, myKit.OptionChainSearchParameters.ServerAddress);

				myUsername = myKit.OptionChainSearchParameters.Username;
				myPassword = myKit.OptionChainSearchParameters.Password;

				PostRequest();
			}
			else
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Service parameters are unavailable"));
		}

		~QuantumOptionChainSearch()
		{
#if DEBUG
			System.Diagnostics.Debug.Write("Destroyed ");
			System.Diagnostics.Debug.WriteLine(this);
#endif
			CancelSearch();
		}


		//*******************************************************************
		// LiveSearch methods
		//*******************************************************************

		public void CancelSearch()
		{
			if (myAsr != null)
			{
				((XmlRpcAsyncResult)myAsr).Abort();
				myAsr = null;
			}
		}

		public SearchedOption[] Hits { get { return myHits; } }

		public string UnderlyerSymbol { get { return myUnderlyer; } }

		/// <summary>
		/// Returns the number of the owners of this object.
		/// </summary>
	    public int RefCount { get { return myRefCount; } }
		
		/// <summary>
		/// Increases the number of the owners of this object
		/// one by one.
		/// </summary>
	    public void IncrementRefCount()
		{ myRefCount ++; }
		
		/// <summary>
		/// Decreases the number of the owners of this object
		/// one by one.
		/// </summary>
	    public void DecrementRefCount()
		{ myRefCount -- ; }


		//*******************************************************************
		// helper private methods
		//*******************************************************************

		private void PostRequest()
		{
			if (myKit.OptionChainSearchParameters == null)
			{
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Service parameters are unavailable"));
				return;
			}

			if (myRoutes.Route == null)
			{
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("No route for the service"));
				return;
			}

			DalleZo.Utility.XMLRPC.Services.QueryOptionChainProxy proxy = null;

			while (true)
			{
				try
				{
					proxy = new DalleZo.Utility.XMLRPC.Services.QueryOptionChainProxy();

					proxy.Url = "http://" + myRoutes.Route + ":" +
						myKit.OptionChainSearchParameters.ServerPort;

					myAsr = proxy.BeginQueryOptionChain(
						myUsername, PasswordEncoder.EncodePassword(myPassword), "SID:" + EnablementsHandler.Instance.SessionID, "fs " + myQuery,
						new AsyncCallback(Requestcb), proxy);

					myStopWatch.Start();
				}
				catch
				{
					myRoutes.SignalRouteDown();
					if (myRoutes.IsLastRoute)
						MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("OptionChainSearch: Invalid URL"));
					else
					{
						myRoutes.MoveToNextRoute();
						continue;
					}
				}
				break;
			}
		}

		private void OnSyncSetStatus(object scode, object sdesc)
		{ SetStatus((StatusCode)scode, sdesc as StatusDescription); }

		private void Requestcb(IAsyncResult asr)
		{
			string[] result = null;

			try
			{
				DalleZo.Utility.XMLRPC.Services.QueryOptionChainProxy proxy = (DalleZo.Utility.XMLRPC.Services.QueryOptionChainProxy)asr.AsyncState;
				result = proxy.EndQueryOptionChain(asr);
			}
			catch (System.Net.WebException e)
			{
				if (e.Status == System.Net.WebExceptionStatus.RequestCanceled)
					MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Search cancelled."));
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

			myHits = new SearchedOption[0];

			if (result.Length > 0)
			{
				if (result[0].StartsWith("error"))
				{
					MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Query " + result[0]));
					myAsr = null;
					return;
				}

				System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
				xdoc.PreserveWhitespace = false;
				xdoc.XmlResolver = null;

				try {xdoc.LoadXml(result[0]);}
				catch (Exception e)
				{
					MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Error processing reply: " + e.Message));
					myAsr = null;
					return;
				}
		
				ArrayList hits = new ArrayList(32);
	
				try {ParseOptionchainSearchXmlResult(xdoc, hits);}
				catch (Exception e)
				{
					MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Error processing reply: " + e.Message));
					myAsr = null;
					return;
				}

				if (hits.Count == 0)
				{
					MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.DONE, new SimpleStatusDescription("Query yielded no results"));
					myAsr = null;
					return;
				}

				SearchedOption[] foundHits = new SearchedOption[hits.Count];

				if (hits.Count > 0)
				{
					hits.CopyTo(foundHits);
					hits.Clear();
				}

				myHits = foundHits;
				MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.DONE, new SimpleStatusDescription(StatusCode.DONE));
				myAsr = null;
				return;
			}

			MessageQueuePoster.Post(new VoidFunctionObjectParams(OnSyncSetStatus), StatusCode.ERROR, new SimpleStatusDescription("Result contains no data"));
			myAsr = null;
			return;
		}

		void ParseOptionchainSearchXmlResult(System.Xml.XmlDocument doc, ArrayList hits)
		{
			System.Xml.XmlNode optionchainsearch_node = doc.DocumentElement;

			if (optionchainsearch_node.Name.Equals("option-chain"))
			{
				if (optionchainsearch_node.FirstChild != null)
				{
					System.Xml.XmlNode current = optionchainsearch_node.FirstChild;
					if (current.Name.Equals("underlyer"))
						myUnderlyer = current.Attributes.GetNamedItem("symbol").Value;

					current = optionchainsearch_node.LastChild;
					if (current.Name.Equals("items"))
					{
						foreach(System.Xml.XmlNode child in current.ChildNodes)
						{
							if (child.Name.Equals("item"))
							{
								string symbol = child.Attributes.GetNamedItem("option-symbol").Value;
								double strike = double.Parse(child.Attributes.GetNamedItem("strike-value").Value, System.Globalization.CultureInfo.InvariantCulture);
								string quid = child.Attributes.GetNamedItem("quid").Value;
								hits.Add(new QuantumSearchedFutureOption(symbol.Trim(), strike, quid));
							}
						}
					}
				}

			}
		}
	}
}
