/*
 * Runs symbol lookups one at a time over SymbolLookupQuery and hands each result to the
 * LookupComplete delegate as an SLReply. Construction fills shared static state in stages. If the
 * query class has no facets yet, a facet query runs first, and its completion then chains an empty
 * zero-row query. If facets exist but InitialTreeNode is null, the zero-row query starts at once.
 * myQuery holds the query in flight: it is set before Submit and cleared by the completion
 * handlers, and Busy and SubmitQuery both test it. SLGroup only holds a name with its subgroup and
 * hit strings.
 */
using System;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Avalanche.ESignalKitSuite;

namespace DalleZo.Avalanche.MivoLinSuite
{
    public class SLGroup
    {
        public readonly string Name;
        public readonly string[] Subgroups;
        public readonly string[] Hits;

        public SLGroup(string name, string[] subgroups, string[] hits)
        {
            Name = name;
            Subgroups = subgroups;
            Hits = hits;
        }
    }

    /// <summary>
    /// Runs one lookup at a time, and Busy stays true until OnLookupComplete clears myQuery.
    /// </summary>
    public class SymbolLookupHandler
    {
        private SymbolLookupQuery myQuery;

        public LookupCompleteDelegate LookupComplete;
        
        public static string[] InitialTypes
        {
            get { return ourInitialTypes; }
        }

        public static string[] InitialClasses
        {
            get { return ourInitialClasses; }
        }

        public static string[] InitialMarkets
        {
            get { return ourInitialMarkets; }
        }

        /// <summary>
        /// The three Initial getters return these same array instances, so a change to an element
        /// is seen by every later caller.
        /// </summary>
        private static string[] ourInitialTypes = new string[] { "Future", "Index", "Treasury", "Bond", "Mutual Fund", "Forex", "ETF", "Stock" };
        private static string[] ourInitialClasses = new string[] { "Right", "TSX NEX Market", "ETF Intraday NAV", "TSX Capital Pool", "When Issued", "Warrant", "ETF Shares", "Units / TSX US$", "Class", "ETF Total Cash", "ETF NAV", "Preferred", "Unit Trusts", "ETF Est Cash", "Debenture", "Warrant TSX" };
        private static string[] ourInitialMarkets = new string[] { "Financial", "Energy", "Index", "Metal", "Currency", "Grain", "Food", "FX", "Meat" };

        public static TreeNode InitialTreeNode = null;
        public static string[] Facets = null;

        /// <summary>
        /// The same two-stage bootstrap as BasicSymbolLookupHandler. When the tree is already
        /// known, nothing is submitted.
        /// </summary>
        public SymbolLookupHandler()
        {
            if (SymbolLookupQuery.Facets == null)
            {
                myQuery = new SymbolLookupQuery(true);
                myQuery.LookupComplete += OnFacetsLookupComplete;
                myQuery.Submit();
            }
            else if (InitialTreeNode == null)
            {
                myQuery = new SymbolLookupQuery("", null, 0, 0, true);
                myQuery.LookupComplete += OnLookupComplete;
                myQuery.Submit();
            }
        }
        /// <summary>
        /// When the facet reply arrives with facets and no tree is known yet, this chains the
        /// zero-row query. Otherwise it clears myQuery so Busy turns false and the bootstrap stops.
        /// </summary>
        private void OnFacetsLookupComplete()
        {
            if (SymbolLookupQuery.Facets != null && InitialTreeNode == null)
            {
                myQuery = new SymbolLookupQuery("", null, 0, 0, true);
                myQuery.LookupComplete += OnLookupComplete;
                myQuery.Submit();
            }
            else
            {
                myQuery = null;
            }
        }

        private void OnLookupComplete()
        {
            // The second argument marks an initial or facet-only reply, meaning one that requested
            // zero rows.
            if (LookupComplete != null) LookupComplete(new SLReply(myQuery.ErrorDesc, myQuery.Groups, myQuery.Results, myQuery.Offset, myQuery.ResSize, myQuery.TotalFound), myQuery.ReqRows == 0);
            // myQuery is cleared only after the callback returns, so a handler that calls
            // SubmitQuery from inside LookupComplete still finds Busy true and gets false back.
            myQuery = null;
        }

        public void AbortQuery()
        {
            // Abort leaves myQuery set here, so Busy stays true until a completion handler clears
            // it.
            if (myQuery != null)
            {
                myQuery.Abort();
            }
        }

        public bool Busy
        {
            get { return myQuery != null; }
        }

        /// <summary>
        /// Returns false without queuing when a lookup is still in flight.
        /// </summary>
        public bool SubmitQuery(string query, string filter, int start, int rows)
        {
            if (myQuery != null) return false;

            // A call such as SubmitQuery("x", null, 0, 0) asks for zero rows, so OnLookupComplete
            // still reports its reply as initial.
            myQuery = new SymbolLookupQuery(query, filter, start, rows, false);
            myQuery.LookupComplete += OnLookupComplete;
            myQuery.Submit();
            return true;
        }
    }
}
