/*
 * Search panel that offers external-data symbols to an AdditionalSearch host. The upper list shows
 * categories from the ExtDataSymbolRepository singleton, and every change in the category
 * selection reloads the lower list with the records of all selected categories. Each item row
 * keeps its symbol in Tag, so results are rebuilt from the symbols rather than from the displayed
 * text. The lists are only filled by InitSearch or SetMulti, so one of them must run before
 * GetResult is useful.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Utility.Controls;
using DalleZo.Avalanche.ExpressionFunctions;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public class ExtDataSymbolSearchControl : System.Windows.Forms.UserControl, AdditionalSearch
	{
		public static readonly string SRCH_DESIGNATOR = "External Data Search";
		private System.Windows.Forms.Panel myPanel;
		private DalleZo.Utility.Controls.SortableListView lvCategories;
		private System.Windows.Forms.Splitter splitter1;
		private DalleZo.Utility.Controls.VirtualSortableListView lvItems;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.Button myUnselectAllButton;
		private System.Windows.Forms.Button mySelectAllButton;
		private System.ComponentModel.Container components = null;

		public ExtDataSymbolSearchControl()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.myPanel = new System.Windows.Forms.Panel();
			this.lvItems = new DalleZo.Utility.Controls.VirtualSortableListView();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.lvCategories = new DalleZo.Utility.Controls.SortableListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.myUnselectAllButton = new System.Windows.Forms.Button();
			this.mySelectAllButton = new System.Windows.Forms.Button();
			this.myPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// myPanel
			// 
			this.myPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.myPanel.Controls.Add(this.lvItems);
			this.myPanel.Controls.Add(this.splitter1);
			this.myPanel.Controls.Add(this.lvCategories);
			this.myPanel.Location = new System.Drawing.Point(8, 8);
			this.myPanel.Name = "myPanel";
			this.myPanel.Size = new System.Drawing.Size(512, 408);
			this.myPanel.TabIndex = 0;
			// 
			// lvItems
			// 
			this.lvItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					  this.columnHeader2,
																					  this.columnHeader3,
																					  this.columnHeader4,
																					  this.columnHeader5,
																					  this.columnHeader6});
			this.lvItems.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvItems.FullRowSelect = true;
			this.lvItems.HideSelection = false;
			this.lvItems.Location = new System.Drawing.Point(0, 195);
			this.lvItems.Name = "lvItems";
			this.lvItems.SortingColumn = 0;
			this.lvItems.Size = new System.Drawing.Size(512, 213);
			this.lvItems.TabIndex = 2;
			this.lvItems.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Symbol";
			this.columnHeader2.Width = 150;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Category";
			this.columnHeader3.Width = 79;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Description";
			this.columnHeader4.Width = 107;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "File";
			this.columnHeader5.Width = 95;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "Sheet";
			this.columnHeader6.Width = 77;
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter1.Location = new System.Drawing.Point(0, 192);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(512, 3);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// lvCategories
			// 
			this.lvCategories.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						   this.columnHeader1});
			this.lvCategories.Dock = System.Windows.Forms.DockStyle.Top;
			this.lvCategories.FullRowSelect = true;
			this.lvCategories.HideSelection = false;
			this.lvCategories.Location = new System.Drawing.Point(0, 0);
			this.lvCategories.Name = "lvCategories";
			this.lvCategories.SortingColumn = 0;
			this.lvCategories.Size = new System.Drawing.Size(512, 192);
			this.lvCategories.TabIndex = 0;
			this.lvCategories.View = System.Windows.Forms.View.Details;
			this.lvCategories.SelectedIndexChanged += new System.EventHandler(this.lvCategories_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Category";
			this.columnHeader1.Width = 173;
			// 
			// myUnselectAllButton
			// 
			this.myUnselectAllButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.myUnselectAllButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.myUnselectAllButton.Location = new System.Drawing.Point(528, 248);
			this.myUnselectAllButton.Name = "myUnselectAllButton";
			this.myUnselectAllButton.Size = new System.Drawing.Size(72, 23);
			this.myUnselectAllButton.TabIndex = 10;
			this.myUnselectAllButton.Text = "Unselect All";
			this.myUnselectAllButton.Click += new System.EventHandler(this.myUnselectAllButton_Click);
			// 
			// mySelectAllButton
			// 
			this.mySelectAllButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.mySelectAllButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.mySelectAllButton.Location = new System.Drawing.Point(528, 216);
			this.mySelectAllButton.Name = "mySelectAllButton";
			this.mySelectAllButton.Size = new System.Drawing.Size(72, 23);
			this.mySelectAllButton.TabIndex = 9;
			this.mySelectAllButton.Text = "Select All";
			this.mySelectAllButton.Click += new System.EventHandler(this.mySelectAllButton_Click);
			// 
			// ExtDataSymbolSearchControl
			// 
			this.Controls.Add(this.myUnselectAllButton);
			this.Controls.Add(this.mySelectAllButton);
			this.Controls.Add(this.myPanel);
			this.Name = "ExtDataSymbolSearchControl";
			this.Size = new System.Drawing.Size(608, 424);
			this.myPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Rebuilds the category list from scratch and preselects only the first category, so the
		/// item list is not empty on open. Categories always allow multiple selection, while the
		/// item list and the Select All and Unselect All buttons follow multiSelect. The closing
		/// updateItemList call refreshes the items even when the repository has no categories.
		/// </summary>
		private void initExtDataSearch(bool multiSelect)
		{
			mySelectAllButton.Enabled = multiSelect;
			myUnselectAllButton.Enabled = multiSelect;

			lvCategories.Items.Clear();
			foreach (string category in ExtDataSymbolRepository.Instance.GetCategories())
			{
				ListViewItem li = new ListViewItem(category);
				lvCategories.Items.Add(li);
				if (lvCategories.Items.Count == 1)
				{
					li.Selected = true;
				}
			}

			lvCategories.MultiSelect = true;
			lvItems.MultiSelect = multiSelect;

			updateItemList();
		}

		private string[] getSelectedExpDataCategories()
		{
			ArrayList arr = new ArrayList();

			foreach (ListViewItem li in lvCategories.SelectedItems)
			{
				arr.Add(li.Text);
			}
			return (string[]) arr.ToArray(typeof(string));
		}

		/// <summary>
		/// The Symbol column shows ExtDataPrefix plus the normalized name for every subclass. A
		/// missing path or attribute text becomes an empty sub-item, and Tag keeps the symbol for
		/// getExtDataResults.
		/// </summary>
		private ListViewItem extDataSymbolToListViewItem(ExtDataSymbolBase sym)
		{
			SymbolName n = new SymbolName(sym.Name);
			string name = ExtDataSymbolBase.ExtDataPrefix + n.Normalized;
			string category = sym.Category;
			string description = sym.Description;
			string path = safeString(sym.DisplayPath);
			string attributes = safeString(sym.DisplayAttributes);
			
			ListViewItem li = new ListViewItem(name);
			li.SubItems.AddRange(new string[] {category, description, path, attributes});
			li.Tag = sym;
			return li;
		}

		private ExtDataSymbolBase extDataSymbolFromListViewItem(ListViewItem lvItem)
		{
			return lvItem.Tag as ExtDataSymbolBase;
		}

		private string safeString(string s)
		{
			return s == null ? "" : s;
		}

		/// <summary>
		/// BeginUpdate and EndUpdate bracket the clear and refill so the list redraws once. With no
		/// category selected, the repository is queried with an empty array.
		/// </summary>
		private void updateItemList()
		{
			ExtDataSymbolBase[] items = ExtDataSymbolRepository.Instance.GetRecordsForCategories(getSelectedExpDataCategories());

			lvItems.BeginUpdate();
			lvItems.Clear();
			foreach (ExtDataSymbolBase c in items)
			{
				lvItems.Add(extDataSymbolToListViewItem(c));
			}
			lvItems.EndUpdate();
		}

		private void lvCategories_SelectedIndexChanged(object sender, EventArgs e)
		{
			updateItemList();
		}

		private string[] getExtDataResults()
		{
			ArrayList arr = new ArrayList();
			// Walks SelectedItemsEx of the virtual list and reads each symbol back from its Tag,
			// then returns ExtDataPrefix plus the normalized Name, so sorting or display text does
			// not change the results.
			foreach (ListViewItem li in lvItems.SelectedItemsEx)
			{
				ExtDataSymbolBase s = extDataSymbolFromListViewItem(li);
				string name = ExtDataSymbolBase.ExtDataPrefix + SymbolNameEncoder.Normalize(s.Name);
				arr.Add(name);
			}
			return (string[]) arr.ToArray(typeof(string));
		}

		private void mySelectAllButton_Click(object sender, EventArgs e)
		{
			lvItems.SelectAll();
		}

		private void myUnselectAllButton_Click(object sender, EventArgs e)
		{
			lvItems.DeselectAll();
		}

		#region AdditionalSearch Members

		public void InitSearch(bool multiSelect)
		{
			initExtDataSearch(multiSelect);
		}

		public string[] GetResult()
		{
			return getExtDataResults();
		}

		/// <summary>
		/// Recomputed from the current selection on every read, just like GetResult.
		/// </summary>
		public string[] Hits
		{
			get { return GetResult(); }
		}

		public string Title
		{
			get { return "External Data Search"; }
		}

		public bool AppendKitPrefix
		{
			set {}
		}

		public string Designator
		{
			get { return SRCH_DESIGNATOR; }
		}

		public void SetSymbolTypeFilter(SymbolType stFilter)
		{
		}

		public System.Windows.Forms.Control SearchEntryControl
		{
			get { return null; }
		}

		public void InitiateSymbolSearch()
		{
		}

		/// <summary>
		/// Reinitializes the whole control, so categories are reloaded and the current category and
		/// item selections are lost.
		/// </summary>
		public void SetMulti(bool multiSearch)
		{
			this.InitSearch(multiSearch);
		}
		#endregion
	}
}
