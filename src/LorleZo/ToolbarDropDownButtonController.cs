/*
 * Controller that accepts only ToolbarDropDownButton items and a ToolbarDropDownButtonProxy. Items
 * or proxies of other types are ignored without error. It subscribes to each added button's
 * DropDown event and unsubscribes on removal. When a drop-down happens, it marks the sender as the
 * current item and then forwards the event to the attached proxy. The internal setters apply text,
 * font and image to every item in Items.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using LorleZo;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility;

namespace LorleZo
{
	public class ToolbarDropDownButtonController
		: ToolbarControlController
	{
		public ToolbarDropDownButtonController(string name)
			: base(name)
		{
		}

		public override void AddItem(IToolbarItem item)
		{
			ToolbarDropDownButton ddb = item as ToolbarDropDownButton;
			if (ddb != null)
			{
				base.AddItem(item);
				// This subscription is paired with the unsubscribe in RemoveItem, which detaches
				// the handler before the base removal.
				ddb.DropDown += OnDropDown;
			}
		}
		public override void RemoveItem(IToolbarItem item)
		{
			ToolbarDropDownButton ddb = item as ToolbarDropDownButton;
			if (ddb != null)
			{
				ddb.DropDown -= OnDropDown;
				base.RemoveItem(item);
			}
		}

		public override void AttachProxy(IToolbarItemProxy proxy)
		{
			ToolbarDropDownButtonProxy ddbp = proxy as ToolbarDropDownButtonProxy;
			// A proxy of any other type is not attached, and no error is raised.
			if (ddbp != null)
			{
				base.AttachProxy(ddbp);
			}
		}

		protected ToolbarDropDownButtonProxy DropDownButtonProxy { get { return (ToolbarDropDownButtonProxy)Proxy; } }

		internal void SetText(string text)
		{
			// The foreach cast relies on AddItem admitting only ToolbarDropDownButton items.
			foreach (ToolbarDropDownButton ddb in Items)
			{
				ddb.Text = text;
			}
		}
		internal void SetFont(Font font)
		{
			foreach (ToolbarDropDownButton ddb in Items)
			{
				ddb.Font = font;
			}
		}
		internal void SetImage(Image image, bool takeOwnership)
		{
			foreach (ToolbarDropDownButton ddb in Items)
			{
				ddb.SetImage(image, takeOwnership);
			}
		}
		internal void ClearImage()
		{
			foreach (ToolbarDropDownButton ddb in Items)
			{
				ddb.ClearImage();
			}
		}

		private void OnDropDown(object sender, EventArgs args)
		{
			// The current item is updated first, so proxy handlers see the sender through
			// CurrentDropDownButton.
			UpdateCurrentDropDownButton(sender);
			if (IsProxyAttached) DropDownButtonProxy.OnDropDown(sender, args);
		}

		private void UpdateCurrentDropDownButton(object sender)
		{
			ToolbarDropDownButton ddb = sender as ToolbarDropDownButton;
			if (ddb != null) UpdateCurrentItem(ddb);
		}
	}

}
