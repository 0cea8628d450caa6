/*
 * Batches symbol-membership queries into shared service requests. One shared instance collects
 * SymbolBelongsToQuantum queries keyed by symbol. It sends a batch either when 500 have gathered
 * or when the timer created by Init fires. Each query is then attached to the single
 * SymbolsBelongToQuantum that carries the whole batch. Init must run before AddMatchQuery, since
 * the timer only exists after it.
 */
using System;
using System.Collections;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Summary description for ExactMatchQueriesPacker.
	/// </summary>
	internal class ExactMatchQueriesPacker
	{
		private const int MAX_SYMBOLS_PER_QUERY = 500;

		private Hashtable myCurrentQueries = new Hashtable();
		private QuantumKit myKit;
		private RouteMap myRouteMap;
		private bool myAmIInitialized;
		private CommonTimer myQueryTimer;

		private static ExactMatchQueriesPacker ourInstance;

		public static ExactMatchQueriesPacker Instance
		{
			get
			{
				if (ourInstance == null) ourInstance = new ExactMatchQueriesPacker();
				return ourInstance;
			}
		}

		public void Init(QuantumKit kit, RouteMap routeMap)
		{
			myKit = kit;
			myRouteMap = routeMap;
			myQueryTimer = new CommonTimer(100, new EventHandler(OnQueryTimerTick));
			myAmIInitialized = true;
		}
		public bool IsInitialized {get {return myAmIInitialized;}}

		public void AddMatchQuery(string symbol, SymbolBelongsToQuantum query)
		{
			// The first query into an empty batch starts the timer, so a partial batch is still
			// sent on a later tick.
			if (myCurrentQueries.Count == 0) StartQueryTimer();
			// A repeated symbol replaces the earlier query, so only the latest query for that
			// symbol joins the batch.
			myCurrentQueries[symbol] = query;
			if (myCurrentQueries.Count == MAX_SYMBOLS_PER_QUERY) SubmitQuery();
		}

		private void SubmitQuery()
		{
			StopQueryTimer();

			if (myCurrentQueries.Count == 0) return;

			string[] symbols = new string[myCurrentQueries.Count];
			SymbolBelongsToQuantum[] queries = new SymbolBelongsToQuantum[myCurrentQueries.Count];
			int i = 0;
			// Keys and values are copied in the same pass, so symbols[i] and queries[i] always
			// describe the same entry.
			foreach (DictionaryEntry de in myCurrentQueries)
			{
				symbols[i] = (string)de.Key;
				queries[i] = (SymbolBelongsToQuantum)de.Value;
				i++;
			}

			SymbolsBelongToQuantum ssbtq = new SymbolsBelongToQuantum(myKit, myRouteMap, symbols, queries);
			ssbtq.DecrementRefCount(); // Doesn't make sense to car whether it is there or not
			// Each query subscribes to the batch's status changes and mirrors them.
			foreach (SymbolBelongsToQuantum sse in queries) sse.SetParent(ssbtq);

			myCurrentQueries.Clear();
		}

		private void StartQueryTimer()
		{
			myQueryTimer.Start();
		}

		private void StopQueryTimer()
		{
			myQueryTimer.Stop();
		}

		private void OnQueryTimerTick(object sender, EventArgs e)
		{
			SubmitQuery();
		}

	}


}
