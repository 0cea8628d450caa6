/*
 * Runs a symbol search panel in which free text and a tri-state checkbox tree of filters (exchange
 * groups plus other facets) are sent as queries to a SymbolLookupHandler. Its LookupComplete
 * callback rebuilds the tree with hit counts, re-checks the nodes that were checked before and
 * fills the results list. Before each new search, the snapshot of the previous search (text, a
 * cloned tree and the checked node paths) is pushed onto a history list, which the back-filter
 * button pops and re-runs. Results arrive in pages of 1000 rows, and the paging buttons move the
 * start row of the last reply by that amount.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Utility;
using DalleZo.Avalanche.ESignalKitSuite;
using FinderFeedback = DalleZo.Avalanche.ESignalKitSuite.FinderFeedback;

#endregion

namespace DalleZo.Avalanche.MivoLinSuite
{
	/// <summary>
	/// A UserControl that implements AdditionalSearch, so a host can focus txtSearch and start a
	/// search; double-clicking an entitled result closes a parent SymbolChoiceDlg.
	/// </summary>
	public class SymbolLookupForm : UserControl, AdditionalSearch
	{
		private IContainer components;
		private Panel panel3;
		private Button btnClear;
		private Button btnStop;
		private Button btnSearch;
		private EnterHandlingTextBox txtSearch;
		private Label label1;
		private SplitContainer splitContainer1;
		private Panel panel1;
		private Button btnApplyPrevFilter;
		private ListView mylvSymbols;
		private ColumnHeader colSymbol;
		private ColumnHeader colType;
		private ColumnHeader colExchange;
		private ColumnHeader colName;
		private Panel panel2;
		private Panel panel4;
		private Label laResPosition;
		private Button btnPageBack;
		private Button btnPageFwd;
		private Button btnUnselectAll;
		private Button btnSelectAll;
        private FinderFeedback ffSearch;
        private ToolTip myTooltip;
        private TriStateCBTreeView mytvCategories;

		private bool myAppendKitPrefix = false;
        private bool myMultiSearch = false;

        private SymbolLookupHandler mySLHandler;
        /// <summary>
        /// FullPath strings of the checked leaf filter nodes, recorded at search time and
        /// re-applied by OnLookupComplete after it rebuilds the tree; null until the first search.
        /// </summary>
        private string[] myNodesToCheck = null;

        private SymbolType myInitialSymbolTypeFilter = new SymbolType (-1);

        /// <summary>
        /// Immutable snapshot of one search: the trimmed text, a cloned copy of the tree root with
        /// its check states, and the checked paths, so a search can be restored later.
        /// </summary>
        internal class SLStackItem
        {
            public readonly string SearchText;
            public readonly TreeNode RootNode;
            public readonly string[] CheckedNodes;

            public SLStackItem (string searchText, TreeNode rootNode, string[] checkedNodes)
            {
                SearchText = searchText;
                RootNode = rootNode;
                CheckedNodes = checkedNodes;
            }
        }

        /// <summary>
        /// Last reply received; the paging handlers read its StartRow, so paging needs at least one
        /// completed lookup.
        /// </summary>
        private SLReply myCurrentReply = null;
        /// <summary>
        /// Snapshot of the state currently shown; btnSearch_Click pushes it onto myHistory before
        /// replacing it.
        /// </summary>
        private SLStackItem myCurrentApplyItem = null;

        /// <summary>
        /// Search history with the most recent snapshot at index 0; btnApplyPrevFilter_Click pops
        /// from the front.
        /// </summary>
        private List<SLStackItem> myHistory = new List<SLStackItem> ();


		public SymbolLookupForm ()
		{
			InitializeComponent ();
			mytvCategories.IsNodeEnabled = IsCategoryNodeEnabled;

            SLExchangeManager.Init();

            // Without a cached tree the form starts busy, with a wait cursor, Stop enabled and
            // Search disabled, until OnLookupComplete turns Search back on.
            if (SymbolLookupHandler.InitialTreeNode == null)
            {
                splitContainer1.UseWaitCursor = true;
                btnStop.Enabled = true;
                btnSearch.Enabled = false;
            }

		    // Each form owns its own handler; every reply reaches the UI only through
		    // OnLookupComplete.
		    mySLHandler = new SymbolLookupHandler ();
            mySLHandler.LookupComplete += OnLookupComplete;

            txtSearch.EnterKeyPressed = OnSearchTextEnterPressed; 
		}

		public string Designator {
			get { return "Symbol Lookup"; }
		}

		public string Title
		{
			get
			{
				return "Symbol Lookup";
			}
		}

        /// <summary>
        /// Only selected rows count, and rows tagged "d" (exchange not entitled) are skipped, so a
        /// selection of only grayed rows yields an empty array.
        /// </summary>
        public string[] Hits
        {
            get
            {
                List<string> rv = new List<string>();
                foreach (ListViewItem lvi in mylvSymbols.SelectedItems)
                {
                    if (lvi.Tag as string != "d")
                    {
                        rv.Add(lvi.Text);
                    }
                }
                return rv.ToArray ();
            }
        }

        public bool AppendKitPrefix
        {
            set { 
                myAppendKitPrefix = value;
            }
        }

        

        /// <summary>
        /// Select All is enabled only when the list allows several selected rows.
        /// </summary>
        public void SetMulti (bool multiSearch)
        {
            myMultiSearch = multiSearch;
            mylvSymbols.MultiSelect = multiSearch;
            btnSelectAll.Enabled = multiSearch;
        }

        public void SetSymbolTypeFilter (SymbolType stFilter)
        {
        }

        #region AdditionalSearch

        public Control SearchEntryControl
        {
            get { return txtSearch; }
        }

        /// <summary>
        /// Search is enabled only when no lookup is pending, so this call is ignored while a query
        /// runs.
        /// </summary>
        public void InitiateSymbolSearch()
        {
            if (btnSearch.Enabled)
            {
                btnSearch_Click(null, null);
            }
        }

        #endregion


        protected override void OnHandleCreated (EventArgs e)
        {
            base.OnHandleCreated (e);
            // A cached tree is cloned, because a TreeNode can belong to only one tree and checking
            // boxes here must not alter the cache; the empty-text snapshot becomes the first
            // history entry on the next search.
            if (SymbolLookupHandler.InitialTreeNode != null)
            {
                mytvCategories.CheckBoxesTriState = true;
                mytvCategories.CheckBoxes = true;
                mytvCategories.BeginUpdate();
                mytvCategories.Nodes.Clear ();
                mytvCategories.Nodes.Add((TreeNode)SymbolLookupHandler.InitialTreeNode.Clone());
                mytvCategories.EndUpdate ();
                mytvCategories.Refresh ();
                mytvCategories.Nodes[0].Expand();

                myCurrentApplyItem = new SLStackItem ("", (TreeNode) mytvCategories.Nodes[0].Clone (), myNodesToCheck);
            }
        }

        /// <summary>
        /// Builds one facet header node with a child per subgroup, tagged with the subgroup string
        /// that CalcGroupFilter later sends. With subgroups ["A","B"], hits ["3","5"] and a
        /// non-initial reply, this gives "A (3)", "B (5)" and the header "name (8)".
        /// </summary>
        private TreeNode CreateGroupNode(SLGroup group, string nodeName, bool isInitial)
        {

            int i;
            string name;
            int totalHits;

            // A group without subgroups yields null, and the caller then leaves that facet out of
            // the tree.
            if (group.Subgroups.Length > 0)
            {
                totalHits = 0;
                TreeNode rv = new TreeNode(nodeName);
                for (i = 0; i < group.Subgroups.Length; i++)
                {
                    name = group.Subgroups[i];
                    TreeNode n = rv.Nodes.Add(name);
                    n.Tag = name;
                    if (!isInitial)
                    {
                        n.Text += " (" + group.Hits[i] + ")";
                        // Hit strings are parsed only for non-initial replies; int.Parse throws
                        // FormatException if one is not an integer.
                        int h = int.Parse(group.Hits[i]);
                        totalHits += h;
                    }
                }
                if (!isInitial)
                {
                    rv.Text = rv.Text + " (" + totalHits.ToString () + ")";
                }
                return rv;
            }

            return null;
        }

        /// <summary>
        /// Adds a node for the exchange group, then recurses into child groups before adding the
        /// group's exchanges. Each node's Tag holds the group or exchange object, which
        /// CalcExchgFilterForGroup, IsCategoryNodeEnabled and GetCheckedExchangesNodes depend on.
        /// </summary>
        private void ProcessExchangeGroup (SLExchangeManager.SLExchangeGroup egrp, TreeNode parentNode, 
            bool isInitial)
        {
            TreeNode gn = parentNode.Nodes.Add(egrp.Name);
            gn.Tag = egrp;
            foreach (SLExchangeManager.SLExchangeGroup chegrp in egrp.ExchangeGroups)
            {
                ProcessExchangeGroup(chegrp, gn, isInitial);
            }
            foreach (SLExchangeManager.SLExchange ex in egrp.Exchanges)
            {
                TreeNode tn = gn.Nodes.Add(ex.Name);
                if (!isInitial && ex.ResCount > 0)
                {
                    tn.Text += " (" + ex.ResCount.ToString() + ")";
                }
                // An exchange with no entitled codes is grayed, and IsCategoryNodeEnabled applies
                // the same test to decide if the node is enabled.
                if (ex.EntitledCodes.Count == 0)
                {
                    tn.ForeColor = SystemColors.GrayText;
                }
                tn.Tag = ex;
            }

            // Counts are added only for non-initial replies and only when positive, so an exchange
            // or group with zero hits shows its bare name.
            if (!isInitial && egrp.ResCount > 0)
            {
                gn.Text += " (" + egrp.ResCount.ToString () + ")";
            }
            if (egrp.EntitledExchanges.Count == 0 && egrp.EntitledExchangeGroups.Count == 0)
            {
                gn.ForeColor = SystemColors.GrayText;
            }
        }

        /// <summary>
        /// Runs for every reply, initial or search. It resets the busy state, reports errors or the
        /// row range, picks exchange groups and facet groups out of the reply, rebuilds the whole
        /// "Filter by" tree, re-checks the saved paths and refills the results list.
        /// </summary>
        private void OnLookupComplete(SLReply reply, bool isInitial)
        {
            myCurrentReply = reply;
            btnStop.Enabled = false;
            btnSearch.Enabled = true;

            splitContainer1.UseWaitCursor = false;

            // On error the status shows ERROR with the message as tooltip, and the dialog is
            // modal; the tree is still rebuilt below from whatever groups the reply holds.
            if (reply.Error != null)
            {
                ffSearch.SetStatus(StatusCode.ERROR);
                myTooltip.SetToolTip(ffSearch, reply.Error);
                SetCountInfoLabel("");
                MessageBox.Show(this, reply.Error, "Symbol Lookup Error");
            }
            else
            {
                ffSearch.SetStatus(StatusCode.READY);
                myTooltip.SetToolTip(ffSearch, "");

                if (reply.NumRows == 0)
                {
                    SetCountInfoLabel ("");
                }
                else
                {
                    // With StartRow 0, NumRows 1000 and TotalFound 2500 the label reads "1 to 1000
                    // of 2500", Back is disabled (0 > 0 is false) and Forward is enabled (1000 <
                    // 2500). When NumRows is 0 both paging buttons keep their previous state.
                    SetCountInfoLabel((reply.StartRow+1).ToString () + " to " + (reply.StartRow+reply.NumRows).ToString ()
                        + " of " + reply.TotalFound.ToString ());
                    btnPageBack.Enabled = (reply.StartRow > 0);
                    btnPageFwd.Enabled = (reply.StartRow + reply.NumRows < reply.TotalFound);
                }
            }
             

            SLExchangeManager.SLExchangeGroup[] exgrps = new SLExchangeManager.SLExchangeGroup[0];

            List<SLGroup> sgrps = new List<SLGroup> ();
            string[] typenew = SymbolLookupHandler.InitialTypes;
            string[] classnew = SymbolLookupHandler.InitialClasses;
            string[] miritsnew = new string[0];
            string[] marketsnew = SymbolLookupHandler.InitialMarkets;

            int x;
            int y;

            // Initial replies without groups fall back to the handler's initial type,
            // classification and market lists and to all exchange groups; any other facet gets an
            // empty group, which CreateGroupNode drops.
            if (isInitial)
            {
                if (reply.Groups == null || reply.Groups.Length == 0)
                {
                    exgrps = SLExchangeManager.Instance.GetGroupsForExchangeCodes (null, null);
                    foreach (string facet in SymbolLookupQuery.Facets)
                    {
                        if (facet.ToLowerInvariant () == "exchange") continue;
                        if (facet.ToLowerInvariant () == "type")
                        {
                            // The hit arrays here are only sized placeholders; CreateGroupNode
                            // never reads hits when isInitial is true.
                            sgrps.Add (new SLGroup ("type", typenew, new string [typenew.Length]));
                        }
                        else if (facet.ToLowerInvariant () == "classification")
                        {
                            sgrps.Add (new SLGroup ("classification", classnew, new string [classnew.Length]));
                        }
                        else if (facet.ToLowerInvariant () == "market")
                        {
                            sgrps.Add (new SLGroup ("market", marketsnew, new string [miritsnew.Length]));
                        }
                        else
                        {
                            sgrps.Add (new SLGroup (facet, new string[0], new string[0]));
                        }
                    }
                }
                else
                {                   
                    // Groups are taken in the order of SymbolLookupQuery.Facets, not the reply's
                    // order, and the first reply group whose name matches case-insensitively wins;
                    // the exchange facet is routed to the exchange manager rather than added to
                    // sgrps.
                    foreach (string facet in SymbolLookupQuery.Facets)
                    {
                        for (x = 0; x < reply.Groups.Length; x++)
                        {
                            if (facet.ToLowerInvariant () == reply.Groups[x].Name.ToLowerInvariant ())
                            {
                                if (facet == "exchange")
                                {
                                    exgrps = SLExchangeManager.Instance.GetGroupsForExchangeCodes(reply.Groups[x].Subgroups,
                                        reply.Groups[x].Hits);
                                    break;
                                }
                                sgrps.Add (reply.Groups[x]);
                                break;
                            }
                        }
                    }

                }
            } 
            else
            {
                // A search reply without groups returns here, leaving the tree and result list as
                // they were, although the status and count label were already updated above.
                if (reply.Groups == null || reply.Groups.Length == 0)
                {
                    return;
                }
                foreach (string facet in SymbolLookupQuery.Facets)
                {
                    for (y = 0; y < reply.Groups.Length; y++)
                    {
                        if (facet.ToLowerInvariant () == reply.Groups[y].Name.ToLowerInvariant ())
                        {
                            if (facet.ToLowerInvariant () == "exchange")
                            {
                                exgrps = SLExchangeManager.Instance.GetGroupsForExchangeCodes(reply.Groups[y].Subgroups,
                                    reply.Groups[y].Hits);
                                break;
                            }
                            sgrps.Add (reply.Groups[y]);
                            break;
                        }
                    }
                }                
            }           

            if (isInitial)
            {
                mytvCategories.CheckBoxesTriState = true;
                mytvCategories.CheckBoxes = true;
            }

            mytvCategories.BeginUpdate();

            mytvCategories.Nodes.Clear();
            // The tree is rebuilt from scratch each time: "Filter by" as the single root,
            // "Exchanges" as its first child, then one node per facet group.
            TreeNode filter_by = mytvCategories.Nodes.Add("Filter by");
            {
                TreeNode tn = filter_by.Nodes.Add("Exchanges");
                {
                    int totexchcnt = 0;
                    // Every branch that reaches this point assigns exgrps except one: a reply
                    // whose groups lack an exchange facet leaves it empty, and no exchange
                    // groups are added.
                    foreach (SLExchangeManager.SLExchangeGroup exgrp in exgrps)
                    {
                        ProcessExchangeGroup(exgrp, tn, isInitial);
                        totexchcnt += exgrp.ResCount;
                    }
                    // The Exchanges header total is the sum of the top-level groups' ResCount,
                    // e.g. groups with 30 and 10 give "Exchanges (40)".
                    if (!isInitial && totexchcnt > 0)
                    {
                        tn.Text += " (" + totexchcnt.ToString() + ")";
                    }

                    {
                        for (x = 0; x < sgrps.Count; x++)
                        {
                            // Facet nodes are added to filter_by, after Exchanges.
                            TreeNode n = CreateGroupNode(sgrps[x], FilterItemInfo.DisplayNameForFacet (sgrps[x].Name), isInitial);
                            if (n != null)
                            {
                                filter_by.Nodes.Add(n);
                            }
                        }

                        mytvCategories.EndUpdate();
                        mytvCategories.Refresh();
                        filter_by.Expand();

                        // Restores check marks across the rebuild by walking each saved FullPath
                        // from the root, one segment at a time.
                        if (myNodesToCheck != null && myNodesToCheck.Length > 0)
                        {
                            string[] parts;
                            TreeNode parentNode;
                            int pind;
                            bool fnd;
                            string n1;
                            int inq;

                            foreach (string np in myNodesToCheck)
                            {
                                // Only the first character of PathSeparator is used for splitting;
                                // parts[0] is the root "Filter by", which is why matching starts
                                // at index 1 from Nodes[0].
                                parts = np.Split(mytvCategories.PathSeparator[0]);
                                parentNode = mytvCategories.Nodes[0];
                                for (pind = 1; pind < parts.Length && parentNode != null; pind++)
                                {
                                    fnd = false;
                                    foreach (TreeNode pn in parentNode.Nodes)
                                    {
                                        n1 = pn.Text;
                                        // A trailing "(digits)" count is stripped from both the
                                        // node text and the path part before comparing, so
                                        // "Exchanges (40)" in a saved path still matches
                                        // "Exchanges (35)" in the new tree.
                                        if (Regex.IsMatch(n1, @"\([0123456789]+\)$"))
                                        {
                                            inq = n1.LastIndexOf("(");
                                            if (inq >= 0)
                                            {
                                                n1 = n1.Substring(0, inq).Trim();
                                            }
                                        }
                                        string p2 = parts[pind];
                                        if (Regex.IsMatch(p2, @"\([0123456789]+\)$"))
                                        {
                                            inq = p2.LastIndexOf("(");
                                            if (inq >= 0)
                                            {
                                                p2 = p2.Substring(0, inq).Trim();
                                            }
                                        }

                                        // Each matched ancestor is expanded, so a re-checked node
                                        // ends up visible.
                                        if (n1 == p2)
                                        {
                                            if (!parentNode.IsExpanded)
                                            {
                                                parentNode.Expand();
                                            }
                                            parentNode = pn;
                                            fnd = true;
                                            break;
                                        }
                                    }
                                    // One unmatched segment drops the whole path, and that node is
                                    // simply not re-checked.
                                    if (!fnd)
                                    {
                                        parentNode = null;
                                    }
                                }
                                // SetState on the tri-state view is used instead of Checked,
                                // presumably so parent states follow; only the node at the end of
                                // a fully matched path is set.
                                if (parentNode != null)
                                {
                                    mytvCategories.SetState(parentNode, CheckState.Checked);
                                }
                            }
                        }

                        if (isInitial)
                        {
                            // The first tree built from an initial reply is cached on the handler.
                            // A later form, and the Reset button, clone it instead of waiting for
                            // another initial lookup. Reset leaves the tree as it is until the
                            // initial lookup has completed.
                            SymbolLookupHandler.InitialTreeNode = mytvCategories.Nodes[0].Clone() as TreeNode;
                            myCurrentApplyItem = new SLStackItem ("", (TreeNode) mytvCategories.Nodes[0].Clone (), myNodesToCheck);
                        }

                        // Now show results

                        if (reply.Results == null)
                        {
                            // A null result set empties the list, and the method returns.
                            mylvSymbols.Items.Clear();
                            return;
                        }

                        mylvSymbols.BeginUpdate();
                        mylvSymbols.Items.Clear();
                        foreach (SLResult result in reply.Results)
                        {
                            ListViewItem lvi = new ListViewItem(result.Symbol);
                            // Rows whose exchange code is not enabled in EnablementsHandler are
                            // tagged "d" and grayed; Hits and the exchange tooltip both test this
                            // tag. Rows with an empty exchange are never tagged.
                            if (result.Exchange != "" && !EnablementsHandler.Instance.IsCodeEnabled(result.Exchange))
                            {
                                lvi.Tag = "d";
                                lvi.ForeColor = SystemColors.GrayText;
                            }
                            // Sub-items are added in column order: Type, Exchange, Name;
                            // mylvSymbols_MouseMove relies on Exchange being index 2.
                            lvi.SubItems.Add(result.SymType);
                            lvi.SubItems.Add(result.Exchange);
                            lvi.SubItems.Add(result.Name);
                            mylvSymbols.Items.Add(lvi);
                        }
                        mylvSymbols.EndUpdate();
                        mylvSymbols.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Sizes panel4 so the label sits between the two paging buttons with equal gaps.
        /// </summary>
        private void SetCountInfoLabel(string text)
        {
            laResPosition.Text = text;
            if (text != "")
            {
                // With Back 31 wide and Right at 31, and the label at Left 37 and 100 wide, the
                // gap is 6, giving 12 + 62 + 100 = 174; with empty text the panel shrinks to the
                // two buttons (62).
                panel4.Width = (laResPosition.Left - btnPageBack.Right)*2 +
                    2*btnPageBack.Width + laResPosition.Width;
            }
            else
            {
                panel4.Width = 2*btnPageBack.Width;
            }
        }

		/// <summary>
		/// Collects the codes of checked exchanges under a group, recursing into nested groups;
		/// each code list is prefixed with a comma, and the caller strips the leading comma.
		/// </summary>
		private string CalcExchgFilterForGroup (TreeNode grpNode)
		{
			string rv = "";
			foreach (TreeNode node in grpNode.Nodes)
			{
				// A group's own check state is ignored here; only checked exchange nodes
				// contribute codes.
				if (node.Tag != null && node.Tag is SLExchangeManager.SLExchangeGroup)
				{
					rv += CalcExchgFilterForGroup (node);
				}
				else if (node.Tag != null && node.Tag is SLExchangeManager.SLExchange && node.Checked)
				{
					rv += "," + string.Join (",", ((SLExchangeManager.SLExchange)node.Tag).Codes);
				}
			}
			return rv;
		}

		/// <summary>
		/// If checked exchanges give ",N,Q", the leading comma is dropped and "N,Q" is URL-escaped
		/// after "&amp;filter.exchange="; with nothing checked the result is "".
		/// </summary>
		private string CalcExchgFilter (TreeNodeCollection nodes)
		{
			string rv = "";
			foreach (TreeNode node in nodes)
			{
                rv += CalcExchgFilterForGroup(node);
			}
			if (rv.Length > 0)
			{
				rv = "&filter.exchange=" + Uri.EscapeDataString (rv.Substring (1));
			}
			return rv;
		}

        /// <summary>
        /// Returns "" when the header matched no facet. Otherwise checked children with string tags
        /// are joined, e.g. tags A and B give "&amp;filter.type=" followed by the escaped "A,B".
        /// </summary>
        private string CalcGroupFilter(TreeNodeCollection nodes, string filtername)
        {
            if (filtername == null)
            {
                return "";
            }
            string rv = "";
            foreach (TreeNode node in nodes)
            {
                if (node.Tag != null && node.Checked && node.Tag is string)
                {
                    rv += "," + node.Tag;
                }
            }
            if (rv.Length > 0)
            {
                rv = "&filter." + filtername + "=" + Uri.EscapeDataString (rv.Substring (1));
            }
            return rv;
        }

        /// <summary>
        /// Maps a header text such as "Type (8)" back to its facet by prefix, testing either the
        /// lowercase facet name or its display name; the first facet in Facets order that matches
        /// wins.
        /// </summary>
        private string FindGroupFilterForNodeName(string nodeName)
        {
            string nn = nodeName.ToLowerInvariant().Trim();
            foreach (string facet in SymbolLookupQuery.Facets)
            {
                if (nn.StartsWith (facet.ToLowerInvariant ()) || nodeName.StartsWith (FilterItemInfo.DisplayNameForFacet (facet)))
                {
                    return facet;
                }
            }
            return null;
        }

		/// <summary>
		/// Builds the full query filter by concatenating each top-level branch's part; null, not
		/// "", is returned when nothing is checked.
		/// </summary>
		private string CalcFilter (TreeNode root)
		{
            string rv = "";
            TreeNodeCollection nodes = root.Nodes;

            List<string> filterComps = new List<string> ();
            
            foreach (TreeNode node in nodes)
            {
                // The Exchanges branch is found by its text prefix, so counts appended to the
                // header text do not break the match.
                if (node.Text.StartsWith ("Exchanges"))
                {
                    filterComps.Add(CalcExchgFilter(node.Nodes));
                }
                else
                {
                    string filtername = FindGroupFilterForNodeName (node.Text);
                    filterComps.Add (CalcGroupFilter (node.Nodes, filtername));
                }
            }
            foreach (string fc in filterComps)
            {
                if (fc.Length > 0)
                {
                    rv += fc;
                }
            }
			if (rv == "")
			{
				rv = null;
			}
			return rv;
		}

        private void OnSearchTextEnterPressed()
        {
            btnSearch_Click(null, null);
        }

        private void AddCheckedChildNodesPaths (List<string> rv, TreeNode root)
        {
            if (root.Nodes.Count > 0 && root.Tag != null && root.Tag is SLExchangeManager.SLExchangeGroup)
            {
                foreach (TreeNode child in root.Nodes)
                {
                    AddCheckedChildNodesPaths (rv, child);
                }
            }
            else if (root.Checked)
            {
                rv.Add (root.FullPath);
            }
        }

        /// <summary>
        /// Records only leaf nodes, so a checked group contributes through its checked exchanges
        /// rather than its own path.
        /// </summary>
        private void GetCheckedExchangesNodes (TreeNode exchNode, List<string> paths)
        {
            foreach (TreeNode child in exchNode.Nodes)
            {
                if (child.Nodes.Count > 0)
                {
                    GetCheckedExchangesNodes (child, paths);
                }
                else if (child.Checked)
                {
                    paths.Add (child.FullPath);
                }
            }
        }

        /// <summary>
        /// Walks the children of the "Filter by" root: the Exchanges branch is searched down to its
        /// leaves, and facet headers contribute their checked direct children. The paths keep their
        /// count suffixes, which OnLookupComplete strips when matching.
        /// </summary>
        private string[] GetCheckedNodes (TreeView tv)
        {
            List<string> rv = new List<string> ();
            foreach (TreeNode node in tv.Nodes[0].Nodes)
            {
                if (node.Text.StartsWith ("Exchanges"))
                {
                    GetCheckedExchangesNodes (node, rv);
                }
                else
                {
                    foreach (TreeNode child in node.Nodes)
                    {
                        if (child.Checked)
                        {
                            rv.Add (child.FullPath);
                        }
                    }
                }
            }
            return rv.ToArray ();
        }

		/// <summary>
		/// Starts a new search from row 0 for 1000 rows. The snapshot of the state before this
		/// search goes onto the history, and the state sent with this search becomes the new
		/// current snapshot.
		/// </summary>
		void btnSearch_Click (object sender, EventArgs e)
		{
            // A second click while a lookup runs is ignored, so no history entry is pushed either.
            if (mySLHandler.Busy)
            {
                return;
            }

            if (myCurrentApplyItem != null)
            {
                myHistory.Insert (0, myCurrentApplyItem);
                btnApplyPrevFilter.Enabled = true;
            }

            ffSearch.SetStatus(StatusCode.BUSY);
            myTooltip.SetToolTip(ffSearch, "");
            splitContainer1.UseWaitCursor = true;

            btnStop.Enabled = true;
            btnSearch.Enabled = false;

			// The filter is computed from the live tree before anything else changes it.
			mySLHandler.SubmitQuery (txtSearch.Text.Trim (), CalcFilter (mytvCategories.Nodes[0]), 0, 1000);

            // Saved for OnLookupComplete, which re-checks these paths in the tree it rebuilds from
            // the reply.
            myNodesToCheck = GetCheckedNodes (mytvCategories);
            myCurrentApplyItem = new SLStackItem (txtSearch.Text.Trim (), (TreeNode) mytvCategories.Nodes[0].Clone (), myNodesToCheck);
		}

		void btnStop_Click (object sender, EventArgs e)
		{
			mySLHandler.AbortQuery ();
		}

		/// <summary>
		/// Aborts any lookup, empties history and text, and restores the cached initial tree.
		/// </summary>
		void btnClear_Click (object sender, EventArgs e)
		{
			mySLHandler.AbortQuery ();
            myHistory.Clear();
            btnApplyPrevFilter.Enabled = false;
            ffSearch.SetStatus(StatusCode.READY);
            myTooltip.SetToolTip(ffSearch, "");
            txtSearch.Text = "";
            if (SymbolLookupHandler.InitialTreeNode == null) return;
            mytvCategories.BeginUpdate();
            mytvCategories.Nodes.Clear();
            mytvCategories.Nodes.Add((TreeNode)SymbolLookupHandler.InitialTreeNode.Clone());
            mytvCategories.EndUpdate();
            mytvCategories.Refresh();
            mytvCategories.Nodes[0].Expand();

            myCurrentApplyItem = new SLStackItem ("", (TreeNode) mytvCategories.Nodes[0].Clone (), myNodesToCheck);
		}

        /// <summary>
        /// Requests the previous 1000 rows with the current text and current tree filter; StartRow
        /// 1000 becomes 0. Paging does not touch the history.
        /// </summary>
        private void btnPageBack_Click(object sender, EventArgs e)
        {
            if (mySLHandler.Busy)
            {
                return;
            }

            ffSearch.SetStatus(StatusCode.BUSY);
            myTooltip.SetToolTip(ffSearch, "");
            splitContainer1.UseWaitCursor = true;

            btnStop.Enabled = true;
            btnSearch.Enabled = false;

            mySLHandler.SubmitQuery(txtSearch.Text.Trim(), CalcFilter(mytvCategories.Nodes[0]), 
                myCurrentReply.StartRow - 1000, 1000);
        }

        /// <summary>
        /// Requests the next 1000 rows; StartRow 0 becomes 1000. The filter is read again from the
        /// tree, so check changes made since the last search take effect.
        /// </summary>
        private void btnPageFwd_Click(object sender, EventArgs e)
        {
            if (mySLHandler.Busy)
            {
                return;
            }

            ffSearch.SetStatus(StatusCode.BUSY);
            myTooltip.SetToolTip(ffSearch, "");
            splitContainer1.UseWaitCursor = true;

            btnSearch.Enabled = false;
            btnStop.Enabled = true;
            btnSearch.Enabled = false;

            mySLHandler.SubmitQuery(txtSearch.Text.Trim(), CalcFilter(mytvCategories.Nodes[0]),
                myCurrentReply.StartRow + 1000, 1000);
        }

        /// <summary>
        /// Pops the newest snapshot and restores its text, tree and checked paths.
        /// </summary>
        private void btnApplyPrevFilter_Click(object sender, EventArgs e)
        {
            if (myHistory.Count > 0)
            {
                SLStackItem item = myHistory[0];
                myHistory.RemoveAt (0);
                btnApplyPrevFilter.Enabled = (myHistory.Count > 0);

                txtSearch.Text = item.SearchText;
                mytvCategories.Nodes.Clear ();
                mytvCategories.Nodes.Add ((TreeNode) item.RootNode.Clone ());
                myNodesToCheck = item.CheckedNodes;
                myCurrentApplyItem = item;
                mytvCategories.Nodes[0].Expand ();

                // When the popped entry was the last one, it is the oldest (unfiltered) state, so
                // the results are cleared instead of running a query.
                if (myHistory.Count == 0)
                {
                    mylvSymbols.Items.Clear ();
                    SetCountInfoLabel ("");
                    btnPageBack.Enabled = false;
                    btnPageFwd.Enabled = false;
                }
                else
                {
                    ffSearch.SetStatus(StatusCode.BUSY);
                    myTooltip.SetToolTip(ffSearch, "");
                    splitContainer1.UseWaitCursor = true;

                    btnStop.Enabled = true;
                    btnSearch.Enabled = false;

                    // The filter is taken from the snapshot's root node rather than the live tree,
                    // and the query starts from row 0.
                    mySLHandler.SubmitQuery (txtSearch.Text.Trim (), CalcFilter (item.RootNode), 0, 1000);
                }
            }
        }

        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem lvi in mylvSymbols.Items)
            {
                lvi.Selected = true;
            }
        }

        private void btnUnselectAll_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem lvi in mylvSymbols.Items)
            {
                lvi.Selected = false;
            }
        }

        /// <summary>
        /// Closes a parent SymbolChoiceDlg only when at least one entitled row is selected; when
        /// the control is hosted elsewhere, nothing happens.
        /// </summary>
        private void mylvSymbols_DoubleClick(object sender, EventArgs e)
        {
            if (this.Hits.Length > 0)
            {
                SymbolChoiceDlg scDlg = this.ParentForm as SymbolChoiceDlg;
                if (scDlg == null)
                {
                    return;
                }
                scDlg.ExitOk ();
            }
        }

        private void mylvSymbols_MouseMove(object sender, MouseEventArgs e)
        {
            ListViewItem lvi = mylvSymbols.GetItemAt(e.X, e.Y);
            ListViewHitTestInfo hi = mylvSymbols.HitTest(e.X, e.Y);

            // Only the Exchange sub-item (index 2) gets a tooltip, with the exchange's full name;
            // for rows tagged "d" the text "[Not Entitled]" is appended on a new line, or stands
            // alone when the name is empty.
            if (lvi != null && hi.SubItem != null && lvi.SubItems.IndexOf(hi.SubItem) == 2)
            {
                string ss = SLExchangeManager.Instance.GetExchangeNameForCode(hi.SubItem.Text);
                if (lvi.Tag as string == "d")
                { 
                    ss += (ss == "" ? "" : "\r\n") + "[Not Entitled]";
                }

                myTooltip.SetToolTip(mylvSymbols, ss);
            }
            else
            {
                myTooltip.SetToolTip(mylvSymbols, "");
            }
        }

        /// <summary>
        /// Used by the tri-state tree to decide if a node is enabled. Untagged nodes (the root and
        /// headers) and string-tagged facet values are always enabled; exchange and group nodes
        /// follow the same entitlement tests that gray them in ProcessExchangeGroup.
        /// </summary>
        private bool IsCategoryNodeEnabled(TreeNode node)
        {
            if (node.Tag == null)
            {
                return true;
            }

            if (node.Tag is SLExchangeManager.SLExchange)
            {
                return ((SLExchangeManager.SLExchange)node.Tag).EntitledCodes.Count > 0;
            }
            else if (node.Tag is SLExchangeManager.SLExchangeGroup)
            {
                return ((SLExchangeManager.SLExchangeGroup)node.Tag).EntitledExchangeGroups.Count > 0 ||
                    ((SLExchangeManager.SLExchangeGroup)node.Tag).EntitledExchanges.Count > 0;
            }
            
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Unhooked and aborted whatever the disposing flag, so a late reply cannot call
            // OnLookupComplete on disposed controls.
            mySLHandler.LookupComplete -= OnLookupComplete;
            mySLHandler.AbortQuery();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the search bar docked on top, and a splitter with the filter tree on
        /// the left and the result list with paging and selection buttons on the right. The italic
        /// placeholder node stays until a tree is built.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Loading initial data, please wait...");
            this.panel3 = new System.Windows.Forms.Panel();
            this.ffSearch = new DalleZo.Avalanche.ESignalKitSuite.FinderFeedback();
            this.btnClear = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnSearch = new System.Windows.Forms.Button();
            this.txtSearch = new DalleZo.Avalanche.ESignalKitSuite.EnterHandlingTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.mytvCategories = new DalleZo.Avalanche.MivoLinSuite.TriStateCBTreeView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnApplyPrevFilter = new System.Windows.Forms.Button();
            this.mylvSymbols = new System.Windows.Forms.ListView();
            this.colSymbol = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colType = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colExchange = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colName = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.laResPosition = new System.Windows.Forms.Label();
            this.btnPageBack = new System.Windows.Forms.Button();
            this.btnPageFwd = new System.Windows.Forms.Button();
            this.btnUnselectAll = new System.Windows.Forms.Button();
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.myTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel4.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.ffSearch);
            this.panel3.Controls.Add(this.btnClear);
            this.panel3.Controls.Add(this.btnStop);
            this.panel3.Controls.Add(this.btnSearch);
            this.panel3.Controls.Add(this.txtSearch);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(664, 37);
            this.panel3.TabIndex = 1;
            // 
            // ffSearch
            // 
            this.ffSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ffSearch.Location = new System.Drawing.Point(331, 8);
            this.ffSearch.Name = "ffSearch";
            this.ffSearch.Size = new System.Drawing.Size(72, 22);
            this.ffSearch.TabIndex = 2;
            // 
            // btnClear
            // 
            this.btnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClear.Location = new System.Drawing.Point(581, 7);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(80, 22);
            this.btnClear.TabIndex = 5;
            this.btnClear.Text = "Reset";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnStop
            // 
            this.btnStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnStop.Location = new System.Drawing.Point(495, 7);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(80, 22);
            this.btnStop.TabIndex = 4;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnSearch
            // 
            this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSearch.Location = new System.Drawing.Point(409, 7);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(80, 22);
            this.btnSearch.TabIndex = 3;
            this.btnSearch.Text = "Search";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // txtSearch
            // 
            this.txtSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSearch.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtSearch.Location = new System.Drawing.Point(77, 8);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(248, 21);
            this.txtSearch.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(61, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Search for:";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 37);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Window;
            this.splitContainer1.Panel1.Controls.Add(this.mytvCategories);
            this.splitContainer1.Panel1.Controls.Add(this.panel1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.mylvSymbols);
            this.splitContainer1.Panel2.Controls.Add(this.panel2);
            this.splitContainer1.Size = new System.Drawing.Size(664, 258);
            this.splitContainer1.SplitterDistance = 250;
            this.splitContainer1.SplitterWidth = 6;
            this.splitContainer1.TabIndex = 4;
            // 
            // mytvCategories
            // 
            this.mytvCategories.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.mytvCategories.CheckBoxesTriState = true;
            this.mytvCategories.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mytvCategories.Location = new System.Drawing.Point(0, 37);
            this.mytvCategories.Name = "mytvCategories";
            treeNode1.Name = "";
            treeNode1.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode1.Text = "Loading initial data, please wait...";
            this.mytvCategories.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1});
            this.mytvCategories.Size = new System.Drawing.Size(250, 221);
            this.mytvCategories.TabIndex = 1;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.btnApplyPrevFilter);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(250, 37);
            this.panel1.TabIndex = 0;
            // 
            // btnApplyPrevFilter
            // 
            this.btnApplyPrevFilter.Enabled = false;
            this.btnApplyPrevFilter.Font = new System.Drawing.Font("Wingdings 3", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
            this.btnApplyPrevFilter.Location = new System.Drawing.Point(4, 7);
            this.btnApplyPrevFilter.Name = "btnApplyPrevFilter";
            this.btnApplyPrevFilter.Size = new System.Drawing.Size(31, 22);
            this.btnApplyPrevFilter.TabIndex = 0;
            this.btnApplyPrevFilter.Text = "O";
            this.btnApplyPrevFilter.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnApplyPrevFilter.UseVisualStyleBackColor = true;
            this.btnApplyPrevFilter.Click += new System.EventHandler(this.btnApplyPrevFilter_Click);
            // 
            // mylvSymbols
            // 
            this.mylvSymbols.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.mylvSymbols.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colSymbol,
            this.colType,
            this.colExchange,
            this.colName});
            this.mylvSymbols.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mylvSymbols.FullRowSelect = true;
            this.mylvSymbols.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.mylvSymbols.HideSelection = false;
            this.mylvSymbols.Location = new System.Drawing.Point(0, 37);
            this.mylvSymbols.Name = "mylvSymbols";
            this.mylvSymbols.Size = new System.Drawing.Size(408, 221);
            this.mylvSymbols.TabIndex = 1;
            this.mylvSymbols.UseCompatibleStateImageBehavior = false;
            this.mylvSymbols.View = System.Windows.Forms.View.Details;
            this.mylvSymbols.DoubleClick += new System.EventHandler(this.mylvSymbols_DoubleClick);
            this.mylvSymbols.MouseMove += new System.Windows.Forms.MouseEventHandler(this.mylvSymbols_MouseMove);
            // 
            // colSymbol
            // 
            this.colSymbol.Text = "Symbol";
            this.colSymbol.Width = 96;
            // 
            // colType
            // 
            this.colType.Text = "Type";
            this.colType.Width = 79;
            // 
            // colExchange
            // 
            this.colExchange.Text = "Exchange";
            this.colExchange.Width = 80;
            // 
            // colName
            // 
            this.colName.Text = "Name";
            this.colName.Width = 230;
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.panel4);
            this.panel2.Controls.Add(this.btnUnselectAll);
            this.panel2.Controls.Add(this.btnSelectAll);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(408, 37);
            this.panel2.TabIndex = 0;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.laResPosition);
            this.panel4.Controls.Add(this.btnPageBack);
            this.panel4.Controls.Add(this.btnPageFwd);
            this.panel4.Location = new System.Drawing.Point(3, 5);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(64, 26);
            this.panel4.TabIndex = 10;
            // 
            // laResPosition
            // 
            this.laResPosition.AutoSize = true;
            this.laResPosition.Location = new System.Drawing.Point(37, 6);
            this.laResPosition.Name = "laResPosition";
            this.laResPosition.Size = new System.Drawing.Size(0, 13);
            this.laResPosition.TabIndex = 2;
            this.laResPosition.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnPageBack
            // 
            this.btnPageBack.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnPageBack.Enabled = false;
            this.btnPageBack.Font = new System.Drawing.Font("Wingdings 3", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
            this.btnPageBack.Location = new System.Drawing.Point(0, 0);
            this.btnPageBack.Name = "btnPageBack";
            this.btnPageBack.Size = new System.Drawing.Size(31, 26);
            this.btnPageBack.TabIndex = 0;
            this.btnPageBack.Text = "Å";
            this.btnPageBack.UseVisualStyleBackColor = true;
            this.btnPageBack.Click += new System.EventHandler(this.btnPageBack_Click);
            // 
            // btnPageFwd
            // 
            this.btnPageFwd.Dock = System.Windows.Forms.DockStyle.Right;
            this.btnPageFwd.Enabled = false;
            this.btnPageFwd.Font = new System.Drawing.Font("Wingdings 3", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(2)));
            this.btnPageFwd.Location = new System.Drawing.Point(33, 0);
            this.btnPageFwd.Name = "btnPageFwd";
            this.btnPageFwd.Size = new System.Drawing.Size(31, 26);
            this.btnPageFwd.TabIndex = 1;
            this.btnPageFwd.Text = "Æ";
            this.btnPageFwd.UseVisualStyleBackColor = true;
            this.btnPageFwd.Click += new System.EventHandler(this.btnPageFwd_Click);
            // 
            // btnUnselectAll
            // 
            this.btnUnselectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUnselectAll.Location = new System.Drawing.Point(323, 6);
            this.btnUnselectAll.Name = "btnUnselectAll";
            this.btnUnselectAll.Size = new System.Drawing.Size(80, 22);
            this.btnUnselectAll.TabIndex = 3;
            this.btnUnselectAll.Text = "Unselect All";
            this.btnUnselectAll.UseVisualStyleBackColor = true;
            this.btnUnselectAll.Click += new System.EventHandler(this.btnUnselectAll_Click);
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSelectAll.Location = new System.Drawing.Point(237, 6);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(80, 22);
            this.btnSelectAll.TabIndex = 2;
            this.btnSelectAll.Text = "Select All";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // SymbolLookupForm
            // 
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panel3);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MinimumSize = new System.Drawing.Size(664, 295);
            this.Name = "SymbolLookupForm";
            this.Size = new System.Drawing.Size(664, 295);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.ResumeLayout(false);

        }
	}
}
