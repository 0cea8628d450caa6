/*
 * Holds one forex search result as a read-only record. The constructor stores the six values
 * exactly as passed, with no checks, and each property returns one of them unchanged.
 */
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// A private implementation of SearchedForex.
	/// </summary>
	internal class QuantumSearchedForex : SearchedForex
	{
		private string mySymbol;
		private string myContributor;
		private string myCurrency;
		private string myDelivery;
		private string mySource;
		private bool   myMatch;
		
		/// <summary>
		/// Null or empty strings are kept as given; no property substitutes a default value.
		/// </summary>
		public QuantumSearchedForex(string symbol, string  contributor, string  currency, string  delivery, string  source, bool match)
		{
			mySymbol = symbol;
			myContributor = contributor;
			myCurrency = currency;
			myDelivery = delivery;
			mySource = source;
			myMatch = match;
		}
		
		/// <value>Returns the SearchedForex kit name</value>
		public string Kit 
		{
			// The kit name is a constant and does not depend on any constructor argument.
			get{return "DalleZo";}
		}
		
		/// <value>A symbol</value>
		public string Symbol
		{
			get{return mySymbol;}
		}

		/// <value>Forex Contributor</value>
		public string Contributor
		{
			get{return myContributor;}
		}

		public string Currency
		{
			get{return myCurrency;}
		}

		/// <value>Delivery Date</value>
		public string Delivery
		{
			get{return myDelivery;}
		}
		
		/// <value>The Source</value>
		public string Source
		{
			get {return mySource;}
		}
		
		public bool Match
		{
			get {return myMatch;}
		}
	}
}
