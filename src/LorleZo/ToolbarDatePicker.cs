/*
 * Date picker used as a toolbar item. It exposes the DalleZo Date type instead of DateTime and
 * maps an undefined date to an unchecked check box. It reports an optimal size measured from its
 * font and holds its link to a controller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility;

namespace LorleZo {
	public class ToolbarDatePicker : FlatDateTimePicker, IToolbarItem {
		#region Constructors

		public ToolbarDatePicker() : base() {
			// The check box is what stands for an undefined date, so it must be shown; assigning
			// Undefined two lines later leaves the picker unchecked.
			ShowCheckBox = true;
			Format = DateTimePickerFormat.Short;
			Value = Date.Undefined;

			// Starts as the control's current size until FitOptimalSize measures a new one.
			myOptimalSize = Size;

			TabStop = true;
		}

		#endregion

		#region DalleZo's Date

		public Date Value {
			get {
				if (Checked) {
					return Date.From(base.Value);
				}

				return Date.Undefined;
			}

			set {
				// Undefined only unchecks the box; the underlying DateTime keeps its last value,
				// which the getter returns again once the box is checked.
				if (value.IsUndefined) {
					Checked = false;
				} else {
					base.Value = value.ToDateTime();
					Checked = true;
				}
			}
		}

		#endregion

		#region IToolbarItem Members

		public Size OptimalSize {
			get {
				return myOptimalSize;
			}

			set {
				// Equal sizes return early, so OptimalSizeChanged fires only on a real change.
				if (myOptimalSize == value) {
					return;
				}

				myOptimalSize = value;
				OnOptimalSizeChanged();
			}
		}

		public void FitOptimalSize() {

			// Uses the inherited text-plus-button measurement, which needs a Graphics from the
			// live control for its font metrics.
			using (Graphics g = CreateGraphics()) {
				OptimalSize = calcOptimalSize(g);
			}
		}

		public event EventHandler OptimalSizeChanged;

		protected void OnOptimalSizeChanged() {
			if (OptimalSizeChanged != null) {
				// Raised with null event arguments.
				OptimalSizeChanged(this, null);
			}
		}

		protected override void OnValueChanged(EventArgs eventargs) {
			base.OnValueChanged(eventargs);
		}

		public SToolbarItemSpacing ToolbarItemSpacing {
			get {
				return myToolbarItemSpacing;
			}
		}

		public IToolbarItemController Controller {
			get {
				return myController;
			}

			set {
				myController = value;
			}
		}

		public Control Control {
			get {
				return this;
			}
		}

		string IToolbarItem.Name {
			get {
				return this.Name;
			}

			set {
				this.Name = value;
			}
		}

		#endregion

		#region Variables

		private Size myOptimalSize;

		protected SToolbarItemSpacing myToolbarItemSpacing =
			new SToolbarItemSpacing(1, 1, 1, 0);

		private IToolbarItemController myController;

		#endregion

	}
}
