/*
 * Reserves space in a toolbar as a label whose preferred size is set from outside. It reports a
 * minimum width of zero, no controller and zero spacing on every side, and raises
 * OptimalSizeChanged whenever its size is assigned.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace LorleZo {
	internal class ToolbarPlaceHolder : Label, IToolbarItem {
		Size myOptimalSize = Size.Empty;
		protected SToolbarItemSpacing myToolbarItemSpacing = new SToolbarItemSpacing( 0, 0, 0, 0 );

		public ToolbarPlaceHolder( Size optimalSize ) {
			OptimalSize = optimalSize;
		}

		public Control Control {
			get {
				return this;
			}
		}

		public Size OptimalSize {
			get {
				return myOptimalSize;
			}
			set {
				// Raises the event on every assignment, even an unchanged value; in the
				// constructor no handler is attached yet, so nothing fires.
				myOptimalSize = value;
				if ( OptimalSizeChanged != null) {
					OptimalSizeChanged( this, null );
				}
			}
		}

		public event EventHandler MinWidthChanged;
		public int MinWidth {
			get { return 0; }
		}
		public event EventHandler OptimalSizeChanged;
		protected void FireEvents() {
			if ( OptimalSizeChanged != null ) {
				OptimalSizeChanged( this, null );
			}
			if ( MinWidthChanged != null ) {
				MinWidthChanged( this, null );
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
			get { return this.Name; }
			set { this.Name = value; }
		}

		#endregion
	}
}
