/*
 * Text combo box that exposes a minimum and maximum width and raises MinWidthChanged when either
 * value actually changes. The minimum starts at the control's width after construction, and the
 * maximum starts at int.MaxValue.
 */
using System;
using System.Drawing.Design;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using LorleZo;

namespace LorleZo
{
	public class ToolbarVariableWidthTextComboBox : ToolbarTextComboBox,
		IVariableWidth
	{
		#region IVariableWidth Members

		private EventHandler MinWidthChangedEvent;
		public event EventHandler MinWidthChanged { add { MinWidthChangedEvent += value; } remove { MinWidthChangedEvent -= value; } }

		protected void OnMinWidthChanged()
		{
			if (MinWidthChangedEvent != null) MinWidthChangedEvent(this, null);
		}

		private int myMinWidth;
		public int MinWidth
		{
			get { return myMinWidth; }
			set
			{
				if (myMinWidth == value) return;
				myMinWidth = value;
				OnMinWidthChanged();
			}
		}

		private int myMaxWidth = int.MaxValue;
		public int MaxWidth
		{
			get { return myMaxWidth; }
			set
			{
				if (myMaxWidth == value) return;
				myMaxWidth = value;
				// Setting MaxWidth also raises MinWidthChanged.
				OnMinWidthChanged();
			}
		}

		#endregion

		public ToolbarVariableWidthTextComboBox()
			: base()
		{
			// ComboBox returns this control, so this is the width left by base construction.
			myMinWidth = ComboBox.Width;
		}
	}
}
