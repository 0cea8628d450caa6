/*
 * Copies a SimpleKitParameters object's user name and password into two text boxes and raises
 * ContentsChanged on every edit. The text is written back only when ApplyChanges is called, so
 * until then the parameters stay as they were and the host can drop the edits by never applying
 * them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility;

namespace DalleZo.Avalanche.KitSupport
{
	/// <summary>
	/// Edits the user name and password of SimpleKitParameters; the kits hand it to the login
	/// dialog through KitParametersEditor.
	/// </summary>
	public class SimpleKitPropertiesEditor : UserControl, ControlContentsChanged
	{
		public event VoidFunction ContentsChanged;

		public SimpleKitPropertiesEditor(SimpleKitParameters par)
		{
			// Checked first, so a null argument fails before any controls are built.
			Param.NotNull(par);

			InitializeComponent();

			myUsernameTextBox.Text = par.Username;
			myPasswordTextBox.Text = par.Password;
			myParameters = par;

			// Hooked after the boxes are filled, so filling them raises no change.
			myUsernameTextBox.TextChanged += new EventHandler(OnValueChanged);
			myPasswordTextBox.TextChanged += new EventHandler(OnValueChanged);
		}

		private void InitializeComponent()
		{
			myUsernameLabel = new Label();
			myUsernameTextBox = new TextBox();
			myPasswordLabel = new Label();
			myPasswordTextBox = new TextBox();
			SuspendLayout();

			myUsernameLabel.Location = new Point(8, 12);
			myUsernameLabel.Size = new Size(96, 20);
			myUsernameLabel.Text = "User Name";
			myUsernameLabel.TextAlign = ContentAlignment.MiddleLeft;

			myUsernameTextBox.Location = new Point(8, 32);
			myUsernameTextBox.Size = new Size(160, 21);
			myUsernameTextBox.TabIndex = 0;

			myPasswordLabel.Location = new Point(8, 60);
			myPasswordLabel.Size = new Size(80, 20);
			myPasswordLabel.Text = "Password";
			myPasswordLabel.TextAlign = ContentAlignment.MiddleLeft;

			myPasswordTextBox.Location = new Point(8, 80);
			myPasswordTextBox.PasswordChar = '*';
			myPasswordTextBox.Size = new Size(160, 21);
			myPasswordTextBox.TabIndex = 1;

			Controls.Add(myPasswordTextBox);
			Controls.Add(myPasswordLabel);
			Controls.Add(myUsernameTextBox);
			Controls.Add(myUsernameLabel);
			BackColor = Color.White;
			Font = new Font("Tahoma", 8.25F);
			Name = "SimpleKitPropertiesEditor";
			Size = new Size(176, 104);
			ResumeLayout(false);
		}

		public bool IsContentValid()
		{
			// Only the user name is required; an empty password is accepted.
			return myUsernameTextBox.Text.Length > 0;
		}

		/// <summary>
		/// Writes the boxes into the parameters passed to the constructor.
		/// </summary>
		public void ApplyChanges()
		{
			myParameters.Username = myUsernameTextBox.Text;
			myParameters.Password = myPasswordTextBox.Text;
		}

		private void OnValueChanged(object sender, EventArgs args)
		{
			// The event is null when no listener is attached, hence the check.
			if (ContentsChanged != null)
				ContentsChanged();
		}

		private Label myUsernameLabel;
		private TextBox myUsernameTextBox;
		private Label myPasswordLabel;
		private TextBox myPasswordTextBox;
		private SimpleKitParameters myParameters;
	}
}
