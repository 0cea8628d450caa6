/*
 * Stands in for a toolbar drop-down button, caching its text and font while no button is attached.
 * Getters read the current attached button when there is one and fall back to the cache otherwise.
 * Setters update the cache and forward the value through the controller when attached. Images are
 * not cached, only forwarded. PickState and PropagateState copy the cached values from a control
 * and onto a control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using LorleZo;
using DalleZo.Windows.Forms.Utility;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace LorleZo
{
	public class ToolbarDropDownButtonProxy
		: ToolbarControlProxy
	{
		private EventHandler DropDownEvent;
		public event EventHandler DropDown
		{
			add { DropDownEvent += value; }
			remove { DropDownEvent -= value; }
		}

		protected ToolbarDropDownButtonController DropDownButtonController { get { return (ToolbarDropDownButtonController)Controller; } }
		public ToolbarDropDownButton CurrentDropDownButton { get { return (ToolbarDropDownButton)CurrentItem; } }

		public ToolbarDropDownButtonProxy(string name)
			: base(name)
		{
		}

		internal void OnDropDown(object sender, EventArgs args)
		{
			// The controller calls this after it has made the sender the current item.
			if (DropDownEvent != null) DropDownEvent(sender, args);
		}

		private string myText = null;
		public string Text
		{
			get
			{
				string text = HasCurrentItem ? CurrentDropDownButton.Text : myText;
				if (text == null) return "";
				return text;
			}
			set
			{
				myText = value;
				if (IsAttached) DropDownButtonController.SetText(value);
			}
		}
		/// <summary>
		/// The font starts as MenuFont.Instance, so a newly attached button gets that font even if
		/// Font was never set.
		/// </summary>
		private Font myFont = MenuFont.Instance;
		public Font Font
		{
			// Unlike Text, a null font is returned as it is.
			get { return HasCurrentItem ? CurrentDropDownButton.Font : myFont; }
			set
			{
				myFont = value;
				if (IsAttached) DropDownButtonController.SetFont(value);
			}
		}
		public void SetImage(Image image, bool takeOwnership)
		{
			// Images are not cached: a call made while detached has no effect and is not reapplied
			// on a later attach.
			if (IsAttached) DropDownButtonController.SetImage(image, takeOwnership);
		}
		public void ClearImage()
		{
			if (IsAttached) DropDownButtonController.ClearImage();
		}

		/// <summary>
		/// Used by the controller classes to attach a toolbar item back and forth.
		/// </summary>
		protected internal override void PropagateState(System.Windows.Forms.Control control)
		{
			base.PropagateState(control);

			ToolbarDropDownButton itemControl = (ToolbarDropDownButton)control;
			// Text is applied only when it has been set, while the font is always applied.
			if (myText != null) itemControl.Text = myText;
			itemControl.Font = myFont;
		}

		/// <summary>
		/// Used by the controller classes to attach a button back and forth.
		/// </summary>
		protected internal override void PickState(System.Windows.Forms.Control control)
		{
			base.PickState(control);

			ToolbarDropDownButton itemControl = (ToolbarDropDownButton)control;
			myText = itemControl.Text;
			myFont = itemControl.Font;
		}
	}

}
