namespace DataExport
{
	partial class UserDataImportControl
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
		    this.cbImportExpressionShortcuts = new System.Windows.Forms.CheckBox();
            this.cbImportTimeTemplates = new System.Windows.Forms.CheckBox();
            this.cbImportExternalDataConfig = new System.Windows.Forms.CheckBox();
            this.tbPath = new System.Windows.Forms.TextBox();
            this.btnChange = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cbImportExpressionShortcuts
            // 
            this.cbImportExpressionShortcuts.AutoSize = true;
            this.cbImportExpressionShortcuts.Checked = true;
            this.cbImportExpressionShortcuts.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbImportExpressionShortcuts.Location = new System.Drawing.Point(14, 47);
            this.cbImportExpressionShortcuts.Name = "cbImportExpressionShortcuts";
            this.cbImportExpressionShortcuts.Size = new System.Drawing.Size(157, 17);
            this.cbImportExpressionShortcuts.TabIndex = 3;
            this.cbImportExpressionShortcuts.Text = "Import Expression Shortcuts";
            this.cbImportExpressionShortcuts.UseVisualStyleBackColor = true;
            this.cbImportExpressionShortcuts.CheckedChanged += new System.EventHandler(this.cbImportExpressionShortcuts_CheckedChanged);
            // 
            // cbImportTimeTemplates
            // 
            this.cbImportTimeTemplates.AutoSize = true;
            this.cbImportTimeTemplates.Checked = true;
            this.cbImportTimeTemplates.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbImportTimeTemplates.Location = new System.Drawing.Point(14, 93);
            this.cbImportTimeTemplates.Name = "cbImportTimeTemplates";
            this.cbImportTimeTemplates.Size = new System.Drawing.Size(133, 17);
            this.cbImportTimeTemplates.TabIndex = 2;
            this.cbImportTimeTemplates.Text = "Import Time Templates";
            this.cbImportTimeTemplates.UseVisualStyleBackColor = true;
            this.cbImportTimeTemplates.CheckedChanged += new System.EventHandler(this.cbImportTimeTemplates_CheckedChanged);
            // 
            // cbImportExternalDataConfig
            // 
            this.cbImportExternalDataConfig.AutoSize = true;
            this.cbImportExternalDataConfig.Checked = true;
            this.cbImportExternalDataConfig.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbImportExternalDataConfig.Location = new System.Drawing.Point(14, 70);
            this.cbImportExternalDataConfig.Name = "cbImportExternalDataConfig";
            this.cbImportExternalDataConfig.Size = new System.Drawing.Size(155, 17);
            this.cbImportExternalDataConfig.TabIndex = 1;
            this.cbImportExternalDataConfig.Text = "Import External Data Config";
            this.cbImportExternalDataConfig.UseVisualStyleBackColor = true;
            this.cbImportExternalDataConfig.CheckedChanged += new System.EventHandler(this.cbImportExternalDataConfig_CheckedChanged);
            // 
            // tbPath
            // 
            this.tbPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbPath.Location = new System.Drawing.Point(14, 12);
            this.tbPath.Name = "tbPath";
            this.tbPath.ReadOnly = true;
            this.tbPath.Size = new System.Drawing.Size(152, 20);
            this.tbPath.TabIndex = 4;
            // 
            // btnChange
            // 
            this.btnChange.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right))); 
            this.btnChange.Location = new System.Drawing.Point(173, 10);
            this.btnChange.Name = "btnChange";
            this.btnChange.Size = new System.Drawing.Size(75, 23);
            this.btnChange.TabIndex = 5;
            this.btnChange.Text = "Change...";
            this.btnChange.UseVisualStyleBackColor = true;
            this.btnChange.Click += new System.EventHandler(this.btnChange_Click);
            // 
            // UserDataImportControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnChange);
            this.Controls.Add(this.tbPath);
            this.Controls.Add(this.cbImportExpressionShortcuts);
            this.Controls.Add(this.cbImportTimeTemplates);
            this.Controls.Add(this.cbImportExternalDataConfig);
            this.Name = "UserDataImportControl";
            this.Size = new System.Drawing.Size(259, 123);
            this.ResumeLayout(false);
            this.PerformLayout();
		}

        private System.Windows.Forms.CheckBox cbImportExpressionShortcuts;
		private System.Windows.Forms.CheckBox cbImportTimeTemplates;
		private System.Windows.Forms.CheckBox cbImportExternalDataConfig;
		private System.Windows.Forms.TextBox tbPath;
		private System.Windows.Forms.Button btnChange;
	    #endregion
	}
}
