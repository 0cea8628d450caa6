/*
 * Shows expression shortcut records in a multi-column tree with a check column, and returns them
 * as a record set for export. SetData builds a tree model from the records. The check column and
 * the two buttons change each node's ShouldExport flag, and the ExpressionShortcuts getter reads
 * those flags back, filtered or not depending on Filter. Each handler here that follows a flag
 * change ends with Invalidate so the tree repaints.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DalleZo.Avalanche.Expressions;
using DalleZo.Windows.Forms.Utility.Tree.NodeControls;

namespace DataExport
{
	/// <summary>
	/// Tree list of expression shortcuts. The check column is bound to each node's ShouldExport.
	/// </summary>
	public class ExpressionShortcutsControl : UserControl
	{
		private System.ComponentModel.IContainer components;
		private DalleZo.Windows.Forms.Utility.Tree.TreeViewAdv tvExpressionShortcuts;
		private DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeCheckBox nodeCheckBox;
		private DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox nodeTextBoxName;
		private DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox nodeTextBoxCategory;
		private DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox nodeTextBoxDescription;
		private DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox nodeTextBoxExpression;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btnUncheckAll;
		private System.Windows.Forms.Button btnCheckAll;
		private System.Windows.Forms.Panel panel2;

		public ExpressionShortcutsControl()
		{
			InitializeComponent();
			// Repaints the tree so the row shows its new check state at once.
			nodeCheckBox.CheckStateChanged += nodeCheckBox_CheckStateChanged;
		}

		/// <summary>
		/// The sequence goes straight to the tree model constructor, and Filter is left as it was.
		/// </summary>
		public void SetData(IEnumerable<MacroRecord> macros)
		{
			// Replaces the whole model, so earlier ticks are lost.
			var etm = new ExpressionShortcutsTreeModel(macros);
			tvExpressionShortcuts.Model = etm;
		}

	    /// <summary>
	    /// Read each time ExpressionShortcuts is evaluated. It is set by the parent control.
	    /// </summary>
	    public bool Filter { get; set; }

		/// <summary>
		/// A new MacroRecordSet is built on each read, so adding to or removing from the returned
		/// set does not change the tree.
		/// </summary>
		public MacroRecordSet ExpressionShortcuts
		 {
			 get
			 {
				 MacroRecordSet toReturn = new MacroRecordSet();
			     // SetData must have run first. Only direct children of the root of type
			     // ExpressionShortcutTreeNode are included. With Filter on, only ticked ones are
			     // returned. With Filter off, every one is returned regardless of ticks.
			     toReturn.AddRange(Filter
			                ? (from es in
			                       (tvExpressionShortcuts.Model as DalleZo.Windows.Forms.Utility.Tree.TreeModel).Root.
			                           Nodes.OfType<ExpressionShortcutTreeNode>()
			                   where es.ShouldExport
			                   select es.BoundItem).ToArray()
			                : (from es in
			                       (tvExpressionShortcuts.Model as DalleZo.Windows.Forms.Utility.Tree.TreeModel).Root.
			                           Nodes.OfType<ExpressionShortcutTreeNode>()
			                   select es.BoundItem).ToArray());
				 return toReturn;
			 }
		 }

		 private void nodeCheckBox_CheckStateChanged(object sender, DalleZo.Windows.Forms.Utility.Tree.TreePathEventArgs e)
		 {
			 tvExpressionShortcuts.Invalidate();
		 }

		 /// <summary>
		 /// Only root-level ExpressionShortcutTreeNode children are visited, which matches what the
		 /// ExpressionShortcuts getter reads.
		 /// </summary>
		 private void btnCheckAll_Click(object sender, EventArgs e)
		 {
			 // The flags are set on the nodes directly, so the tree is invalidated to repaint the
			 // check column.
			 foreach (var ts in (tvExpressionShortcuts.Model as DalleZo.Windows.Forms.Utility.Tree.TreeModel).Root.Nodes.OfType<ExpressionShortcutTreeNode>())
			 {
				 ts.ShouldExport = true;
			 }
			 tvExpressionShortcuts.Invalidate();
		 }

		 /// <summary>
		 /// After this, ExpressionShortcuts with Filter on returns an empty set.
		 /// </summary>
		 private void btnUncheckAll_Click(object sender, EventArgs e)
		 {
			 foreach (var ts in (tvExpressionShortcuts.Model as DalleZo.Windows.Forms.Utility.Tree.TreeModel).Root.Nodes.OfType<ExpressionShortcutTreeNode>())
			 {
				 ts.ShouldExport = false;
			 }
			 tvExpressionShortcuts.Invalidate();
		 }

		/// <summary>
		/// components can be null when the designer added no components, hence the check before
		/// disposing it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// The four columns are 150, 150, 200 and 200 pixels wide. The check box and the name text
		/// set no Column, so they keep the default, while the other text boxes go to columns 1 to
		/// 3. Each node control reads the node property named in its DataPropertyName.
		/// </summary>
		private void InitializeComponent()
		{
			DalleZo.Windows.Forms.Utility.Tree.TreeColumn treeColumnName = new DalleZo.Windows.Forms.Utility.Tree.TreeColumn();
			DalleZo.Windows.Forms.Utility.Tree.TreeColumn treeColumnCategory = new DalleZo.Windows.Forms.Utility.Tree.TreeColumn();
			DalleZo.Windows.Forms.Utility.Tree.TreeColumn treeColumnDescription = new DalleZo.Windows.Forms.Utility.Tree.TreeColumn();
			DalleZo.Windows.Forms.Utility.Tree.TreeColumn treeColumnExpression = new DalleZo.Windows.Forms.Utility.Tree.TreeColumn();
			this.tvExpressionShortcuts = new DalleZo.Windows.Forms.Utility.Tree.TreeViewAdv();
			this.nodeCheckBox = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeCheckBox();
			this.nodeTextBoxName = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox();
			this.nodeTextBoxCategory = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox();
			this.nodeTextBoxDescription = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox();
			this.nodeTextBoxExpression = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnUncheckAll = new System.Windows.Forms.Button();
			this.btnCheckAll = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// tvExpressionShortcuts
			// 
			this.tvExpressionShortcuts.BackColor = System.Drawing.SystemColors.Window;
			this.tvExpressionShortcuts.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			treeColumnName.Header = "Name";
			treeColumnName.Width = 150;
			treeColumnCategory.Header = "Category";
			treeColumnCategory.Width = 150;
			treeColumnDescription.Header = "Description";
			treeColumnDescription.Width = 200;
			treeColumnExpression.Header = "Expression";
			treeColumnExpression.Width = 200;
			this.tvExpressionShortcuts.Columns.Add(treeColumnName);
			this.tvExpressionShortcuts.Columns.Add(treeColumnCategory);
			this.tvExpressionShortcuts.Columns.Add(treeColumnDescription);
			this.tvExpressionShortcuts.Columns.Add(treeColumnExpression);
			this.tvExpressionShortcuts.Cursor = System.Windows.Forms.Cursors.Default;
			this.tvExpressionShortcuts.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvExpressionShortcuts.DragDropMarkColor = System.Drawing.Color.Black;
			this.tvExpressionShortcuts.FullRowSelect = true;
			this.tvExpressionShortcuts.LineColor = System.Drawing.SystemColors.ControlDark;
			this.tvExpressionShortcuts.Location = new System.Drawing.Point(0, 0);
			this.tvExpressionShortcuts.Model = null;
			this.tvExpressionShortcuts.Name = "tvExpressionShortcuts";
			this.tvExpressionShortcuts.NodeControls.Add(this.nodeCheckBox);
			this.tvExpressionShortcuts.NodeControls.Add(this.nodeTextBoxName);
			this.tvExpressionShortcuts.NodeControls.Add(this.nodeTextBoxCategory);
			this.tvExpressionShortcuts.NodeControls.Add(this.nodeTextBoxDescription);
			this.tvExpressionShortcuts.NodeControls.Add(this.nodeTextBoxExpression);
			this.tvExpressionShortcuts.SelectedNode = null;
			this.tvExpressionShortcuts.SelectionMode = DalleZo.Windows.Forms.Utility.Tree.TreeSelectionMode.Multi;
			this.tvExpressionShortcuts.Size = new System.Drawing.Size(616, 241);
			this.tvExpressionShortcuts.TabIndex = 0;
			this.tvExpressionShortcuts.UseColumns = true;
			// 
			// nodeCheckBox
			// 
			this.nodeCheckBox.DataPropertyName = "ShouldExport";
			// 
			// nodeTextBoxName
			// 
			this.nodeTextBoxName.DataPropertyName = "Name";
			// 
			// nodeTextBoxCategory
			// 
			this.nodeTextBoxCategory.Column = 1;
			this.nodeTextBoxCategory.DataPropertyName = "Category";
			// 
			// nodeTextBoxDescription
			// 
			this.nodeTextBoxDescription.Column = 2;
			this.nodeTextBoxDescription.DataPropertyName = "Description";
			// 
			// nodeTextBoxExpression
			// 
			this.nodeTextBoxExpression.Column = 3;
			this.nodeTextBoxExpression.DataPropertyName = "Expression";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btnUncheckAll);
			this.panel1.Controls.Add(this.btnCheckAll);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
			this.panel1.Location = new System.Drawing.Point(616, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(100, 241);
			this.panel1.TabIndex = 1;
			// 
			// btnUncheckAll
			// 
			this.btnUncheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnUncheckAll.Location = new System.Drawing.Point(13, 39);
			this.btnUncheckAll.Name = "btnUncheckAll";
			this.btnUncheckAll.Size = new System.Drawing.Size(75, 23);
			this.btnUncheckAll.TabIndex = 0;
			this.btnUncheckAll.Text = "Uncheck All";
			this.btnUncheckAll.UseVisualStyleBackColor = true;
			this.btnUncheckAll.Click += new System.EventHandler(this.btnUncheckAll_Click);
			// 
			// btnCheckAll
			// 
			this.btnCheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCheckAll.Location = new System.Drawing.Point(13, 10);
			this.btnCheckAll.Name = "btnCheckAll";
			this.btnCheckAll.Size = new System.Drawing.Size(75, 23);
			this.btnCheckAll.TabIndex = 0;
			this.btnCheckAll.Text = "Check All";
			this.btnCheckAll.UseVisualStyleBackColor = true;
			this.btnCheckAll.Click += new System.EventHandler(this.btnCheckAll_Click);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.tvExpressionShortcuts);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(616, 241);
			this.panel2.TabIndex = 2;
			// 
			// ExpressionShortcutsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Name = "ExpressionShortcutsControl";
			this.Size = new System.Drawing.Size(716, 241);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
