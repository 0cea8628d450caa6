/*
 * Modal dialog for browsing, renaming, deleting and saving user chart templates held in a shared
 * Hashtable keyed by name. A sorted drop-down list mirrors the table's keys, and selecting an
 * entry shows that template's preview image. Rename and delete run as actions through the undo
 * buffer, and the list is then patched by hand to match. Save Current hands off to the chart
 * window and then rebuilds the list from the table. The dialog reads the table but never writes to
 * it directly.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using DalleZo.Avalanche.Charts;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace Avalanche.Application.Charts
{
	/// <summary>
	/// This dialog handles the management of the user templates 
	/// (edit, delete and create)
	/// </summary>
	public class TemplatesManagerDialog : System.Windows.Forms.Form
	{
      private System.Windows.Forms.ComboBox mycbTemplateName;
      private System.Windows.Forms.Button mybtnRename;
      private System.Windows.Forms.Button mybtnClose;
      private System.ComponentModel.Container components = null;
      private System.Windows.Forms.PictureBox mypbPreview;
      private System.Windows.Forms.Button mybtnSaveCurrent;
      private System.Windows.Forms.Panel panel1;
      /// <summary>
      /// Same table object the caller passed in; values are expected to be UserTemplate instances.
      /// </summary>
      private System.Collections.Hashtable myTemplates = null;
      private ChartWindow myChartWindow;
      private System.Windows.Forms.Button mybtnDelete;

      public TemplatesManagerDialog(System.Collections.Hashtable userTemplates, ChartWindow currentWindow) : base()
		{
         InitializeComponent();
         myTemplates = userTemplates;
         myChartWindow = currentWindow;
         foreach ( string s in myTemplates.Keys)
            mycbTemplateName.Items.Add(s);

         // Moving the selection from -1 to 0 raises SelectedIndexChanged, which loads the first
         // preview; because the list is sorted, this is the first name in sort order.
         if ( myTemplates.Count > 0 )
            mycbTemplateName.SelectedIndex = 0;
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

      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.mycbTemplateName = new System.Windows.Forms.ComboBox();
         this.mybtnDelete = new System.Windows.Forms.Button();
         this.mybtnRename = new System.Windows.Forms.Button();
         this.mybtnClose = new System.Windows.Forms.Button();
         this.mypbPreview = new System.Windows.Forms.PictureBox();
         this.mybtnSaveCurrent = new System.Windows.Forms.Button();
         this.panel1 = new System.Windows.Forms.Panel();
         this.SuspendLayout();
         // 
         // mycbTemplateName
         // 
         this.mycbTemplateName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.mycbTemplateName.Location = new System.Drawing.Point(8, 8);
         this.mycbTemplateName.Name = "mycbTemplateName";
         this.mycbTemplateName.Size = new System.Drawing.Size(360, 21);
         this.mycbTemplateName.Sorted = true;
         this.mycbTemplateName.TabIndex = 1;
         this.mycbTemplateName.SelectedIndexChanged += new System.EventHandler(this.mycbTemplateName_SelectedIndexChanged);
         // 
         // mybtnDelete
         // 
         this.mybtnDelete.Location = new System.Drawing.Point(272, 40);
         this.mybtnDelete.Name = "mybtnDelete";
         this.mybtnDelete.Size = new System.Drawing.Size(96, 24);
         this.mybtnDelete.TabIndex = 3;
         this.mybtnDelete.Text = "Delete";
         this.mybtnDelete.Click += new System.EventHandler(this.mybtnDelete_Click);
         // 
         // mybtnRename
         // 
         this.mybtnRename.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
         this.mybtnRename.Location = new System.Drawing.Point(168, 40);
         this.mybtnRename.Name = "mybtnRename";
         this.mybtnRename.Size = new System.Drawing.Size(96, 24);
         this.mybtnRename.TabIndex = 2;
         this.mybtnRename.Text = "Rename";
         this.mybtnRename.Click += new System.EventHandler(this.mybtnRename_Click);
         // 
         // mybtnClose
         // 
         this.mybtnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.mybtnClose.Location = new System.Drawing.Point(272, 160);
         this.mybtnClose.Name = "mybtnClose";
         this.mybtnClose.Size = new System.Drawing.Size(96, 24);
         this.mybtnClose.TabIndex = 5;
         this.mybtnClose.Text = "Close";
         // 
         // mypbPreview
         // 
         this.mypbPreview.Location = new System.Drawing.Point(16, 48);
         this.mypbPreview.Name = "mypbPreview";
         this.mypbPreview.Size = new System.Drawing.Size(128, 128);
         this.mypbPreview.TabIndex = 28;
         this.mypbPreview.TabStop = false;
         // 
         // mybtnSaveCurrent
         // 
         this.mybtnSaveCurrent.Location = new System.Drawing.Point(272, 72);
         this.mybtnSaveCurrent.Name = "mybtnSaveCurrent";
         this.mybtnSaveCurrent.Size = new System.Drawing.Size(96, 24);
         this.mybtnSaveCurrent.TabIndex = 4;
         this.mybtnSaveCurrent.Text = "Save Current";
         this.mybtnSaveCurrent.Click += new System.EventHandler(this.mybtnSaveCurrent_Click);
         // 
         // panel1
         // 
         this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
         this.panel1.Location = new System.Drawing.Point(8, 40);
         this.panel1.Name = "panel1";
         this.panel1.Size = new System.Drawing.Size(144, 144);
         this.panel1.TabIndex = 29;
         // 
         // TemplatesManagerDialog
         // 
         this.AcceptButton = this.mybtnClose;
         this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
         this.CancelButton = this.mybtnClose;
         this.ClientSize = new System.Drawing.Size(378, 192);
         this.Controls.Add(this.mypbPreview);
         this.Controls.Add(this.panel1);
         this.Controls.Add(this.mybtnSaveCurrent);
         this.Controls.Add(this.mybtnClose);
         this.Controls.Add(this.mybtnDelete);
         this.Controls.Add(this.mybtnRename);
         this.Controls.Add(this.mycbTemplateName);
         this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "TemplatesManagerDialog";
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Charts Templates";
         this.ResumeLayout(false);

      }
      #endregion

      private void mycbTemplateName_SelectedIndexChanged(object sender, System.EventArgs e)
      {
         // An index of -1 means nothing is selected, so no preview is shown.
         if ( mycbTemplateName.SelectedIndex >= 0)
         {
            // Each list item is the key string itself, so it indexes the table directly.
            UserTemplate template = myTemplates[mycbTemplateName.Items[mycbTemplateName.SelectedIndex]] as UserTemplate;
            mypbPreview.Image = template.PreviewImage;
         }
         else
            mypbPreview.Image = null;
      }

      private void mybtnRename_Click(object sender, System.EventArgs e)
      {
         if ( mycbTemplateName.SelectedIndex < 0 )
            return;

         string oldName = mycbTemplateName.Text;
         using ( RenameUserTemplateDialog dialog = new RenameUserTemplateDialog ( myTemplates, oldName ))
         {
            if ( dialog.ShowDialog(this) == DialogResult.OK )
            {
               // If another template already has the target name, it is deleted before the rename
               // so that its key is free; both steps are recorded as one composite action.
               UndoBuffer.Get.BeginCompositeAction ( "Rename Charts Template");
               if ( myTemplates.ContainsKey(dialog.ChangedName))
                  UndoBuffer.Get.Execute ( new ChartsTemplate.DeleteTemplateAction(dialog.ChangedName) );

               UndoBuffer.Get.Execute ( new ChartsTemplate.RenameTemplateAction ( oldName, dialog.ChangedName ));
               UndoBuffer.Get.EndCompositeAction();

               // The list is patched rather than rebuilt. The new name is added only if it is not
               // already listed, which is the case when an overwritten template already held that
               // name.
               mycbTemplateName.Items.Remove(oldName);
               if ( !mycbTemplateName.Items.Contains(dialog.ChangedName))
                  mycbTemplateName.Items.Add(dialog.ChangedName);

               mycbTemplateName.SelectedItem = dialog.ChangedName;
            }
         }
      }

      private void mybtnDelete_Click(object sender, System.EventArgs e)
      {
         if ( mycbTemplateName.SelectedIndex < 0)
            return;

         if ( MessageBox.Show(  this,"Delete Template " + mycbTemplateName.Text + "?","Confirmation",MessageBoxButtons.YesNo) == DialogResult.Yes)
         {
            // The index is saved before removal so that the selection can move to a neighbour.
            // Removing the last of 3 items (index 2) leaves 2 items, so index 1 is selected;
            // otherwise the item that moves up into the same index is selected.
            int selected = mycbTemplateName.SelectedIndex;
            // Cleared explicitly so that the deleted template's image does not stay on screen when
            // no entry is left to select.
            mypbPreview.Image = null;
            UndoBuffer.Get.Execute ( new ChartsTemplate.DeleteTemplateAction(mycbTemplateName.Text) );
            mycbTemplateName.Items.Remove(mycbTemplateName.Text);
            if ( mycbTemplateName.Items.Count > 0 )
            {
               if ( selected == mycbTemplateName.Items.Count)
                  mycbTemplateName.SelectedIndex = selected - 1;
               else
                  mycbTemplateName.SelectedIndex = selected;
            }
         }
      }

      private void mybtnSaveCurrent_Click(object sender, System.EventArgs e)
      {
         using ( SaveAsTemplateDialog dialog = new SaveAsTemplateDialog( myTemplates, myChartWindow ))
         {
            if ( dialog.ShowDialog(this) == DialogResult.OK )
            {
               // The chart window performs the save with the chosen name and placeholder symbol.
               // The list is then rebuilt from the table's keys, and the saved name is selected.
               myChartWindow.SaveCurrentWindowAsTemplate ( dialog.TemplateName, dialog.PlaceholderSymbolName );
               mypbPreview.Image = null;
               mycbTemplateName.Items.Clear();
               foreach( string s in myTemplates.Keys)
                  mycbTemplateName.Items.Add(s);

               mycbTemplateName.SelectedItem = dialog.TemplateName;
            }
         }
      }
	}
}
