/*
 * Modal dialog for naming a news filter: it shows the filter's readable description read-only and
 * has a check box, checked by default, for opening a new page. The constructor fills the name box
 * from the passed NewsFilterInfo and remembers that starting name. OnOK validates when OK is
 * pressed, since the OK button already carries DialogResult.OK. Setting DialogResult to None
 * cancels that close and keeps the dialog open. After the dialog closes, callers read FilterInfo
 * and CreateANewTabAndApply.
 */
using DalleZo.Avalanche.Utility.News;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Avalanche.Application.News {
  public class AddFilterDialog : Form {
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Button myOKButton;
    private System.Windows.Forms.Button myCancelButton;

    private NewsFilterInfo myNewsFilterInfo;
    private string myInitialName;
    private NewsFilterList myNewsFilters;
    private System.Windows.Forms.TextBox txtName;
    private System.Windows.Forms.TextBox txtDescription;
    private System.Windows.Forms.CheckBox chkOpenInTab;


    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public AddFilterDialog(string title, NewsFilterInfo filterInfo, NewsFilterList newsFilters) {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();

      myNewsFilterInfo = filterInfo;
      // The name shown at open is kept so OnOK can tell whether the user changed it.
      myInitialName = txtName.Text = myNewsFilterInfo.Name;
      txtDescription.Text = myNewsFilterInfo.Filter.ToReadableString();
      this.Text = title;
      myNewsFilters = newsFilters;
    }

    public NewsFilterInfo FilterInfo {
      get {
        return myNewsFilterInfo;
      }
    }

    public bool CreateANewTabAndApply {
      get {
        return chkOpenInTab.Checked;
      }
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        GC.SuppressFinalize(this);
      }

      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.txtName = new System.Windows.Forms.TextBox();
      this.txtDescription = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.myOKButton = new System.Windows.Forms.Button();
      this.myCancelButton = new System.Windows.Forms.Button();
      this.chkOpenInTab = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // txtName
      // 
      this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.txtName.Location = new System.Drawing.Point(8, 24);
      this.txtName.MaxLength = 50;
      this.txtName.Name = "txtName";
      this.txtName.Size = new System.Drawing.Size(392, 20);
      this.txtName.TabIndex = 0;
      this.txtName.Text = "";
      // 
      // txtDescription
      // 
      this.txtDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.txtDescription.Location = new System.Drawing.Point(8, 72);
      this.txtDescription.Multiline = true;
      this.txtDescription.Name = "txtDescription";
      this.txtDescription.ReadOnly = true;
      this.txtDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.txtDescription.Size = new System.Drawing.Size(392, 96);
      this.txtDescription.TabIndex = 7;
      this.txtDescription.Text = "";
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(16, 8);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(40, 16);
      this.label1.TabIndex = 8;
      this.label1.Text = "Name";
      // 
      // label2
      // 
      this.label2.Location = new System.Drawing.Point(16, 56);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(72, 16);
      this.label2.TabIndex = 8;
      this.label2.Text = "Description";
      // 
      // myOKButton
      // 
      this.myOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.myOKButton.Location = new System.Drawing.Point(216, 176);
      this.myOKButton.Name = "myOKButton";
      this.myOKButton.Size = new System.Drawing.Size(88, 24);
      this.myOKButton.TabIndex = 10;
      this.myOKButton.Text = "&OK";
      this.myOKButton.Click += new System.EventHandler(this.OnOK);
      // 
      // myCancelButton
      // 
      this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.myCancelButton.Location = new System.Drawing.Point(312, 176);
      this.myCancelButton.Name = "myCancelButton";
      this.myCancelButton.Size = new System.Drawing.Size(88, 24);
      this.myCancelButton.TabIndex = 9;
      this.myCancelButton.Text = "&Cancel";
      // 
      // chkOpenInTab
      // 
      this.chkOpenInTab.Checked = true;
      this.chkOpenInTab.CheckState = System.Windows.Forms.CheckState.Checked;
      this.chkOpenInTab.Location = new System.Drawing.Point(8, 180);
      this.chkOpenInTab.Name = "chkOpenInTab";
      this.chkOpenInTab.Size = new System.Drawing.Size(192, 16);
      this.chkOpenInTab.TabIndex = 11;
      this.chkOpenInTab.Text = "Create a new page and apply";
      // 
      // AddFilterDialog
      // 
      this.AcceptButton = this.myOKButton;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.myCancelButton;
      this.ClientSize = new System.Drawing.Size(410, 208);
      this.Controls.Add(this.chkOpenInTab);
      this.Controls.Add(this.myOKButton);
      this.Controls.Add(this.myCancelButton);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.txtDescription);
      this.Controls.Add(this.txtName);
      this.Controls.Add(this.label2);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "AddFilterDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.ResumeLayout(false);

    }
    #endregion

    private void OnOK(object sender, System.EventArgs e) {
      string filterName = txtName.Text;
      // An empty name sets DialogResult to None, so pressing OK does nothing and the dialog stays
      // open.
      if (filterName.Length > 0) {
        // An unchanged name skips the duplicate scan and closes with OK. The comparison is
        // case-sensitive, so changing only the letter case counts as a new name.
        if (!filterName.Equals(myInitialName)) {
          myNewsFilterInfo.Name = filterName;
          foreach (NewsFilterInfo newsFilter in myNewsFilters.Filters) {
            if (newsFilter.Name.Equals(filterName)) {
              // Yes removes the existing filter with that name and returns, so the OK close goes
              // ahead. No sets None so the user can pick another name. Returning straight after
              // Remove also leaves the loop.
              if (MessageBox.Show(this, "Filter \"" + filterName + "\" already exists. Do you want to overwrite it?", AvalancheResources.CompanyInfo.FullProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
                myNewsFilters.Remove(newsFilter);
                return;
              } else {
                DialogResult = DialogResult.None;
                return;
              }
            }
          }
        }
      } else {
        DialogResult = DialogResult.None;
      }
    }
  }
}
