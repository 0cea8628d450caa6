/*
 * Asks for a home page address: the caller sets CurrentPage, shows the form and reads textBox1
 * after OK. The two helper buttons only fill the text box, which can still be edited before
 * closing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.WebBrowserPlugin
{
	/// <summary>
	/// Asks for the browser home page. "Use Current" takes the page the window shows
	/// (CurrentPage), "Use Blank" the empty page.
	/// </summary>
	public class setHomePage : Form
	{
		public TextBox textBox1;
		private Label label1;
		private Button btnUseCurrent;
		private Button btnUseBlank;
		private Button btnOK;
		private Button btnCancel;
		private string myCurrentPage;

		public setHomePage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The page of the window that opened the dialog; "Use Current" is off without one.
		/// </summary>
		public string CurrentPage
		{
			get { return myCurrentPage; }
			set
			{
				myCurrentPage = value;
				btnUseCurrent.Enabled = !string.IsNullOrEmpty(value);
			}
		}

		private void OnUseCurrent(object sender, EventArgs e)
		{
			textBox1.Text = myCurrentPage;
		}

		private void OnUseBlank(object sender, EventArgs e)
		{
			// This is the same value that HomeURL falls back to when it is given an empty address.
			textBox1.Text = WebBrowserTemplate.DEFAULT_HOME_URL;
		}

		private void InitializeComponent()
		{
			label1 = new Label();
			textBox1 = new TextBox();
			btnUseCurrent = new Button();
			btnUseBlank = new Button();
			btnOK = new Button();
			btnCancel = new Button();
			SuspendLayout();

			label1.Location = new Point(12, 15);
			label1.Size = new Size(60, 20);
			label1.Text = "Address:";

			textBox1.Location = new Point(72, 12);
			textBox1.Size = new Size(300, 20);

			btnUseCurrent.Location = new Point(72, 40);
			btnUseCurrent.Size = new Size(90, 23);
			btnUseCurrent.Text = "Use &Current";
			btnUseCurrent.Click += new EventHandler(OnUseCurrent);

			btnUseBlank.Location = new Point(168, 40);
			btnUseBlank.Size = new Size(90, 23);
			btnUseBlank.Text = "Use &Blank";
			btnUseBlank.Click += new EventHandler(OnUseBlank);

			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(216, 76);
			btnOK.Size = new Size(75, 23);
			btnOK.Text = "OK";

			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(297, 76);
			btnCancel.Size = new Size(75, 23);
			btnCancel.Text = "Cancel";

			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new Size(384, 111);
			Controls.AddRange(new Control[] { label1, textBox1, btnUseCurrent, btnUseBlank, btnOK, btnCancel });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Home Page";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
