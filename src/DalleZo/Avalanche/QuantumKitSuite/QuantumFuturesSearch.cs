/*
 * Filters the hits of a wrapped instrument search down to futures whose symbols parse into a root,
 * a delivery month and a year. When the inner search reports a status change, the hit list is
 * rebuilt first and subscribers are then notified with this wrapper as the source. Status,
 * cancellation and reference counting are all passed through to the inner search, so both objects
 * share one lifetime count. The second class holds one parsed symbol, reading its last three
 * characters as a month letter and a two-digit year.
 */
#define TRACE

using System;
using System.Collections;
namespace DalleZo.Avalanche.QuantumKitSuite
{
		internal class QuantumFuturesSearch : LiveFuturesSearch, StatusSource, DalleZo.Utility.RefCounted
		{
				private StatusChanged myStatusChanged;
				private QuantumInstrumentSearch myInstrumentSearch;
				private string myRoot;
				/// <summary>
				/// Stays null until the first status change, and is set back to null whenever the
				/// inner status is not OK.
				/// </summary>
				private SearchedFutures[] myHits;

				//=================================
				public QuantumFuturesSearch(QuantumKit kit,
						DalleZo.Utility.RouteMap routeMap,
						string root)
				{
						myInstrumentSearch = new QuantumInstrumentSearch(kit, routeMap, root);
						// Hits are only rebuilt through this subscription; nothing else calls
						// createHits.
						myInstrumentSearch.StatusChangedEvent += new StatusChanged(myInstrumentSearch_StatusChangedEvent);
						myRoot = root;
				}

				//=================================
				public SearchedFutures[] Hits
				{
						get
						{
								return myHits;
						}
				}

				//=================================
				public string Root
				{
						get
						{
								return myRoot;
						}
				}

				//=================================
				public void CancelSearch()
				{
						myInstrumentSearch.CancelSearch();
				}

				//=================================
				public StatusCode StatusCode
				{
						get
						{
								return myInstrumentSearch.StatusCode;
						}
				}

				//=================================
				public StatusDescription StatusDescription
				{
						get
						{
								return myInstrumentSearch.StatusDescription;
						}
				}

				//=================================
				public event StatusChanged StatusChangedEvent
				{
						add
						{
								// Handlers are kept here and invoked only from the inner search's
								// status callback, never directly by the inner search.
								myStatusChanged += value;
						}
						remove
						{
								myStatusChanged -= value;
						}
				}

				//================================
				public void DecrementRefCount()
				{
						myInstrumentSearch.DecrementRefCount();
				}

				//================================
				public void IncrementRefCount()
				{
						myInstrumentSearch.IncrementRefCount();
				}

				//================================
				public int RefCount
				{
						get
						{
								return myInstrumentSearch.RefCount;
						}
				}

				//===========================================
				private void myInstrumentSearch_StatusChangedEvent(StatusSource source)
				{
						// The hits are rebuilt before notifying, so a subscriber that reads Hits
						// inside its handler sees the list for the new status.
						createHits();
						if (myStatusChanged != null)
						{
								myStatusChanged(this);
						}
				}

				//=================================
				private void createHits()
				{
						if (myInstrumentSearch.StatusCode == StatusCode.OK)
						{
								ArrayList hitlist = new ArrayList();
								foreach (SearchedInstrument sInstrument in myInstrumentSearch.Hits)
								{
										if (sInstrument.InstrumentType == InstrumentType.FUTURE)
										{
												// Invalid symbols are dropped here, so every element
												// kept has a parsed root, month and year.
												QuantumSearchedFutures sf = new QuantumSearchedFutures(sInstrument);
												if (sf.IsValid)
												{
														hitlist.Add(sf);
												}
										}
								}
								// With an OK status but no matching futures, this yields an empty
								// array rather than null.
								myHits = (SearchedFutures[])hitlist.ToArray(typeof(SearchedFutures));
						}
						else
						{
								myHits = null;
						}
				}
		}

		//===================================
		internal class QuantumSearchedFutures : SearchedFutures
		{
				/// <summary>
				/// The position of a letter gives the month number: F is index 0, so month 1, and Z
				/// is index 11, so month 12.
				/// </summary>
				private const string DELIVERY_MONTHS = "FGHJKMNQUVXZ";
				private bool myIsValid;
				private string myRoot;
				private string mySymbol;
				private int myYear = -1;
				/// <summary>
				/// Both stay -1 when the instrument is not a future.
				/// </summary>
				private int myMonth = -1;

				//==========================================
				public QuantumSearchedFutures(SearchedInstrument sInstrument)
				{
						// Symbol is stored before validation, so it is available even on invalid
						// entries.
						mySymbol = sInstrument.Symbol;
						if (sInstrument.InstrumentType != InstrumentType.FUTURE)
						{
								myIsValid = false;
								return;
						}
						// On a failed parse, myRoot and myMonth can keep values that were assigned
						// before the step that failed.
						if (!parseSymbolName(mySymbol, out myRoot, out myYear, out myMonth))
						{
								myIsValid = false;
								return;
						}
						myIsValid = true;
				}

				//======================================
				private bool parseSymbolName(string sym,
						out string root,
						out int year,
						out int month)
				{
						root = null;
						year = -1;
						month = -1;
						// A valid symbol needs at least one root character plus the
						// three-character month and year suffix.
						if (sym.Length < 4) return false;
						// For example, "ESH24" gives the root "ES" and the month letter "H", so
						// month is 2 + 1 = 3. The suffix "24" then gives year 2024.
						root = sym.Substring(0, sym.Length - 3);
						string m = sym.Substring(sym.Length - 3, 1);
						// IndexOf returns -1 for an unknown letter, which makes month 0 and
						// signals failure.
						month = DELIVERY_MONTHS.IndexOf(m) + 1;
						if (month == 0) return false;
						string y = sym.Substring(sym.Length - 2);
						// The digit check runs before int.Parse, so the parse only sees two digit
						// characters.
						if (!Char.IsDigit(y[0]) || !Char.IsDigit(y[1])) return false;
						// The result is always between 2000 and 2099.
						year = 2000 + int.Parse(y);
						return true;
				}

				//================================
				public bool IsValid
				{
						get
						{
								return myIsValid;
						}
				}

				//================================
				public int Year
				{
						get
						{
								return myYear;
						}
				}

				//================================
				public int Month
				{
						get
						{
								return myMonth;
						}
				}

				//================================
				public string Symbol
				{
						get
						{
								return mySymbol;
						}
				}

				//================================
				public string Root
				{
						get
						{
								return myRoot;
						}
				}
		}
}
