using DalleZo.Windows.Forms.Utility.Tree.NodeControls;

namespace DataExport
{
    partial class ExternalDataConfigurationControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            DalleZo.Windows.Forms.Utility.Tree.TreeColumn treeColumn1 = new DalleZo.Windows.Forms.Utility.Tree.TreeColumn();
            DalleZo.Windows.Forms.Utility.Tree.TreeColumn treeColumn2 = new DalleZo.Windows.Forms.Utility.Tree.TreeColumn();
            DalleZo.Windows.Forms.Utility.Tree.TreeColumn treeColumn3 = new DalleZo.Windows.Forms.Utility.Tree.TreeColumn();
            DalleZo.Windows.Forms.Utility.Tree.TreeColumn treeColumn4 = new DalleZo.Windows.Forms.Utility.Tree.TreeColumn();
            DalleZo.Windows.Forms.Utility.Tree.TreeColumn treeColumn5 = new DalleZo.Windows.Forms.Utility.Tree.TreeColumn();
            this.tvExternalDataConfig = new DalleZo.Windows.Forms.Utility.Tree.TreeViewAdv();
            this.nodeCheckBox = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeCheckBox();
            this.nodeTextBoxSymbol = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox();
            this.nodeTextBoxCategory = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox();
            this.nodeTextBoxDescription = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox();
            this.nodeTextBoxFile = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox();
            this.nodeTextBoxSheet = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnUncheckAll = new System.Windows.Forms.Button();
            this.btnCheckAll = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvExternalDataConfig
            // 
            this.tvExternalDataConfig.BackColor = System.Drawing.SystemColors.Window;
            this.tvExternalDataConfig.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            treeColumn1.Header = "Symbol";
            treeColumn1.Width = 100;
            treeColumn2.Header = "Category";
            treeColumn2.Width = 100;
            treeColumn3.Header = "Description";
            treeColumn3.Width = 100;
            treeColumn4.Header = "Location";
            treeColumn4.Width = 250;
            treeColumn5.Header = "Attributes";
            treeColumn5.Width = 100;
            this.tvExternalDataConfig.Columns.Add(treeColumn1);
            this.tvExternalDataConfig.Columns.Add(treeColumn2);
            this.tvExternalDataConfig.Columns.Add(treeColumn3);
            this.tvExternalDataConfig.Columns.Add(treeColumn4);
            this.tvExternalDataConfig.Columns.Add(treeColumn5);
            this.tvExternalDataConfig.Cursor = System.Windows.Forms.Cursors.Default;
            this.tvExternalDataConfig.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvExternalDataConfig.DragDropMarkColor = System.Drawing.Color.Black;
            this.tvExternalDataConfig.FullRowSelect = true;
            this.tvExternalDataConfig.LineColor = System.Drawing.SystemColors.ControlDark;
            this.tvExternalDataConfig.Location = new System.Drawing.Point(0, 0);
            this.tvExternalDataConfig.Model = null;
            this.tvExternalDataConfig.Name = "tvExternalDataConfig";
            this.tvExternalDataConfig.NodeControls.Add(this.nodeCheckBox);
            this.tvExternalDataConfig.NodeControls.Add(this.nodeTextBoxSymbol);
            this.tvExternalDataConfig.NodeControls.Add(this.nodeTextBoxCategory);
            this.tvExternalDataConfig.NodeControls.Add(this.nodeTextBoxDescription);
            this.tvExternalDataConfig.NodeControls.Add(this.nodeTextBoxFile);
            this.tvExternalDataConfig.NodeControls.Add(this.nodeTextBoxSheet);
            this.tvExternalDataConfig.SelectedNode = null;
            this.tvExternalDataConfig.SelectionMode = DalleZo.Windows.Forms.Utility.Tree.TreeSelectionMode.Multi;
            this.tvExternalDataConfig.Size = new System.Drawing.Size(366, 378);
            this.tvExternalDataConfig.TabIndex = 0;
            this.tvExternalDataConfig.Text = "treeViewAdv1";
            this.tvExternalDataConfig.UseColumns = true;
            // 
            // nodeCheckBox
            // 
            this.nodeCheckBox.DataPropertyName = "ShouldExport";
            // 
            // nodeTextBoxSymbol
            // 
            this.nodeTextBoxSymbol.DataPropertyName = "Symbol";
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
            // nodeTextBoxFile
            // 
            this.nodeTextBoxFile.Column = 3;
            this.nodeTextBoxFile.DataPropertyName = "File";
            // 
            // nodeTextBoxSheet
            // 
            this.nodeTextBoxSheet.Column = 4;
            this.nodeTextBoxSheet.DataPropertyName = "Sheet";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnUncheckAll);
            this.panel1.Controls.Add(this.btnCheckAll);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(366, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(100, 378);
            this.panel1.TabIndex = 1;
            // 
            // btnUncheckAll
            // 
            this.btnUncheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUncheckAll.Location = new System.Drawing.Point(13, 39);
            this.btnUncheckAll.Name = "btnUncheckAll";
            this.btnUncheckAll.Size = new System.Drawing.Size(75, 23);
            this.btnUncheckAll.TabIndex = 2;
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
            this.btnCheckAll.TabIndex = 1;
            this.btnCheckAll.Text = "Check All";
            this.btnCheckAll.UseVisualStyleBackColor = true;
            this.btnCheckAll.Click += new System.EventHandler(this.btnCheckAll_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.tvExternalDataConfig);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(366, 378);
            this.panel2.TabIndex = 2;
            // 
            // ExternalDataConfigurationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "ExternalDataConfigurationControl";
            this.Size = new System.Drawing.Size(466, 378);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private DalleZo.Windows.Forms.Utility.Tree.TreeViewAdv tvExternalDataConfig;
        private NodeCheckBox nodeCheckBox;
        private NodeTextBox nodeTextBoxSymbol;
        private NodeTextBox nodeTextBoxCategory;
        private NodeTextBox nodeTextBoxDescription;
        private NodeTextBox nodeTextBoxFile;
        private NodeTextBox nodeTextBoxSheet;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnUncheckAll;
        private System.Windows.Forms.Button btnCheckAll;
    }
}
