using System.Windows.Forms;
using System.Drawing;
/**********************************************************
    class MyVSplitter

Purpose:	Splitting control elements visually, supporting resizing
            of the parent control's elements when the mouse is dragged.
			Supports auto-positioning when double-clicked.

Comments:   Defines a simple icon to drag controls.
			Includes the code to communicate with parent's Form's methods
			in order to notify for the splitter's movement.
**********************************************************/

delegate void MyVSplitterEventHandler(object sender);
delegate void MyVSplitterDxEventHandler(object sender, int dx);

namespace DalleZo.Avalanche.QuotesPlugIn
{
	/// <summary>
	/// A special control that when the mouse is dragged,
	/// resized size of one element (left one) and the position of another (right) -- 
	/// both elements (and the splitter) are within the same parent control.
	/// </summary>
	internal class MyVSplitter : Control
	{
		#region Member Variables and Events

		public event MyVSplitterEventHandler AutoSizeRequest;
		public event MyVSplitterEventHandler BeginManualResize;
		public event MyVSplitterDxEventHandler ManualSizeRequest;
		public event MyVSplitterEventHandler EndManualResize;

		private bool myManualResizeStarted;
		private int myLastXPos;

		#endregion

		#region Construction

		/// <summary>
		/// Initializes with all the defaults.
		/// </summary>
		public MyVSplitter()
		{
			Cursor = Cursors.VSplit;
			// A splitter in the tab order would take focus away from the columns it sits between.
			this.TabStop = false; // Prevents it from extracting focus while tabbing
			BackColor = Color.DarkGray;
		}

		#endregion

		#region Mouse Handling

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Cleared on every press, so a double-click never ends a drag it did not start.
			myManualResizeStarted = false;

			if (e.Button == MouseButtons.Left)
			{
				// The second click of a double-click only raises the autosize request. It does not
				// capture the mouse, so no drag follows it.
				if (e.Clicks > 1)
				{
					if (AutoSizeRequest != null)
						AutoSizeRequest(this);
				}
				else
				{
					Capture = true;
					// Measured in parent coordinates because the splitter itself moves while being
					// dragged, and its own coordinates would shift with it.
					myLastXPos = CurrentMouseX;
				}
			}	
			
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (Capture && ManualSizeRequest != null)
			{
				int currentMouseX = CurrentMouseX;
				int dx = currentMouseX - myLastXPos;

				if (dx != 0)
				{
					// The base position is updated only when the mouse really moves, so each event
					// sends a step relative to the last one, not a running total.
					myLastXPos = currentMouseX;

					if (!myManualResizeStarted)
					{
						// BeginManualResize is raised on the first real movement, not on
						// mouse-down, so a plain click produces no begin and end pair.
						myManualResizeStarted = true;
						if (BeginManualResize != null)
							BeginManualResize(this);
					}

					ManualSizeRequest(this, dx); // Resize the Parent form to where the mouse resides
				}
			}

			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (Capture)
			{
				Capture = false;

				if (myManualResizeStarted && EndManualResize != null)
					EndManualResize(this);
			}

			myManualResizeStarted = false;
			base.OnMouseUp(e);
		}

		#endregion

		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
		}

		#endregion

		#region Helper Properties

		/// <summary>
		/// Returns current mouse position as relative to the top-left corner of
		/// the parent.
		/// </summary>
		private int CurrentMouseX
		{
			// Parent must be set; a splitter without a parent throws here.
			get { return Parent.PointToClient(MousePosition).X; }
		}

		#endregion
	}
}
