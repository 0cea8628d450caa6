// Stand-in for UtilityLibrary.WinControls.VSNetWinFormsUtilities.ComboTree: an edit box with a
// drop-down button that opens a tree of choices; choosing a node puts its text in the box.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace UtilityLibrary.WinControls.VSNetWinFormsUtilities
{
	public class ComboTree : UserControl
	{
		private const int BUTTON_WIDTH = 16;

		private readonly TextBox myTextBox;
		private readonly Button myDropButton;
		private TreeNode mySelectedNode;

		/// <summary>
		/// The drop-down window; its Items are the nodes the tree offers.
		/// </summary>
		protected TreePopup myTWPopup;

		public ComboTree()
		{
			myTWPopup = new TreePopup(this);

			myTextBox = new TextBox();
			myTextBox.BorderStyle = BorderStyle.None;
			myTextBox.Dock = DockStyle.Fill;
			myTextBox.TextChanged += delegate { OnTextChanged(EventArgs.Empty); };
			myTextBox.KeyPress += delegate(object sender, KeyPressEventArgs e) { OnKeyPress(e); };
			myTextBox.KeyDown += TextBox_KeyDown;
			myTextBox.Click += delegate { OnTextBoxClick(); };

			myDropButton = new Button();
			myDropButton.Dock = DockStyle.Right;
			myDropButton.Width = BUTTON_WIDTH;
			myDropButton.FlatStyle = FlatStyle.Flat;
			myDropButton.Text = "v";
			myDropButton.TabStop = false;
			myDropButton.Click += delegate { ShowDropDown(); };

			Controls.Add(myTextBox);
			Controls.Add(myDropButton);
			BorderStyle = BorderStyle.FixedSingle;
			Size = new Size(120, myTextBox.PreferredHeight + 4);
		}

		public event EventHandler TextBoxClick;

		public event EventHandler EnterKeyPressed;

		public override string Text
		{
			get { return myTextBox.Text; }
			set { myTextBox.Text = value; }
		}

		public int SelectionStart
		{
			get { return myTextBox.SelectionStart; }
			set { myTextBox.SelectionStart = value; }
		}

		public int SelectionLength
		{
			get { return myTextBox.SelectionLength; }
			set { myTextBox.SelectionLength = value; }
		}

		/// <summary>
		/// The nodes the drop-down tree offers.
		/// </summary>
		public List<TreeNode> Nodes
		{
			get { return myTWPopup.Items; }
			set { myTWPopup.Items = value ?? new List<TreeNode>(); }
		}

		/// <summary>
		/// The node chosen last from the tree, or null.
		/// </summary>
		public TreeNode SelectedNode
		{
			get { return mySelectedNode; }
		}

		public void SelectAll()
		{
			myTextBox.SelectAll();
		}

		/// <summary>
		/// Types the character into the box, as if the user had pressed its key.
		/// </summary>
		public void ForceKey(char key)
		{
			myTextBox.Focus();
			KeyPressEventArgs e = new KeyPressEventArgs(key);
			OnKeyPress(e);
			if (!e.Handled && !char.IsControl(key))
			{
				myTextBox.SelectedText = key.ToString();
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			myTextBox.Focus();
		}

		protected virtual void OnTextBoxClick()
		{
			if (TextBoxClick != null)
				TextBoxClick(this, EventArgs.Empty);
		}

		protected virtual void OnEnterKeyPressed()
		{
			if (EnterKeyPressed != null)
				EnterKeyPressed(this, EventArgs.Empty);
		}

		private void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				OnEnterKeyPressed();
				e.Handled = true;
				e.SuppressKeyPress = true;
			}
			else if (e.KeyCode == Keys.Down && e.Alt)
			{
				ShowDropDown();
				e.Handled = true;
			}
		}

		private void ShowDropDown()
		{
			if (myTWPopup.Items.Count == 0)
				return;
			Point location = PointToScreen(new Point(0, Height));
			myTWPopup.Show(location, Width);
		}

		/// <summary>
		/// A node chosen in the tree: its text goes into the box and counts as entered.
		/// </summary>
		internal void OnNodeChosen(TreeNode node)
		{
			mySelectedNode = node;
			Text = node.Text;
			myTextBox.SelectAll();
			myTextBox.Focus();
			OnEnterKeyPressed();
		}

		/// <summary>
		/// The drop-down window of a ComboTree. It shows copies of the items, since a node can
		/// stand in one tree view only, and reports the original node chosen.
		/// </summary>
		protected class TreePopup
		{
			private readonly ComboTree myOwner;
			private Form myForm;
			private TreeView myTreeView;
			private readonly Dictionary<TreeNode, TreeNode> myOriginals = new Dictionary<TreeNode, TreeNode>();

			public TreePopup(ComboTree owner)
			{
				myOwner = owner;
				Items = new List<TreeNode>();
			}

			public List<TreeNode> Items { get; set; }

			public void Show(Point screenLocation, int width)
			{
				Close();
				myForm = new Form();
				myForm.FormBorderStyle = FormBorderStyle.None;
				myForm.ShowInTaskbar = false;
				myForm.StartPosition = FormStartPosition.Manual;
				myForm.Location = screenLocation;
				myForm.Size = new Size(Math.Max(width, 100), 200);
				myForm.Deactivate += delegate { Close(); };

				myTreeView = new TreeView();
				myTreeView.Dock = DockStyle.Fill;
				myOriginals.Clear();
				foreach (TreeNode node in Items)
					myTreeView.Nodes.Add(Copy(node));
				myTreeView.ExpandAll();
				myTreeView.NodeMouseClick += delegate(object sender, TreeNodeMouseClickEventArgs e) { Choose(e.Node); };
				myTreeView.KeyDown += delegate(object sender, KeyEventArgs e)
				{
					if (e.KeyCode == Keys.Enter && myTreeView.SelectedNode != null)
						Choose(myTreeView.SelectedNode);
					else if (e.KeyCode == Keys.Escape)
						Close();
				};
				myForm.Controls.Add(myTreeView);
				myForm.Show(myOwner.FindForm());
				myTreeView.Focus();
			}

			private TreeNode Copy(TreeNode original)
			{
				TreeNode copy = new TreeNode(original.Text);
				copy.Tag = original.Tag;
				myOriginals[copy] = original;
				foreach (TreeNode child in original.Nodes)
					copy.Nodes.Add(Copy(child));
				return copy;
			}

			/// <summary>
			/// Only leaves are choices; a node with children opens and closes.
			/// </summary>
			private void Choose(TreeNode copy)
			{
				if (copy.Nodes.Count > 0)
					return;
				TreeNode original;
				if (myOriginals.TryGetValue(copy, out original))
				{
					Close();
					myOwner.OnNodeChosen(original);
				}
			}

			private void Close()
			{
				if (myForm != null)
				{
					Form form = myForm;
					myForm = null;
					form.Close();
					form.Dispose();
				}
			}
		}
	}
}
