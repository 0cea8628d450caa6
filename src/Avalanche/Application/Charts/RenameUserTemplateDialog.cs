/*
 * Modal dialog that asks for a new name for a user template stored in a Hashtable keyed by name.
 * The constructor lists the existing names and proposes the first free "User Template N" name. The
 * Ok handler checks the trimmed text and keeps the dialog open on an empty name or a refused
 * overwrite. An unchanged name returns Cancel. The dialog never alters the table itself; callers
 * read ChangedName after an OK result.
 */
using System;
using System.Drawing;
using System.Collections;
using DalleZo.Utility;
using DalleZo.Avalanche.Charts;
using System.Windows.Forms;

namespace Avalanche.Application.Charts
{
	/// <summary>
	/// This dialog asks for a new name for an existing user template.
	/// </summary>
   public class RenameUserTemplateDialog : System.Windows.Forms.Form
   {
      #region Private
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.ComboBox mycbTemplates;
      private System.Windows.Forms.Button mybtnOk;
      private System.Windows.Forms.Button mybtnCancel;
      private System.ComponentModel.Container components = null;
      private string myOldName;
      private System.Collections.Hashtable myTemplates;
      #endregion

      #region Creation/Destruction
      public RenameUserTemplateDialog(Hashtable userTemplates, string oldName) : base()
		{
         InitializeComponent();

         myOldName = oldName;
         myTemplates = userTemplates;
         ArrayList tempNames = new ArrayList();
         foreach ( string name in myTemplates.Keys)
         {
            mycbTemplates.Items.Add(name);
            tempNames.Add(name);
         }
         // Finds the smallest N from 1 that is not already a key: with "User Template 1" and "User
         // Template 2" present, count ends at 3.
         int count=1;
         while ( tempNames.Contains("User Template "+count.ToString()))
            count++;

         mycbTemplates.Text = "User Template "+count.ToString();
		}

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         if( disposing )
            GC.SuppressFinalize(this);
         if( disposing && components != null )
         {
            components.Dispose();
         }
         base.Dispose( disposing );
      }
      #endregion

      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.label1 = new System.Windows.Forms.Label();
         this.mycbTemplates = new System.Windows.Forms.ComboBox();
         this.mybtnOk = new System.Windows.Forms.Button();
         this.mybtnCancel = new System.Windows.Forms.Button();
         this.SuspendLayout();
         // 
         // label1
         // 
         this.label1.Location = new System.Drawing.Point(8, 18);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(112, 16);
         this.label1.TabIndex = 0;
         this.label1.Text = "New template name:";
         this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
         // 
         // mycbTemplates
         // 
         this.mycbTemplates.Location = new System.Drawing.Point(128, 16);
         this.mycbTemplates.Name = "mycbTemplates";
         this.mycbTemplates.Size = new System.Drawing.Size(360, 21);
         this.mycbTemplates.TabIndex = 1;
         // 
         // mybtnOk
         // 
         this.mybtnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.mybtnOk.Location = new System.Drawing.Point(288, 48);
         this.mybtnOk.Name = "mybtnOk";
         this.mybtnOk.Size = new System.Drawing.Size(96, 24);
         this.mybtnOk.TabIndex = 6;
         this.mybtnOk.Text = "Ok";
         this.mybtnOk.Click += new System.EventHandler(this.mybtnOk_Click);
         // 
         // mybtnCancel
         // 
         this.mybtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.mybtnCancel.Location = new System.Drawing.Point(392, 48);
         this.mybtnCancel.Name = "mybtnCancel";
         this.mybtnCancel.Size = new System.Drawing.Size(96, 24);
         this.mybtnCancel.TabIndex = 7;
         this.mybtnCancel.Text = "Cancel";
         // 
         // RenameUserTemplateDialog
         // 
         this.AcceptButton = this.mybtnOk;
         this.CancelButton = this.mybtnCancel;
         this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
         this.ClientSize = new System.Drawing.Size(498, 88);
         this.Controls.Add(this.mybtnCancel);
         this.Controls.Add(this.mybtnOk);
         this.Controls.Add(this.mycbTemplates);
         this.Controls.Add(this.label1);
         this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "RenameUserTemplateDialog";
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Rename Template";
         this.ResumeLayout(false);

      }
      #endregion

      #region Form Event Handling
      private void mybtnOk_Click(object sender, System.EventArgs e)
      {
         string text = mycbTemplates.Text.Trim();
         if ( text == "")
         {
            MessageBox.Show ( this, "You must enter a name", "Rename Template");
            // Resetting DialogResult to None keeps the form open, because the Ok button's own OK
            // result would otherwise close it.
            this.DialogResult = DialogResult.None;
            return;
         }

         // The comparison uses trimmed text and is case-sensitive, so " Old " matches "Old" but
         // "old" does not.
         if ( text == myOldName )
         {
            this.DialogResult = DialogResult.Cancel;
            return;
         }

         foreach ( string temp in myTemplates.Keys)
         {
            if ( text == temp )
            {
               // The user only confirms the overwrite here; the existing entry is not removed by
               // this dialog.
               if ( MessageBox.Show ( this, "Would you like to overwrite existing template?", "Rename Template", MessageBoxButtons.YesNo ) == DialogResult.Yes)
               {
                  break;
               }
               else
               {
                  this.DialogResult = DialogResult.None;
                  return;
               }
            }
         }
         this.DialogResult = DialogResult.OK;
         Close();
      }
      #endregion

      #region Public Properties
      /// <summary>
      /// Trimmed the same way as in the Ok handler, so callers get the exact name that was
      /// validated.
      /// </summary>
      public string ChangedName { get { return mycbTemplates.Text.Trim(); } }
      #endregion
   }
}
