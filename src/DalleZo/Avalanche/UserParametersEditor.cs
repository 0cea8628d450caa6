/*
 * Edits a UserParameters object in two text boxes and raises ContentsChanged on each edit.
 * ApplyChanges writes the values back into that same object. The password is copied back only if
 * its box was edited, so an untouched box leaves the stored password as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	internal class UserParametersEditor : System.Windows.Forms.UserControl, ControlContentsChanged
	{
		public event VoidFunction ContentsChanged;

		public UserParametersEditor()
		{
			InitializeComponent();

			// Without a source object, the boxes keep their designer text, <username> and
			// <password>, and ApplyChanges would copy that text.
			myParameters = new UserParameters("", "");

			PasswordTextBox.TextChanged += new EventHandler(OnValueChanged);
		}

		public UserParametersEditor(UserParameters par)
		{
			Param.NotNull(par);

			InitializeComponent();

			UsernameTextBox.Text = par.Username;
			PasswordTextBox.Text = par.Password;

			myParameters = par;

			// The handler is hooked only after the box is filled, so loading par.Password does not
			// count as an edit.
			PasswordTextBox.TextChanged += new EventHandler(OnValueChanged);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label3 = new System.Windows.Forms.Label();
			this.UsernameTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.PasswordTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label3.Location = new System.Drawing.Point(8, 12);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(96, 20);
			this.label3.TabIndex = 4;
			this.label3.Text = "User Name";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// UsernameTextBox
			// 
			this.UsernameTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.UsernameTextBox.Location = new System.Drawing.Point(8, 32);
			this.UsernameTextBox.Name = "UsernameTextBox";
			this.UsernameTextBox.Size = new System.Drawing.Size(160, 21);
			this.UsernameTextBox.TabIndex = 5;
			this.UsernameTextBox.Text = "<username>";
			this.UsernameTextBox.TextChanged += new System.EventHandler(this.OnValueChanged);
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.label4.Location = new System.Drawing.Point(8, 60);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 20);
			this.label4.TabIndex = 6;
			this.label4.Text = "Password";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// PasswordTextBox
			// 
			this.PasswordTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.PasswordTextBox.Location = new System.Drawing.Point(8, 80);
			this.PasswordTextBox.Name = "PasswordTextBox";
			this.PasswordTextBox.PasswordChar = '*';
			this.PasswordTextBox.Size = new System.Drawing.Size(160, 21);
			this.PasswordTextBox.TabIndex = 7;
			this.PasswordTextBox.Text = "<password>";
			// 
			// UserParametersEditor
			// 
			this.Controls.Add(this.PasswordTextBox);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.UsernameTextBox);
			this.Controls.Add(this.label3);
			this.BackColor = System.Drawing.Color.White;
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "QuantumKitPropertiesEditor";
			this.Size = new System.Drawing.Size(176, 104);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Only the username must be non-empty; an empty password is accepted.
		/// </summary>
		public bool IsContentValid()
		{
			return UsernameTextBox.Text.Length > 0;
		}

		private void OnValueChanged(object sender, EventArgs args)
		{
			if (sender == PasswordTextBox)
				myPassChanged = true;
			if (ContentsChanged != null)
				ContentsChanged();
		}

		public void ApplyChanges()
		{
			myParameters.Username = UsernameTextBox.Text;

			if (myPassChanged)
				myParameters.Password = PasswordTextBox.Text;
		}

		private System.Windows.Forms.Label label3;
		public System.Windows.Forms.TextBox UsernameTextBox;
		private System.Windows.Forms.Label label4;
		public System.Windows.Forms.TextBox PasswordTextBox;

		private UserParameters myParameters ;
		private bool myPassChanged = false;
	}
}
