using System;

namespace LorleZo
{
	/// <summary>
	/// Summary description for ToolbarTextBox.
	/// </summary>
	public class ToolbarTextBox : ToolbarTextBoxControl, IToolbarItem, IDisposable
	{
		private EventHandler myOptimalSizeChangedEvent;
		private System.Drawing.Size myOptimalSize;
		private IToolbarItemController myController;
		protected SToolbarItemSpacing myToolbarItemSpacing = new SToolbarItemSpacing(1,1,1,0);

		public ToolbarTextBox()
		{
			myOptimalSize = Size;
			// The optimal height is 4 pixels taller than the control, leaving room for the toolbar
			// item spacing.
			myOptimalSize.Height += 4;
		}

		#region IToolbarItem Members

		public System.Windows.Forms.Control Control
		{
			get { return this; }
		}

		public System.Drawing.Size OptimalSize
		{
			get { return myOptimalSize; }
			set
			{
				if (myOptimalSize == value)
				{
					return;
				}
				myOptimalSize = value;
				OnOptimalSizeChanged();
			}
		}
		public int OptimalWidth
		{
			get { return OptimalSize.Width; }
			set { OptimalSize = new System.Drawing.Size(value, OptimalSize.Height); }
		}

		public event System.EventHandler OptimalSizeChanged
		{
			add { myOptimalSizeChangedEvent += value; }
			remove { myOptimalSizeChangedEvent -= value; }
		}
		protected void OnOptimalSizeChanged()
		{
			if (myOptimalSizeChangedEvent != null)
			{
				myOptimalSizeChangedEvent(this, null);
			}
		}
		protected override void Dispose( bool disposing )
		{
			if (disposing && myController != null)
			{
				// The item detaches from its controller on explicit Dispose calls only.
				myController.RemoveItem(this);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Get or sets the back reference to the item controller.
		/// This is useful objects inside the toolbaritem can throw 
		/// events that would possibly be handled by a controller.
		/// </summary>
		public IToolbarItemController Controller
		{
			get { return myController; }
			set { myController = value; }
		}
		
		public SToolbarItemSpacing ToolbarItemSpacing
		{ get { return myToolbarItemSpacing; } }

		string IToolbarItem.Name
		{
			get { return this.Name; }
			set { this.Name = value; }
		}

		#endregion
	}
}
