namespace DataExport
{
    partial class TimeTemplatesControl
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

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            DalleZo.Windows.Forms.Utility.Tree.TreeColumn treeColumnName = new DalleZo.Windows.Forms.Utility.Tree.TreeColumn();
            DalleZo.Windows.Forms.Utility.Tree.TreeColumn treeColumnInterval = new DalleZo.Windows.Forms.Utility.Tree.TreeColumn();
            DalleZo.Windows.Forms.Utility.Tree.TreeColumn treeColumnStartTime = new DalleZo.Windows.Forms.Utility.Tree.TreeColumn();
            DalleZo.Windows.Forms.Utility.Tree.TreeColumn treeColumnEndTime = new DalleZo.Windows.Forms.Utility.Tree.TreeColumn();
            this.tvTimeTemplates = new DalleZo.Windows.Forms.Utility.Tree.TreeViewAdv();
            this.nodeCheckBox = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeCheckBox();
            this.nodeTextBoxName = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox();
            this.nodeTextBoxInterval = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox();
            this.nodeTextBoxStartTime = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox();
            this.nodeTextBoxEndTime = new DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnUncheckAll = new System.Windows.Forms.Button();
            this.btnCheckAll = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvTimeTemplates
            // 
            this.tvTimeTemplates.BackColor = System.Drawing.SystemColors.Window;
            this.tvTimeTemplates.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            treeColumnName.Header = "Name";
            treeColumnName.Width = 200;
            treeColumnInterval.Header = "Interval";
            treeColumnInterval.Width = 150;
            treeColumnStartTime.Header = "Start Time";
            treeColumnStartTime.Width = 150;
            treeColumnEndTime.Header = "End Time";
            treeColumnEndTime.Width = 150;
            this.tvTimeTemplates.Columns.Add(treeColumnName);
            this.tvTimeTemplates.Columns.Add(treeColumnInterval);
            this.tvTimeTemplates.Columns.Add(treeColumnStartTime);
            this.tvTimeTemplates.Columns.Add(treeColumnEndTime);
            this.tvTimeTemplates.Cursor = System.Windows.Forms.Cursors.Default;
            this.tvTimeTemplates.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvTimeTemplates.DragDropMarkColor = System.Drawing.Color.Black;
            this.tvTimeTemplates.FullRowSelect = true;
            this.tvTimeTemplates.LineColor = System.Drawing.SystemColors.ControlDark;
            this.tvTimeTemplates.Location = new System.Drawing.Point(0, 0);
            this.tvTimeTemplates.Model = null;
            this.tvTimeTemplates.Name = "tvTimeTemplates";
            this.tvTimeTemplates.NodeControls.Add(this.nodeCheckBox);
            this.tvTimeTemplates.NodeControls.Add(this.nodeTextBoxName);
            this.tvTimeTemplates.NodeControls.Add(this.nodeTextBoxInterval);
            this.tvTimeTemplates.NodeControls.Add(this.nodeTextBoxStartTime);
            this.tvTimeTemplates.NodeControls.Add(this.nodeTextBoxEndTime);
            this.tvTimeTemplates.SelectedNode = null;
            this.tvTimeTemplates.SelectionMode = DalleZo.Windows.Forms.Utility.Tree.TreeSelectionMode.Multi;
            this.tvTimeTemplates.Size = new System.Drawing.Size(545, 185);
            this.tvTimeTemplates.TabIndex = 0;
            this.tvTimeTemplates.Text = "treeViewAdv1";
            this.tvTimeTemplates.UseColumns = true;
            // 
            // nodeCheckBox
            // 
            this.nodeCheckBox.DataPropertyName = "ShouldExport";
            // 
            // nodeTextBoxName
            // 
            this.nodeTextBoxName.DataPropertyName = "Name";
            // 
            // nodeTextBoxInterval
            // 
            this.nodeTextBoxInterval.Column = 1;
            this.nodeTextBoxInterval.DataPropertyName = "Interval";
            // 
            // nodeTextBoxStartTime
            // 
            this.nodeTextBoxStartTime.Column = 2;
            this.nodeTextBoxStartTime.DataPropertyName = "StartTime";
            // 
            // nodeTextBoxEndTime
            // 
            this.nodeTextBoxEndTime.Column = 3;
            this.nodeTextBoxEndTime.DataPropertyName = "EndTime";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnUncheckAll);
            this.panel1.Controls.Add(this.btnCheckAll);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(545, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(100, 185);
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
            this.panel2.Controls.Add(this.tvTimeTemplates);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(545, 185);
            this.panel2.TabIndex = 2;
            // 
            // TimeTemplatesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Name = "TimeTemplatesControl";
            this.Size = new System.Drawing.Size(645, 185);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private DalleZo.Windows.Forms.Utility.Tree.TreeViewAdv tvTimeTemplates;
        private DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeCheckBox nodeCheckBox;
        private DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox nodeTextBoxName;
        private DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox nodeTextBoxInterval;
        private DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox nodeTextBoxStartTime;
        private DalleZo.Windows.Forms.Utility.Tree.NodeControls.NodeTextBox nodeTextBoxEndTime;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnUncheckAll;
        private System.Windows.Forms.Button btnCheckAll;
    }
}
