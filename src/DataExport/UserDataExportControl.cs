/*
 * Lets the user pick which of three kinds of user data to export: expression shortcuts, external
 * data symbols and time templates. It then hands each kind on as objects or XML. The parent fills
 * each child list control through the setters, which also check or uncheck and enable or disable
 * that kind's export checkbox, depending on whether any items came in. The Use Filter checkbox
 * enables the tab pages and pushes one Filter flag into all three children. Callers read the
 * IsExport flags and the XML or object getters separately.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.ExtDataKitSuite;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DataExport
{
	/// <summary>
	/// Hosts three export kinds. Each has a checkbox that enables its list control, and one filter
	/// checkbox enables all three tab pages.
	/// </summary>
	public class UserDataExportControl : UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox cbExportExpressionShortcuts;
		private ExpressionShortcutsControl expressionShortcutsExportControl;
		private System.Windows.Forms.CheckBox cbExportExternalDataConfig;
		private System.Windows.Forms.CheckBox cbExportTimeTemplates;
		private ExternalDataConfigurationControl externalDataConfigurationExportControl;
		private TimeTemplatesControl timeTemplatesExportControl;
		private System.Windows.Forms.GroupBox gbExport;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabPageExpressionShortcuts;
		private System.Windows.Forms.TabPage tabPageExternalData;
		private System.Windows.Forms.TabPage tabPageTimeTemplates;
		private System.Windows.Forms.CheckBox cbFilterData;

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
		/// All three child controls start with Filter false, which matches myFilter's default, so
		/// their getters return every item until Use Filter is ticked.
		/// </summary>
		private void InitializeComponent()
		{
			this.cbExportExpressionShortcuts = new System.Windows.Forms.CheckBox();
			this.cbExportExternalDataConfig = new System.Windows.Forms.CheckBox();
			this.cbExportTimeTemplates = new System.Windows.Forms.CheckBox();
			this.gbExport = new System.Windows.Forms.GroupBox();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPageExpressionShortcuts = new System.Windows.Forms.TabPage();
			this.expressionShortcutsExportControl = new ExpressionShortcutsControl();
			this.tabPageExternalData = new System.Windows.Forms.TabPage();
			this.externalDataConfigurationExportControl = new ExternalDataConfigurationControl();
			this.tabPageTimeTemplates = new System.Windows.Forms.TabPage();
			this.timeTemplatesExportControl = new TimeTemplatesControl();
			this.cbFilterData = new System.Windows.Forms.CheckBox();
			this.gbExport.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.tabPageExpressionShortcuts.SuspendLayout();
			this.tabPageExternalData.SuspendLayout();
			this.tabPageTimeTemplates.SuspendLayout();
			this.SuspendLayout();
			// 
			// cbExportExpressionShortcuts
			// 
			this.cbExportExpressionShortcuts.AutoSize = true;
			this.cbExportExpressionShortcuts.Location = new System.Drawing.Point(6, 19);
			this.cbExportExpressionShortcuts.Name = "cbExportExpressionShortcuts";
			this.cbExportExpressionShortcuts.Size = new System.Drawing.Size(158, 17);
			this.cbExportExpressionShortcuts.TabIndex = 0;
			this.cbExportExpressionShortcuts.Text = "Export Expression Shortcuts";
			this.cbExportExpressionShortcuts.UseVisualStyleBackColor = true;
			this.cbExportExpressionShortcuts.CheckedChanged += new System.EventHandler(this.cbExportExpressionShortcuts_CheckedChanged);
			// 
			// cbExportExternalDataConfig
			// 
			this.cbExportExternalDataConfig.AutoSize = true;
			this.cbExportExternalDataConfig.Location = new System.Drawing.Point(6, 42);
			this.cbExportExternalDataConfig.Name = "cbExportExternalDataConfig";
			this.cbExportExternalDataConfig.Size = new System.Drawing.Size(156, 17);
			this.cbExportExternalDataConfig.TabIndex = 0;
			this.cbExportExternalDataConfig.Text = "Export External Data Config";
			this.cbExportExternalDataConfig.UseVisualStyleBackColor = true;
			this.cbExportExternalDataConfig.CheckedChanged += new System.EventHandler(this.cbExportExternalDataConfig_CheckedChanged);
			// 
			// cbExportTimeTemplates
			// 
			this.cbExportTimeTemplates.AutoSize = true;
			this.cbExportTimeTemplates.Location = new System.Drawing.Point(6, 65);
			this.cbExportTimeTemplates.Name = "cbExportTimeTemplates";
			this.cbExportTimeTemplates.Size = new System.Drawing.Size(134, 17);
			this.cbExportTimeTemplates.TabIndex = 0;
			this.cbExportTimeTemplates.Text = "Export Time Templates";
			this.cbExportTimeTemplates.UseVisualStyleBackColor = true;
			this.cbExportTimeTemplates.CheckedChanged += new System.EventHandler(this.cbExportTimeTemplates_CheckedChanged);
			// 
			// gbExport
			// 
			this.gbExport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.gbExport.Controls.Add(this.cbExportExpressionShortcuts);
			this.gbExport.Controls.Add(this.cbExportTimeTemplates);
			this.gbExport.Controls.Add(this.cbExportExternalDataConfig);
			this.gbExport.Location = new System.Drawing.Point(3, 3);
			this.gbExport.Name = "gbExport";
			this.gbExport.Size = new System.Drawing.Size(677, 93);
			this.gbExport.TabIndex = 3;
			this.gbExport.TabStop = false;
			this.gbExport.Text = "Export";
			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl.Controls.Add(this.tabPageExpressionShortcuts);
			this.tabControl.Controls.Add(this.tabPageExternalData);
			this.tabControl.Controls.Add(this.tabPageTimeTemplates);
			this.tabControl.Location = new System.Drawing.Point(3, 129);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(678, 524);
			this.tabControl.TabIndex = 4;
			// 
			// tabPageExpressionShortcuts
			// 
			this.tabPageExpressionShortcuts.Controls.Add(this.expressionShortcutsExportControl);
			this.tabPageExpressionShortcuts.Location = new System.Drawing.Point(4, 22);
			this.tabPageExpressionShortcuts.Name = "tabPageExpressionShortcuts";
			this.tabPageExpressionShortcuts.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageExpressionShortcuts.Size = new System.Drawing.Size(670, 498);
			this.tabPageExpressionShortcuts.TabIndex = 0;
			this.tabPageExpressionShortcuts.Text = "Expression Shortcuts";
			this.tabPageExpressionShortcuts.UseVisualStyleBackColor = true;
			// 
			// expressionShortcutsExportControl
			// 
			this.expressionShortcutsExportControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.expressionShortcutsExportControl.Filter = false;
			this.expressionShortcutsExportControl.Location = new System.Drawing.Point(3, 3);
			this.expressionShortcutsExportControl.Name = "expressionShortcutsExportControl";
			this.expressionShortcutsExportControl.Size = new System.Drawing.Size(664, 492);
			this.expressionShortcutsExportControl.TabIndex = 1;
			// 
			// tabPageExternalData
			// 
			this.tabPageExternalData.Controls.Add(this.externalDataConfigurationExportControl);
			this.tabPageExternalData.Location = new System.Drawing.Point(4, 22);
			this.tabPageExternalData.Name = "tabPageExternalData";
			this.tabPageExternalData.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageExternalData.Size = new System.Drawing.Size(670, 498);
			this.tabPageExternalData.TabIndex = 1;
			this.tabPageExternalData.Text = "External Data";
			this.tabPageExternalData.UseVisualStyleBackColor = true;
			// 
			// externalDataConfigurationExportControl
			// 
			this.externalDataConfigurationExportControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.externalDataConfigurationExportControl.Filter = false;
			this.externalDataConfigurationExportControl.Location = new System.Drawing.Point(3, 3);
			this.externalDataConfigurationExportControl.Name = "externalDataConfigurationExportControl";
			this.externalDataConfigurationExportControl.Size = new System.Drawing.Size(664, 492);
			this.externalDataConfigurationExportControl.TabIndex = 1;
			// 
			// tabPageTimeTemplates
			// 
			this.tabPageTimeTemplates.Controls.Add(this.timeTemplatesExportControl);
			this.tabPageTimeTemplates.Location = new System.Drawing.Point(4, 22);
			this.tabPageTimeTemplates.Name = "tabPageTimeTemplates";
			this.tabPageTimeTemplates.Padding = new System.Windows.Forms.Padding(3);
			this.tabPageTimeTemplates.Size = new System.Drawing.Size(670, 498);
			this.tabPageTimeTemplates.TabIndex = 2;
			this.tabPageTimeTemplates.Text = "Time Templates";
			this.tabPageTimeTemplates.UseVisualStyleBackColor = true;
			// 
			// timeTemplatesExportControl
			// 
			this.timeTemplatesExportControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.timeTemplatesExportControl.Filter = false;
			this.timeTemplatesExportControl.Location = new System.Drawing.Point(3, 3);
			this.timeTemplatesExportControl.Name = "timeTemplatesExportControl";
			this.timeTemplatesExportControl.Size = new System.Drawing.Size(664, 492);
			this.timeTemplatesExportControl.TabIndex = 1;
			// 
			// cbFilterData
			// 
			this.cbFilterData.AutoSize = true;
			this.cbFilterData.Location = new System.Drawing.Point(9, 106);
			this.cbFilterData.Name = "cbFilterData";
			this.cbFilterData.Size = new System.Drawing.Size(70, 17);
			this.cbFilterData.TabIndex = 5;
			this.cbFilterData.Text = "Use Filter";
			this.cbFilterData.UseVisualStyleBackColor = true;
			this.cbFilterData.CheckedChanged += new System.EventHandler(this.cbFilterData_CheckedChanged);
			// 
			// UserDataExportControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.cbFilterData);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.gbExport);
			this.Name = "UserDataExportControl";
			this.Size = new System.Drawing.Size(688, 658);
			this.gbExport.ResumeLayout(false);
			this.gbExport.PerformLayout();
			this.tabControl.ResumeLayout(false);
			this.tabPageExpressionShortcuts.ResumeLayout(false);
			this.tabPageExternalData.ResumeLayout(false);
			this.tabPageTimeTemplates.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

        /// <summary>
        /// The parameter order is external data, expression shortcuts, then time templates. This
        /// differs from the order of the checkboxes on screen.
        /// </summary>
        public void SetCheckStates(bool externalData, bool expressionShortcuts, bool timeTemplates)
		{
			// Each assignment that changes a checkbox fires its CheckedChanged handler, which
			// enables or disables the matching list control.
			this.cbExportExpressionShortcuts.Checked = expressionShortcuts;
			this.cbExportExternalDataConfig.Checked = externalData;
			this.cbExportTimeTemplates.Checked = timeTemplates;
		}

        /// <summary>
        /// Backing field for Filter. It starts false, like the children's Filter values set in
        /// InitializeComponent.
        /// </summary>
        private bool myFilter;
        public bool Filter
        {
            get { return myFilter; }
            set
            {
                // The same flag goes to all three list controls. Each one uses it to decide
                // whether its getters return only ticked items or every item.
                this.myFilter = this.expressionShortcutsExportControl.Filter = this.externalDataConfigurationExportControl.Filter = this.timeTemplatesExportControl.Filter = value;
            }
        }

		public UserDataExportControl()
		{
			InitializeComponent();
			// This must run after InitializeComponent, because it uses the controls created there.
			InitializeCheckBoxes();
			// The filter checkbox starts unchecked, so the tab pages start disabled.
			this.tabPageExpressionShortcuts.Enabled = this.tabPageExternalData.Enabled = this.tabPageTimeTemplates.Enabled = this.cbFilterData.Checked;
		}

		/// <summary>
		/// All three kinds start selected with their list controls enabled. A later data setter
		/// that receives no items unchecks and disables that kind.
		/// </summary>
		private void InitializeCheckBoxes()
		{
			cbExportExpressionShortcuts.Checked = true;
			cbExportExternalDataConfig.Checked = true;
			cbExportTimeTemplates.Checked = true;
			expressionShortcutsExportControl.Enabled = cbExportExpressionShortcuts.Checked;
			externalDataConfigurationExportControl.Enabled = cbExportExternalDataConfig.Checked;
			timeTemplatesExportControl.Enabled = cbExportTimeTemplates.Checked;
		}

		/// <summary>
		/// A kind's checkbox only controls whether its list control can be used. It does not change
		/// what the getters return.
		/// </summary>
		private void cbExportExpressionShortcuts_CheckedChanged(object sender, EventArgs e)
		{
			expressionShortcutsExportControl.Enabled = cbExportExpressionShortcuts.Checked;
		}

		private void cbExportExternalDataConfig_CheckedChanged(object sender, EventArgs e)
		{
			externalDataConfigurationExportControl.Enabled = cbExportExternalDataConfig.Checked;
		}

		private void cbExportTimeTemplates_CheckedChanged(object sender, EventArgs e)
		{
			timeTemplatesExportControl.Enabled = cbExportTimeTemplates.Checked;
		}

		/// <summary>
		/// Reads the checkbox at call time, so it reflects the latest change from the user, from
		/// SetCheckStates or from the TimeTemplates setter.
		/// </summary>
		public bool IsExportTimeTemplates { get { return cbExportTimeTemplates.Checked; } }

	    public string TimeTemplatesXml
	    {
			get
			{
				// The child control applies its own Filter. This getter does not look at
				// IsExportTimeTemplates, so callers must check that flag themselves.
				return timeTemplatesExportControl.TimeTemplates.Xml;
			}
		}

		public IEnumerable<TimeTemplate> TimeTemplates
		{
			get
			{
				// OfType keeps only the TimeTemplate entries from the child's collection.
				return this.timeTemplatesExportControl.TimeTemplates.OfType<TimeTemplate>();
			}

			set
			{
				// An empty set unchecks and disables the checkbox, so that kind cannot be opted
				// into. A non-empty set checks and enables it. Count() enumerates the sequence
				// once, and SetData enumerates it again. A null value throws here.
				this.cbExportTimeTemplates.Checked = this.cbExportTimeTemplates.Enabled =  value.Count() != 0;
				timeTemplatesExportControl.SetData(value);
			}
		}
		
		public bool IsExportExternalData { get { return cbExportExternalDataConfig.Checked; } }

		public string ExternalDataXml
		{
			get
			{
				IEnumerable<ExtDataSymbolBase> eds = this.externalDataConfigurationExportControl.ExternalDataSymbols;
				// Serialises whatever the child returns, which is the ticked symbols only when
				// Filter is set. This getter does not look at IsExportExternalData.
				return ExternalDataSymbolSerializer.GetXml(eds);
			}
		}

		public IEnumerable<ExtDataSymbolBase> ExternalDataSymbols
		{
			get
			{
				return this.externalDataConfigurationExportControl.ExternalDataSymbols;
			}

			// Same rule as the TimeTemplates setter. For example, three symbols check and enable
			// the box, while zero symbols uncheck and disable it.
			set
			{
				this.cbExportExternalDataConfig.Checked = this.cbExportExternalDataConfig.Enabled =  value.Count() != 0;
				externalDataConfigurationExportControl.SetData(value);
			}
		}

		public bool IsExportExpressionShortcuts { get { return cbExportExpressionShortcuts.Checked; } }

		/// <summary>
		/// Goes through the child's ExpressionShortcuts getter, so with Filter on only ticked
		/// records are serialised. IsExportExpressionShortcuts is not consulted.
		/// </summary>
		public string ExpressionShortcutsXml
		{
			get
			{
				return expressionShortcutsExportControl.ExpressionShortcuts.Xml;
			}
		}

		/// <summary>
		/// Returns the SortedRecords of a set built fresh by the child on this read.
		/// </summary>
		public IEnumerable<MacroRecord> ExpressionShortcuts
		{
			get
			{
				return this.expressionShortcutsExportControl.ExpressionShortcuts.SortedRecords;
			}

			set
			{
				// Same empty or non-empty rule as the other two setters.
				this.cbExportExpressionShortcuts.Checked = this.cbExportExpressionShortcuts.Enabled =  value.Count() != 0;
				expressionShortcutsExportControl.SetData(value);
			}
		}

		private void cbFilterData_CheckedChanged(object sender, EventArgs e)
		{
            // Enabling the pages lets the user tick individual items.
            this.tabPageExpressionShortcuts.Enabled = this.tabPageExternalData.Enabled = this.tabPageTimeTemplates.Enabled = this.cbFilterData.Checked;
            // The pages and Filter both follow the same checkbox value. Unticking it disables item
            // choice and makes every child getter return all items again.
            this.Filter = this.cbFilterData.Checked;
		}
	}
}
