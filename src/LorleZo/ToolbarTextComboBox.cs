using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using ShellLib;
using UtilityLibrary.Win32;

namespace LorleZo
{
	/// <summary>
	/// A ⍰text combo box⍰ that can auto-complete the text as typed, and can handle
	/// the lost of focus. If instantiated on its own, the text combo box is always
	/// visible, the particular toolbar item classes (<see
	/// cref="ToolbarDropDownButton"/> and <see cref="ToolbarTextComboBox"/>) will
	/// make the control visible in dependence of the mouse location.
	/// </summary>
	/// <remarks>
	/// This could and probably should be reworked from a more logical point of
	/// view into a ⍰text combo box⍰ and this one into a ⍰text combo toolbar
	/// widget⍰.
	/// </remarks>
	public class ToolbarTextComboBox
		: ToolbarTextComboBoxBase
		, IToolbarItem
		, IToolTip
	{
		#region IToolTip

		private EventHandler ToolTipChangedEvent;
		public event EventHandler ToolTipChanged { add { ToolTipChangedEvent += value; } remove { ToolTipChangedEvent -= value; } }

		private string myToolTip;
		public string ToolTip
		{
			get
			{
				return myToolTip;
			}
			set
			{
				myToolTip = value;
				if (ToolTipChangedEvent != null) ToolTipChangedEvent(this, null);
			}
		}

		#endregion

		public ToolbarTextComboBox()
			: base()
		{
			// Starts with the current size as the optimal size, so the first real change raises
			// OptimalSizeChanged.
			myOptimalSize = Size;
			TabStop = true;
		}

		/// <summary>
		/// Activates return handling when the control is visible.
		/// </summary>
		public void SendEnter()
		{
			// Runs the same path as a typed Enter, raising EnterKeyPressed, then clears the text
			// selection.
			OnKeyDown(new KeyEventArgs(Keys.Return));
			OnKeyPress(new KeyPressEventArgs('\r'));
			ComboBox.Select(0, 0);
		}

		protected override void Dispose(bool disposing)
		{
			// Setting the history to null unsubscribes from its Changed event so the history does
			// not keep this control alive.
			StringHistory = null;
			destroyAutoCompleteObject();

			// Removes itself from its controller so the controller stops holding and updating a
			// disposed item.
			if (disposing && myController != null) myController.RemoveItem(this);

			base.Dispose(disposing);
		}

		#region IToolbarItem Members

		/// <summary>
		/// Implements <see cref="IToolbarItem.Control"/>.
		/// </summary>
		public System.Windows.Forms.Control Control
		{
			get { return this; }
		}
		/// <summary>
		/// Implements <see cref="IToolbarComboBoxItem.ComboBox"/>.
		/// </summary>
		public ComboBox ComboBox
		{
			get { return this; }
		}

		private Size myOptimalSize;
		/// <summary>
		/// Should be set to the optimal size for the current content extended by
		/// <see cref="NonTextComboBoxSize"/>.
		/// </summary>
		public Size OptimalSize
		{
			get { return myOptimalSize; }
			set
			{
				if (myOptimalSize == value) return;
				myOptimalSize = value;
				OnOptimalSizeChanged();
			}
		}

		/// <summary>
		/// Returns the size that needs to be added to the size of the text box
		/// in order to fit the the combo box with its drop down button.
		/// </summary>
		protected Size NonTextComboBoxSize
		{
			get
			{
				// Don't know how to get this information on the fly
				int width = 28;
				// Fixed allowance for the drop-down button and border; e.g. text measured at
				// 100x13 gives an optimal size of 128x17.
				int height = 4;

				return new Size(width, height);
			}
		}

		/// <summary>
		/// Returns the optimal size of the combo box based on the text it contains.
		/// </summary>
		/// <remarks>
		/// Measures the text with the current font and then enlarges it to fit
		/// the drop down button.
		/// </remarks>
		protected Size OptimalSizeForContent(Graphics g, string content)
		{
			// Size.Ceiling rounds the measured text up so the text is never clipped.
			Size textSize = Size.Ceiling(g.MeasureString(content, Font));
			Size extraSize = NonTextComboBoxSize;
			return new Size(textSize.Width + extraSize.Width, textSize.Height + extraSize.Height);
		}
		/// <summary>
		/// Calls <see cref="OptimalSizeForContent(Graphics, string)"/> to determine the
		/// optimal size for the specified size.
		/// </summary>
		public Size OptimalSizeForContent(string content)
		{
			using (Graphics g = Toolbar.GraphicsHost.CreateGraphics())
			{
				return OptimalSizeForContent(g, content);
			}
		}
		/// <summary>
		/// Calls <see cref="OptimalSizeForContent(Graphics, string)"/> to determine the optimal
		/// size for all items in the current list.
		/// </summary>
		protected Size OptimalSizeForCurrentItems()
		{
			using (Graphics g = Toolbar.GraphicsHost.CreateGraphics())
			{
				// MinSizeContent sets the floor; each item can only widen or heighten the result,
				// so an empty list yields the size of the minimum content.
				string minSizeItem = myMinSizeContent == null ? "" : myMinSizeContent;
				Size controlSize = OptimalSizeForContent(g, minSizeItem);

				foreach (object item in Items)
				{
					string itemContent = item.ToString();
					Size itemSize = OptimalSizeForContent(g, itemContent);
					if (controlSize.Width < itemSize.Width) controlSize.Width = itemSize.Width;
					if (controlSize.Height < itemSize.Height) controlSize.Height = itemSize.Height;
				}
				return controlSize;
			}
		}

		private string myMinSizeContent = null;
		public string MinSizeContent
		{
			get { return myMinSizeContent; }
			set { myMinSizeContent = value; }
		}

		/// <summary>
		/// Shortcut for <literal>OptimalSize = OptimalSizeForCurrentItems();</literal>
		/// </summary>
		public void FitOptimalSize()
		{
			OptimalSize = OptimalSizeForCurrentItems();
		}

		public event EventHandler OptimalSizeChanged;
		protected void OnOptimalSizeChanged()
		{
			if (OptimalSizeChanged != null) OptimalSizeChanged(this, null);
		}

		public event EventHandler EnterKeyPressed;

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				if (EnterKeyPressed != null)
				{
					EnterKeyPressed(this, null);
					// Enter is marked handled only when there is a subscriber; Enter never reaches
					// the base handler either way.
					e.Handled = true;
				}
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		#endregion

		protected override bool IsInputKey(Keys keyData)
		{
			// Return is taken as an input key so the control sees Enter instead of the form using
			// it.
			return base.IsInputKey(keyData) || keyData == Keys.Return;
		}

		protected override bool IsInputChar(char charCode)
		{
			return base.IsInputChar(charCode) || charCode == '\r';
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (e.KeyChar == '\r')
			{
				// Swallows the carriage return after the base handling so the edit box does not
				// beep or insert it.
				e.Handled = true;
			}
		}

		#region IToolbarItem

		/// <summary>
		/// Implements <see cref="IToolbarComboBoxItem.ToolbarItemSpacing"/>.
		/// </summary>
		public SToolbarItemSpacing ToolbarItemSpacing
		{
			get { return myToolbarItemSpacing; }
		}
		
		protected SToolbarItemSpacing myToolbarItemSpacing = new SToolbarItemSpacing(1, 1, 1, 0);

		#endregion

		protected override void OnFontChanged(EventArgs e)
		{
			// Only a change in height resets the optimal size to the current size and raises
			// OptimalSizeChanged.
			if (Size.Height != myOptimalSize.Height)
			{
				myOptimalSize = Size;
				OnOptimalSizeChanged();
			}
			base.OnFontChanged(e);
		}
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			this.Invalidate();
		}

		protected override void OnDropDown(EventArgs e)
		{
			base.OnDropDown(e);
		}


		#region String History


		public StringHistory StringHistory
		{
			get { return myStringHistory; }
			set
			{
				// Same instance returns early, so handlers are never subscribed twice.
				if (myStringHistory == value) return;

				if (myStringHistory != null)
				{
					myStringHistory.Changed -= OnStringHistory_Changed;
				}
				myStringHistory = value;
				if (myStringHistory != null)
				{
					myStringHistory.Changed += OnStringHistory_Changed;
				}

				// Update all relevant information
				OnStringHistory_Changed(myStringHistory, true, true);
			}
		}

		/// <summary>
		/// Sets the specified string the most recently used item of the
		/// history maintained in the string history.
		/// </summary>
		public void SetMRUItem(string s)
		{
			updateMruList(s);
		}

		public void ForceKey(char c)
		{
			// Replaces the selection if there is one, otherwise appends and moves the caret to the
			// end.
			if (SelectedText != "")
			{
				SelectedText = c.ToString();
			}
			else
			{
				Text += c.ToString();
				SelectionStart = Text.Length;
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Auto-complete needs the edit window handle, so it is rebuilt each time the handle is
			// created.
			recreateAutoCompleteObject();
		}

		private StringHistory myStringHistory = null;
		private ShellAutoComplete myAutoCompleteObject = null;

		private void updateMruList(string s)
		{
			// Null and empty strings are never recorded.
			if (myStringHistory != null && s != null && s.Length > 0)
			{
				myStringHistory.SetMRUItem(s);
			}
		}

		private void recreateMruList()
		{
			if (myStringHistory != null)
			{
				// Only the 20 most recent entries are shown in the drop-down list.
				string[] mruItems = myStringHistory.GetMRUList(20);
				Items.Clear();
				Items.AddRange(mruItems);
			}
		}

		private void updateAutoCompleteObject()
		{
			// Before the handle exists there is nothing to attach to; OnHandleCreated builds the
			// object later.
			if (!IsHandleCreated) return;

			if (myStringHistory != null)
			{
				if (myAutoCompleteObject == null)
				{
					myAutoCompleteObject = createAutoCompleteObject();
				}
				else
				{
					SourceCustomList customListSource = (SourceCustomList)myAutoCompleteObject.ListSource;
					customListSource.StringList = GetCustomList();
				}
			}
		}

		private void recreateAutoCompleteObject()
		{
			destroyAutoCompleteObject();
			if (myStringHistory != null)
			{
				myAutoCompleteObject = createAutoCompleteObject();
			}
		}

		private void destroyAutoCompleteObject()
		{
			if (myAutoCompleteObject != null)
			{
				myAutoCompleteObject = null;
			}
		}

		private ShellAutoComplete createAutoCompleteObject()
		{
			// Without a handle no edit window can be found, so null is returned.
			if (!IsHandleCreated) return null;

			ShellAutoComplete source = new ShellAutoComplete();

			// get the edit handle 
			ShellApi.ComboBoxInfo cbInfo = new ShellApi.ComboBoxInfo();
			cbInfo.cbSize = Marshal.SizeOf(cbInfo);
			if (ShellApi.GetComboBoxInfo(Handle, ref cbInfo))
			{
				if (cbInfo.hwndEdit != IntPtr.Zero)
				{
					source.EditHandle = cbInfo.hwndEdit;
				}
				else throw new Exception("ComboBox must have the DropDown style!");
			}

			// specify the AutoComplete options 
			source.ACOptions = ShellAutoComplete.AutoCompleteOptions.None;
			source.ACOptions |= ShellAutoComplete.AutoCompleteOptions.AutoSuggest;

			// specify the custom list source 
			SourceCustomList customListSource = new SourceCustomList();
			customListSource.StringList = GetCustomList();
			source.ListSource = customListSource;

			source.SetAutoComplete(true);

			return source;
		}

		private string[] GetCustomList()
		{
			if (myStringHistory != null)
			{
				return myStringHistory.CompleteHistory;
			}

			return new string[0];
		}

		private void OnStringHistory_Changed(StringHistory source, bool mruChanged, bool histChanged)
		{
			if (mruChanged) recreateMruList();
			if (histChanged) updateAutoCompleteObject();
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			if (IsHandleCreated)
			{
				ShellApi.ComboBoxInfo cbInfo = new ShellApi.ComboBoxInfo();
				cbInfo.cbSize = Marshal.SizeOf(cbInfo);
				// Destroys the edit child window before the base handling of the handle loss.
				if (ShellApi.GetComboBoxInfo(Handle, ref cbInfo))
				{
					if (cbInfo.hwndEdit != IntPtr.Zero) WindowsAPI.DestroyWindow(cbInfo.hwndEdit);
				}
			}
			base.OnHandleDestroyed(e);
		}


		#endregion

		#region IToolbarItem

		public IToolbarItemController Controller{ get { return myController; } set { myController = value; } }
		private IToolbarItemController myController;

		string IToolbarItem.Name { get { return base.Name; } set { base.Name = value; } }

		#endregion
	}
}
