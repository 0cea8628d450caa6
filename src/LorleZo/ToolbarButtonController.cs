/*
 * Manages a named set of toolbar buttons and their proxy. It accepts only ToolbarButtonBase items
 * and ToolbarButtonProxy proxies. For each button it subscribes to DoubleClick and CheckedChanged,
 * marks the sender as the current item and forwards the event to the attached proxy. The Set
 * methods push text, tooltip or checked state to every item.
 */
using System;
using System.Windows.Forms;

namespace LorleZo
{
	public class ToolbarButtonController : ToolbarControlController
	{
		public ToolbarButtonController(string name) : base(name)
		{
		}

		/// <summary>
		/// Items that are not ToolbarButtonBase are ignored without error.
		/// </summary>
		public override void AddItem(IToolbarItem item)
		{
			ToolbarButtonBase button = item as ToolbarButtonBase;
			if (button != null)
			{
				base.AddItem(item);
				button.DoubleClick += new EventHandler(OnDoubleClick);
				button.CheckedChanged += new EventHandler(OnCheckedChanged);
			}
		}
		public override void RemoveItem(IToolbarItem item)
		{
			ToolbarButtonBase button = item as ToolbarButtonBase;
			if (button != null)
			{
				// Unsubscribing with a new delegate works because delegates compare equal when
				// target and method match.
				button.DoubleClick -= new EventHandler(OnDoubleClick);
				button.CheckedChanged -= new EventHandler(OnCheckedChanged);
				base.RemoveItem(item);
			}
		}

		public override void AttachProxy(IToolbarItemProxy proxy)
		{
			ToolbarButtonProxy button = proxy as ToolbarButtonProxy;
			if (button != null)
			{
				// Proxies of any other type are ignored.
				base.AttachProxy(button);
			}
		}

		protected ToolbarButtonProxy ButtonProxy
		{
			get { return (ToolbarButtonProxy)Proxy; }
		}

		internal void SetText(string text)
		{
			foreach (ToolbarButtonBase currButton in Items)
			{
				currButton.Text = text;
			}
		}
		internal void SetToolTip(string toolTip)
		{
			foreach (ToolbarButtonBase currButton in Items)
			{
				currButton.ToolTip = toolTip;
			}
		}
		/// <summary>
		/// Each button whose value actually changes raises CheckedChanged, which comes back to
		/// OnCheckedChanged here and reaches the proxy.
		/// </summary>
		internal void SetChecked(bool check)
		{
			foreach (ToolbarButtonBase currButton in Items)
			{
				currButton.Checked = check;
			}
		}

		private void OnDoubleClick(object sender, EventArgs args)
		{
			// The current item is updated before the proxy is notified, so the proxy sees the
			// sender as current.
			UpdateCurrentButton(sender);

			// notify the proxy observer of the event
			if (IsProxyAttached)
			{
				ButtonProxy.OnDoubleClick(sender, args);
			}
		}
		private void OnCheckedChanged(object sender, EventArgs args)
		{
			UpdateCurrentButton(sender);

			// notify the proxy observer of the event
			if (IsProxyAttached)
			{
				ButtonProxy.OnCheckedChanged(sender, args);
			}
		}
		private void UpdateCurrentButton(object sender)
		{
			ToolbarButtonBase button = sender as ToolbarButtonBase;
			if (button != null)
			{
				UpdateCurrentItem(button);
			}
		}
	}
}
