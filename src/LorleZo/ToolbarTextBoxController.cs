/*
 * Coordinates toolbar text boxes: it accepts only ToolbarTextBox items and a ToolbarTextBoxProxy
 * proxy, and ignores anything else without error. For each box it subscribes to the box's events,
 * marks the sending box as current and forwards the event to the attached proxy. Calls made
 * through the proxy come back through SetText, the selection setters, SelectAll and Select, which
 * apply to every registered box so that the copies stay in step. Focus acts only on the current
 * box.
 */
using System;
using System.Windows.Forms;

namespace LorleZo
{
	/// <summary>
	/// Summary description for ToolbarTextBoxController.
	/// </summary>
	public class ToolbarTextBoxController : ToolbarControlController
	{
		public ToolbarTextBoxController(string name) : base(name)
		{
		}

		public override void AddItem(IToolbarItem item)
		{
			ToolbarTextBox textBox = item as ToolbarTextBox;

			if (textBox != null)
			{
				// The base registration happens before the handlers are attached; an item that is
				// not a ToolbarTextBox is neither registered nor hooked.
				base.AddItem(item);

				textBox.TextBoxClick += new EventHandler(OnTextBoxClick);
				textBox.TextBoxKeyPress += new KeyPressEventHandler(OnTextBoxKeyPress);
				textBox.EnterKeyPressed += new EventHandler(OnEnterKeyPressed);
				textBox.TextBoxKeyDown += new KeyEventHandler(OnTextBoxKeyDown);
				textBox.TextBoxTextChanged += new EventHandler(OnTextBoxTextChanged);
				textBox.TextBoxHandleCreated += OnTextBoxHandleCreated;
			}
		}

		public override void RemoveItem(IToolbarItem item)
		{
			ToolbarTextBox textBox = item as ToolbarTextBox;

			if (textBox != null)
			{
				// Removing a freshly created delegate works because delegate removal matches on
				// target and method, not on delegate identity.
				textBox.TextBoxClick -= new EventHandler(OnTextBoxClick);
				textBox.TextBoxKeyPress -= new KeyPressEventHandler(OnTextBoxKeyPress);
				textBox.EnterKeyPressed -= new EventHandler(OnEnterKeyPressed);
				textBox.TextBoxKeyDown -= new KeyEventHandler(OnTextBoxKeyDown);
				textBox.TextBoxTextChanged -= new EventHandler(OnTextBoxTextChanged);
				textBox.TextBoxHandleCreated -= OnTextBoxHandleCreated;

				base.RemoveItem(item);
			}
		}


		public override void AttachProxy(IToolbarItemProxy proxy)
		{
			ToolbarTextBoxProxy textBoxProxy = proxy as ToolbarTextBoxProxy;

			// Any other proxy type is dropped, which lets TextBoxProxy cast Proxy without a check.
			if (textBoxProxy != null)
			{
				base.AttachProxy(textBoxProxy);
			}
		}

		protected ToolbarTextBoxProxy TextBoxProxy
		{
			get
			{
				return (ToolbarTextBoxProxy) Proxy;
			}
		}

		protected ToolbarTextBox CurrentTextBox
		{
			get
			{
				return (ToolbarTextBox) CurrentItem;
			}
		}


		/// <summary>
		/// The casts here rely on AddItem registering only ToolbarTextBox items.
		/// </summary>
		internal void SetText(string text)
		{
			foreach (IToolbarItem item in Items)
			{
				((ToolbarTextBox)item).Text = text;
			}
		}

		internal void SetSelectionStart(int selectionStart)
		{
			foreach (IToolbarItem item in Items)
			{
				((ToolbarTextBox)item).TextBox.SelectionStart = selectionStart;
			}
		}

		internal void SetSelectionLength(int selectionLength)
		{
			foreach (IToolbarItem item in Items)
			{
				((ToolbarTextBox)item).TextBox.SelectionLength = selectionLength;
			}
		}

		internal void SelectAll()
		{
			foreach (IToolbarItem item in Items)
			{
				((ToolbarTextBox)item).SelectAll();
			}
		}

		internal void Select()
		{
			foreach (IToolbarItem item in Items)
			{
				((ToolbarTextBox)item).TextBox.Select();
			}
		}

		/// <summary>
		/// Only the current box is focused; nothing happens when no box is current.
		/// </summary>
		internal void Focus()
		{
			if (HasCurrentItem)
			{
				CurrentTextBox.Focus();
			}
		}


		private void OnTextBoxClick(object sender, EventArgs args)
		{
			// The current item is updated before forwarding, so proxy handlers that read
			// CurrentTextBox see the box that raised the event.
			UpdateCurrentTextBox(sender);

			if (IsProxyAttached)
			{
				TextBoxProxy.OnTextBoxClick(sender, args);
			}
		}

		private void OnTextBoxKeyPress(Object sender, KeyPressEventArgs args)
		{
			UpdateCurrentTextBox(sender);

			if (IsProxyAttached)
			{
				TextBoxProxy.OnTextBoxKeyPress(sender, args);
			}
		}

		private void OnEnterKeyPressed(object sender, EventArgs args)
		{
			UpdateCurrentTextBox(sender);

			if (IsProxyAttached)
			{
				TextBoxProxy.OnEnterKeyPressed(sender, args);
			}
		}

		private void OnTextBoxKeyDown(Object sender, KeyEventArgs args)
		{
			UpdateCurrentTextBox(sender);

			if (IsProxyAttached)
			{
				TextBoxProxy.OnTextBoxKeyDown(sender, args);
			}
		}

		private void OnTextBoxTextChanged(object sender, EventArgs args)
		{
			UpdateCurrentTextBox(sender);

			if (IsProxyAttached)
			{
				TextBoxProxy.OnTextBoxTextChanged(sender, args);
			}
		}

		private void OnTextBoxHandleCreated(object sender, EventArgs args)
		{
			UpdateCurrentTextBox(sender);

			if (IsProxyAttached)
			{
				TextBoxProxy.OnTextBoxHandleCreated(sender, args);
			}
		}


		/// <summary>
		/// A sender that is not a ToolbarTextBox leaves the current item unchanged.
		/// </summary>
		private void UpdateCurrentTextBox(object sender)
		{
			ToolbarTextBox textBox = sender as ToolbarTextBox;

			if (textBox != null)
			{
				UpdateCurrentItem(textBox);
			}
		}
	}
}
