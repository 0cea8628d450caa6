/*
 * Lets the user add, edit and remove study templates in a StudyTemplateCollection while showing
 * them in a sorted list box. The constructor that takes a collection edits it in place and loads
 * its items into the list, and each handler then changes the collection and the list together. Add
 * and Edit both open a StudyTemplateEditor on a single template, and only an OK result changes the
 * list. Double-click and Enter in the list both go through the Edit handler. The Close button is
 * also the form's CancelButton, so Escape closes the form too.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;

namespace Avalanche.Application.Charts
{
   /// <summary>
   /// Used to edit studies in a collection of study templates
   /// </summary>
   public class StudyCollectionEditor : System.Windows.Forms.Form
   {
      #region Private Data Members
      private System.Windows.Forms.ListBox myStudiesList;
      private System.Windows.Forms.Button myAddButton;
      private System.Windows.Forms.Button myEditButton;
      private System.Windows.Forms.Button myRemoveButton;
      private System.Windows.Forms.Button myCloseButton;
      private System.ComponentModel.Container components = null;
      private StudyTemplateCollection myStudies;
      #endregion

      #region Creation/Destruction
      public StudyCollectionEditor() : base()
		{
         InitializeComponent();
         // Without a collection argument the editor works on a new, empty collection of its own.
         myStudies = new StudyTemplateCollection();
      }

      /// <summary>
      /// Edits the caller's collection in place. Every change goes to both myStudies and the list
      /// box, which must stay in step.
      /// </summary>
      public StudyCollectionEditor(StudyTemplateCollection studies) : base()
      {
         InitializeComponent();
         myStudies = studies;
         // The typed ToArray gives an array that AddRange accepts, and the sorted list orders the
         // items by their ToString text as they are added.
         myStudiesList.Items.AddRange((StudyTemplate5[])myStudies.ToArray(typeof(StudyTemplate5)));
         // Index 0 is selected only when there is an item, because setting index 0 on an empty
         // list box throws.
         if ( myStudies.Count != 0 )
            myStudiesList.SelectedIndex = 0;
      }
      #endregion

      #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.myStudiesList = new System.Windows.Forms.ListBox();
         this.myAddButton = new System.Windows.Forms.Button();
         this.myEditButton = new System.Windows.Forms.Button();
         this.myRemoveButton = new System.Windows.Forms.Button();
         this.myCloseButton = new System.Windows.Forms.Button();
         this.SuspendLayout();
         // 
         // myStudiesList
         // 
         this.myStudiesList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.myStudiesList.IntegralHeight = false;
         this.myStudiesList.Location = new System.Drawing.Point(8, 8);
         this.myStudiesList.Name = "myStudiesList";
         this.myStudiesList.Size = new System.Drawing.Size(408, 376);
         this.myStudiesList.Sorted = true;
         this.myStudiesList.TabIndex = 0;
         this.myStudiesList.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnListBoxKeyPress);
         this.myStudiesList.DoubleClick += new System.EventHandler(this.OnListBoxDoubleClick);
         // 
         // myAddButton
         // 
         this.myAddButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.myAddButton.Location = new System.Drawing.Point(424, 8);
         this.myAddButton.Name = "myAddButton";
         this.myAddButton.Size = new System.Drawing.Size(104, 23);
         this.myAddButton.TabIndex = 1;
         this.myAddButton.Text = "&Add";
         this.myAddButton.Click += new System.EventHandler(this.OnAddButtonClicked);
         // 
         // myEditButton
         // 
         this.myEditButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.myEditButton.Location = new System.Drawing.Point(424, 40);
         this.myEditButton.Name = "myEditButton";
         this.myEditButton.Size = new System.Drawing.Size(104, 23);
         this.myEditButton.TabIndex = 2;
         this.myEditButton.Text = "&Edit";
         this.myEditButton.Click += new System.EventHandler(this.OnEditButtonClicked);
         // 
         // myRemoveButton
         // 
         this.myRemoveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
         this.myRemoveButton.Location = new System.Drawing.Point(424, 72);
         this.myRemoveButton.Name = "myRemoveButton";
         this.myRemoveButton.Size = new System.Drawing.Size(104, 23);
         this.myRemoveButton.TabIndex = 3;
         this.myRemoveButton.Text = "&Remove";
         this.myRemoveButton.Click += new System.EventHandler(this.OnRemoveButtonClicked);
         // 
         // myCloseButton
         // 
         this.myCloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.myCloseButton.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.myCloseButton.Location = new System.Drawing.Point(424, 360);
         this.myCloseButton.Name = "myCloseButton";
         this.myCloseButton.Size = new System.Drawing.Size(104, 23);
         this.myCloseButton.TabIndex = 4;
         this.myCloseButton.Text = "&Close";
         this.myCloseButton.Click += new System.EventHandler(this.OnCloseButtonClicked);
         // 
         // StudyCollectionEditor
         // 
         this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
         this.CancelButton = this.myCloseButton;
         this.ClientSize = new System.Drawing.Size(536, 390);
         this.ControlBox = false;
         this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                      this.myCloseButton,
                                                                      this.myRemoveButton,
                                                                      this.myEditButton,
                                                                      this.myAddButton,
                                                                      this.myStudiesList});
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "StudyCollectionEditor";
         this.ShowInTaskbar = false;
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Studies";
         this.ResumeLayout(false);

      }
      #endregion

      #region Event Handling
      private void OnCloseButtonClicked(object sender, System.EventArgs e)
      {
         // The button's DialogResult is OK, so a modal ShowDialog returns OK whether or not
         // anything was changed.
         Close();
      }

      /// <summary>
      /// The template joins the collection only when the editor returns OK. Because the list is
      /// sorted, Items.Add returns the sorted position used for selection.
      /// </summary>
      private void OnAddButtonClicked(object sender, System.EventArgs e)
      {
         // A new template is edited on its own, so Cancel discards it without touching the
         // collection or the list.
         StudyTemplate5 template = new StudyTemplate5();
         using(StudyTemplateEditor dialog = new StudyTemplateEditor(template))
         {
            DialogResult result = dialog.ShowDialog(this);	
            if ( result == DialogResult.OK )
            {
               myStudies.Add(template);
               int index = myStudiesList.Items.Add (template);
               myStudiesList.SelectedIndex = index;
            }
         }
      }

      private void OnRemoveButtonClicked(object sender, System.EventArgs e)
      {
         // SelectedItem is null when nothing is selected, and the null check below then makes the
         // handler do nothing.
         StudyTemplate5 template = (StudyTemplate5)myStudiesList.SelectedItem;
         // The index is taken before removal so the selection stays at the same position, clamped
         // to the new last item. Example: removing index 4 of 5 selects index 3.
         int index = myStudiesList.SelectedIndex;

         if ( template != null &&
              MessageBox.Show(this,"Remove study " + template + "?", "Remove Comfirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes )
         {
            // The template is removed from both the collection and the list so the two stay in
            // step.
            myStudies.Remove(template);
            myStudiesList.Items.Remove(template);
            if ( myStudies.Count != 0 )
               myStudiesList.SelectedIndex = Math.Min ( index, myStudies.Count-1 );
         }
      }

      private void OnEditButtonClicked(object sender, System.EventArgs e)
      {
         // SelectedItem is null with no selection, so a double-click or Enter on an empty list
         // opens no editor.
         StudyTemplate5 template = (StudyTemplate5)myStudiesList.SelectedItem;
         // The sorted list orders items by ToString. That text is captured before editing so a
         // change in display text can be detected afterwards.
         string oldKey = template == null ? null : template.ToString ();

         if ( template != null )
         {
            using(StudyTemplateEditor dialog = new StudyTemplateEditor(template))
            {
               DialogResult result = dialog.ShowDialog(this);	
               // The editor changes the template object itself, so the list already holds the
               // change. Only the sort order can go stale, and only when the display text differs.
               if ( result == DialogResult.OK && oldKey != template.ToString () )
               {
                  // The list does not re-sort when an item's text changes. Toggling Sorted off and
                  // on forces it, and the edited template is then reselected.
                  myStudiesList.Sorted = false;
                  myStudiesList.Sorted = true;
                  myStudiesList.SelectedItem = template;
               }
            }
         }
      }

      private void OnListBoxDoubleClick(object sender, System.EventArgs e)
      {
         OnEditButtonClicked ( sender, e );
      }

      /// <summary>
      /// Enter in the list opens the editor for the selected study, as double-click does.
      /// </summary>
      private void OnListBoxKeyPress(object sender, KeyPressEventArgs e)
      {
         // In KeyPress the Enter key arrives as the carriage-return character.
         if ( e.KeyChar == '\r' )
            OnEditButtonClicked ( sender, e );
      }
      #endregion
	}
}
