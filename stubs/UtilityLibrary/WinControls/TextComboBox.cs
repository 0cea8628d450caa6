// Stand-in for UtilityLibrary.WinControls.TextComboBox: an editable combo box for toolbars which,
// unless told to stay visible, shows its frame flat and only raises it under the mouse or focus,
// which reports right clicks on its drop-down arrow and which can force the case of what is typed.
using System;
using System.Windows.Forms;

namespace UtilityLibrary.WinControls
{
	public class TextComboBox : ComboBox
	{
		private readonly bool myAlwaysVisible;
		private CharacterCasing myCharacterCasing = CharacterCasing.Normal;

		public TextComboBox() : this(false)
		{
		}

		public TextComboBox(bool alwaysVisible)
		{
			myAlwaysVisible = alwaysVisible;
			DropDownStyle = ComboBoxStyle.DropDown;
			UpdateFrame(false);
		}

		/// <summary>
		/// Typed or pasted letters are turned to this case.
		/// </summary>
		public CharacterCasing CharacterCasing
		{
			get { return myCharacterCasing; }
			set
			{
				myCharacterCasing = value;
				ApplyCasing();
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			if (ApplyCasing())
			{
				return;
			}
			base.OnTextChanged(e);
		}

		/// <summary>
		/// Returns true when the text had to change, which raises TextChanged again.
		/// </summary>
		private bool ApplyCasing()
		{
			string text = Text;
			string cased = (myCharacterCasing == CharacterCasing.Upper) ? text.ToUpper()
				: (myCharacterCasing == CharacterCasing.Lower) ? text.ToLower() : text;
			if (cased == text)
			{
				return false;
			}
			int selectionStart = SelectionStart;
			int selectionLength = SelectionLength;
			Text = cased;
			if (DropDownStyle != ComboBoxStyle.DropDownList)
			{
				SelectionStart = selectionStart;
				SelectionLength = selectionLength;
			}
			return true;
		}

		/// <summary>
		/// Raised when the drop-down arrow is clicked with the right mouse button.
		/// </summary>
		public event EventHandler RightButtonArrowClick;

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			bool onArrow = e.X >= Width - SystemInformation.VerticalScrollBarWidth;
			if (e.Button == MouseButtons.Right && onArrow && RightButtonArrowClick != null)
			{
				RightButtonArrowClick(this, EventArgs.Empty);
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			UpdateFrame(true);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			UpdateFrame(Focused);
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			UpdateFrame(true);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			UpdateFrame(false);
		}

		private void UpdateFrame(bool raised)
		{
			FlatStyle style = (myAlwaysVisible || raised) ? FlatStyle.Standard : FlatStyle.Flat;
			if (FlatStyle != style)
			{
				FlatStyle = style;
			}
		}
	}
}
