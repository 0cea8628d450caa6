/*
 * Adds adjustable minimum and maximum widths to the toolbar text box, raising an event when either
 * bound is set to a new value.
 */
using System;

namespace LorleZo
{
	/// <summary>
	/// Summary description for ToolbarVariableWidthTextBox.
	/// </summary>
	public class ToolbarVariableWidthTextBox: ToolbarTextBox, IVariableWidth
	{
		private EventHandler myMinWidthChangedEvent;
		private int myMinWidth;
		/// <summary>
		/// The maximum starts at Int32.MaxValue, so there is no upper bound until one is set.
		/// </summary>
		private int myMaxWidth = Int32.MaxValue;

		public ToolbarVariableWidthTextBox()
		{
			// The minimum starts at the inner text box's width as it is after the base
			// constructors have run.
			myMinWidth = TextBox.Width;
		}
		
		#region IVariableWidth Members

		public event EventHandler MinWidthChanged
		{
			add { myMinWidthChangedEvent += value; }
			remove { myMinWidthChangedEvent -= value; }
		}

		protected void OnMinWidthChanged()
		{
			if (myMinWidthChangedEvent != null)
			{
				myMinWidthChangedEvent(this, null);
			}
		}

		public int MinWidth
		{
			get { return myMinWidth; }
			set
			{
				if (myMinWidth == value)
				{
					return;
				}
				myMinWidth = value;
				OnMinWidthChanged();
			}
		}

		public int MaxWidth
		{
			get { return myMaxWidth; }
			set
			{
				if (myMaxWidth == value)
				{
					return;
				}
				myMaxWidth = value;
				OnMinWidthChanged();
			}
		}
		#endregion
	}
}
