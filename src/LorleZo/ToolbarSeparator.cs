/*
 * Draws a one-pixel line through the middle of a small control to separate toolbar items.
 * IsVertical picks the line's direction; changing it raises OptimalSizeChanged and repaints, and
 * resizing also repaints so the line stays centered.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorleZo {
	public class ToolbarSeparator : Control, IToolbarItem {
		private const int SEPARATOR_WIDTH = 3;

		private bool myIsVertical;
		protected SToolbarItemSpacing myToolbarItemSpacing = new SToolbarItemSpacing( 0, 0, 0, 0 );

		public ToolbarSeparator() {
			InitControl();
		}

		public ToolbarSeparator( bool isVertical ) {
			myIsVertical = isVertical;
			InitControl();
		}

		private void InitControl() {
			// Custom painting inside WM_PAINT, double-buffered to avoid flicker; Tab skips the
			// separator.
			SetStyle( ControlStyles.UserPaint, true );
			SetStyle( ControlStyles.AllPaintingInWmPaint, true );
			SetStyle( ControlStyles.DoubleBuffer, true );
			TabStop = false;
		}

		public bool IsVertical {
			get {
				return myIsVertical;
			}
			set {
				// Same-value assignments return early, so listeners hear only of real changes.
				if ( value == myIsVertical ) {
					return;
				}

				myIsVertical = value;

				OnOptimalSizeChanged();
			}
		}

		public Control Control {
			get {
				return this;
			}
		}

		public Size OptimalSize {
			get {
				if ( IsVertical ) {
					return new Size( SEPARATOR_WIDTH, SEPARATOR_WIDTH );
				} else {
					return new Size( SEPARATOR_WIDTH, SEPARATOR_WIDTH );
				}
			}
		}

		public event EventHandler OptimalSizeChanged;
		protected virtual void OnOptimalSizeChanged() {
			if ( OptimalSizeChanged != null ) {
				OptimalSizeChanged( this, null );
			}
			Invalidate();
		}

		protected override void OnResize( System.EventArgs e ) {
			base.OnResize( e );
			Invalidate();
		}

		// Paint a line at the Middle of the control.
		protected override void OnPaint( PaintEventArgs e ) {
			Pen penDark = SystemPens.ControlDark;

			// With IsVertical a horizontal line crosses the middle row; otherwise a vertical line
			// runs down the middle column. For a 3 by 20 client with IsVertical false, middle is
			// (0+3)/2 = 1 and the line runs from y 0 to 20.
			Rectangle rectClient = this.ClientRectangle;
			if ( IsVertical ) {
				int middle = ( rectClient.Top + rectClient.Bottom ) / 2;
				int left = rectClient.Left;
				int right = rectClient.Right;

				// Skips drawing when the client area has no width.
				if ( left < right ) {
					e.Graphics.DrawLine( penDark, left, middle, right, middle );
				}
			} else {
				int middle = ( rectClient.Left + rectClient.Right ) / 2;
				// Here left and right hold the top and bottom edges.
				int left = rectClient.Top;
				int right = rectClient.Bottom;

				if ( left < right ) {
					e.Graphics.DrawLine( penDark, middle, left, middle, right );
				}
			}
		}

		#region IToolbarItem Members

		public SToolbarItemSpacing ToolbarItemSpacing {
			get { return myToolbarItemSpacing; }
		}

		public IToolbarItemController Controller {
			get { return null; }
			set {}
		}

		string IToolbarItem.Name {
			get { return Name; }
			set { Name = value; }
		}

		#endregion
	}
}
