/*
 * Modal form that gathers a name and an optional placeholder symbol for saving the current chart
 * as a template. The constructor lists the existing template names and proposes the first unused
 * default name. It then walks every layer object in the chart's panes to offer their symbols. The
 * Save click rejects an empty name and asks before reusing an existing one, and the choices are
 * exposed through TemplateName and PlaceholderSymbolName.
 */
#region Using directives

using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;

#endregion

namespace Avalanche.Application.Charts
{
	public class SaveAsTemplateDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ComboBox mycbTemplateName;
		private System.Windows.Forms.ComboBox mycbSymbols;
		private System.Windows.Forms.Button mybtnSave;
		private System.Windows.Forms.Button mybtnCancel;
		private System.Windows.Forms.Label label1;
		private System.ComponentModel.Container components = null;
		private System.Collections.Hashtable myTemplates = null;
		private ChartWindow myChartWindow = null;
				
		public SaveAsTemplateDialog(System.Collections.Hashtable userTemplates, ChartWindow currentWindow)
		{
			InitializeComponent();
			
			myTemplates = userTemplates;
			myChartWindow = currentWindow;
			ArrayList stored = new ArrayList();
			foreach (string s in myTemplates.Keys)
			{
				mycbTemplateName.Items.Add(s);
				stored.Add(s);
			}
			// Picks the lowest unused number. For example, with keys "User Template 1" and "User
			// Template 2", iIdx climbs to 3 and the box shows "User Template 3".
			int iIdx=1;
			while (stored.Contains("User Template " + iIdx))
				iIdx++;
			mycbTemplateName.Text = "User Template " + iIdx;
			mycbSymbols.Items.Add("<None, complete chart becomes a template>");
			bool placeholderFound = false;
			foreach (Pane p in myChartWindow.Chart.Chart.Panes)
			{
				foreach (Layer l in p.LayerGroup.Layers)
				{
					foreach (LayerObject lo in l.LayerObjects)
					{
						if (lo is ChartDataSourceProvider)
						{
							ChartDataSourceProvider provider;
							provider = (ChartDataSourceProvider)lo;
							if (provider is Symbol && !mycbSymbols.Items.Contains(((Symbol)provider).SymbolName))
								mycbSymbols.Items.Add(((Symbol)provider).SymbolName);
							// One placeholder symbol anywhere replaces the whole list with a
							// single notice entry. The flag then stops all three loops, because
							// the break only leaves the layer-object loop.
							if (provider is Symbol && ((Symbol)provider).IsPlaceholder)
							{
								mycbSymbols.Items.Clear();
								mycbSymbols.Items.Add("<Placeholder already defined>");
								placeholderFound = true;
								break;
							}
						}
					}
					if (placeholderFound)
						break;
				}
				if (placeholderFound)
					break;
			}
			// Two entries means the None entry plus exactly one symbol, which is preselected; with
			// several symbols, or a single entry, index 0 is chosen.
			if (mycbSymbols.Items.Count == 2)
				mycbSymbols.SelectedIndex = 1;
			else
				mycbSymbols.SelectedIndex = 0;
			// A single entry is either the None entry of a chart without symbols or the
			// placeholder notice, so there is nothing to pick.
			if (mycbSymbols.Items.Count == 1)
				mycbSymbols.Enabled = false;
		}

		public string TemplateName
		{
			get
			{
				return mycbTemplateName.Text.Trim();
			}
		}

		public string PlaceholderSymbolName
		{
			get
			{
				// Index 0 always holds the None entry or the placeholder notice, so only a real
				// symbol, cast back to SymbolName, yields a normalized name; otherwise the result
				// is null.
				if (mycbSymbols.SelectedIndex > 0)
					return ((SymbolName)(mycbSymbols.Items[mycbSymbols.SelectedIndex])).Normalized;
				else
					return(null);
			}
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				GC.SuppressFinalize(this);
			}
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mycbTemplateName = new System.Windows.Forms.ComboBox();
			this.mybtnSave = new System.Windows.Forms.Button();
			this.mycbSymbols = new System.Windows.Forms.ComboBox();
			this.mybtnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mycbTemplateName
			// 
			this.mycbTemplateName.Location = new System.Drawing.Point(8, 8);
			this.mycbTemplateName.Name = "mycbTemplateName";
			this.mycbTemplateName.Size = new System.Drawing.Size(424, 21);
			this.mycbTemplateName.TabIndex = 1;
			// 
			// mybtnSave
			// 
			this.mybtnSave.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mybtnSave.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.mybtnSave.Location = new System.Drawing.Point(232, 88);
			this.mybtnSave.Name = "mybtnSave";
			this.mybtnSave.Size = new System.Drawing.Size(96, 24);
			this.mybtnSave.TabIndex = 4;
			this.mybtnSave.Text = "Save";
			this.mybtnSave.Click += new System.EventHandler(this.mybtnSave_Click);
			// 
			// mycbSymbols
			// 
			this.mycbSymbols.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mycbSymbols.Location = new System.Drawing.Point(104, 48);
			this.mycbSymbols.Name = "mycbSymbols";
			this.mycbSymbols.Size = new System.Drawing.Size(328, 21);
			this.mycbSymbols.TabIndex = 2;
			// 
			// mybtnCancel
			// 
			this.mybtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mybtnCancel.Location = new System.Drawing.Point(336, 88);
			this.mybtnCancel.Name = "mybtnCancel";
			this.mybtnCancel.Size = new System.Drawing.Size(96, 24);
			this.mybtnCancel.TabIndex = 5;
			this.mybtnCancel.Text = "Cancel";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 24);
			this.label1.TabIndex = 6;
			this.label1.Text = "Replace Symbol:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// SaveAsTemplateDialog
			// 
			this.AcceptButton = this.mybtnSave;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.mybtnCancel;
			this.ClientSize = new System.Drawing.Size(450, 128);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.mybtnCancel);
			this.Controls.Add(this.mycbSymbols);
			this.Controls.Add(this.mybtnSave);
			this.Controls.Add(this.mycbTemplateName);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SaveAsTemplateDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Save Current Chart As Template";
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// The Save button carries DialogResult.OK, so setting None here is what keeps the form
		/// open when the name is empty or an overwrite is declined.
		/// </summary>
		private void mybtnSave_Click(object sender, System.EventArgs e)
		{
			if (mycbTemplateName.Text.Trim() == "")
			{
				MessageBox.Show(this, "You must provide a template name", "Save Current Chart As Template");
				this.DialogResult = DialogResult.None;
				return;
			}
			foreach (string name in myTemplates.Keys)
			{
				// Compares the trimmed text with each key exactly, so a name that differs only in
				// case or spacing inside counts as new.
				if (mycbTemplateName.Text.Trim() == name)
				{
					if (MessageBox.Show(this, "Would you like to overwrite existing template?", "Save Current Chart As Template", MessageBoxButtons.YesNo) == DialogResult.Yes)
						break;
					else
					{
						this.DialogResult = DialogResult.None;
						return;
					}
				}
			}

			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
