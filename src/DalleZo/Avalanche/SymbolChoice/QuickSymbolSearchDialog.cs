using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.SymbolChoice
{
	/// <summary>
	/// Asks for a root or symbol. Search closes with OK (look the text up as a root), List
	/// closes with Yes (open the full symbol choice seeded with the text), Cancel with Cancel.
	/// </summary>
	internal class QuickSymbolSearchDialog : Form
	{
		internal TextBox txtSymbol;
		private Label laSymbol;
		private Button btnSearch;
		private Button btnList;
		private Button btnCancel;

		public QuickSymbolSearchDialog(string initString)
		{
			InitializeComponent();
			txtSymbol.Text = initString;
			EnableButtons(this, EventArgs.Empty);
		}

		private void InitializeComponent()
		{
			laSymbol = new Label();
			txtSymbol = new TextBox();
			btnSearch = new Button();
			btnList = new Button();
			btnCancel = new Button();
			SuspendLayout();

			laSymbol.Location = new Point(8, 8);
			laSymbol.Size = new Size(240, 18);
			laSymbol.Text = "Root or symbol:";
			laSymbol.TextAlign = ContentAlignment.MiddleLeft;

			txtSymbol.CharacterCasing = CharacterCasing.Upper;
			txtSymbol.Location = new Point(8, 28);
			txtSymbol.Size = new Size(240, 21);
			txtSymbol.TabIndex = 0;
			txtSymbol.TextChanged += new EventHandler(EnableButtons);

			btnSearch.DialogResult = DialogResult.OK;
			btnSearch.Location = new Point(8, 60);
			btnSearch.Size = new Size(76, 24);
			btnSearch.TabIndex = 1;
			btnSearch.Text = "Search";

			btnList.DialogResult = DialogResult.Yes;
			btnList.Location = new Point(90, 60);
			btnList.Size = new Size(76, 24);
			btnList.TabIndex = 2;
			btnList.Text = "List...";

			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(172, 60);
			btnCancel.Size = new Size(76, 24);
			btnCancel.TabIndex = 3;
			btnCancel.Text = "Cancel";

			AcceptButton = btnSearch;
			CancelButton = btnCancel;
			ClientSize = new Size(256, 92);
			Controls.AddRange(new Control[] { laSymbol, txtSymbol, btnSearch, btnList, btnCancel });
			Font = new Font("Tahoma", 8.25F);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Symbol Search";
			ResumeLayout(false);
		}

		/// <summary>
		/// A root search needs text; the full list can start from nothing.
		/// </summary>
		private void EnableButtons(object sender, EventArgs e)
		{
			btnSearch.Enabled = txtSymbol.Text.Trim().Length > 0;
		}
	}
}
