/*
 * Part of the ToolbarDatePickerProxy class: typed views of the controller and current item, which
 * use as and return null on a type mismatch, plus PropagateState, which pushes the stored date
 * value into a picker and refits its size.
 */
using System;
using System.Windows.Forms;
using DalleZo.Utility;


namespace LorleZo
{
	/// <summary>
	/// Proxy class for ToolbarDatePicker
	/// </summary>
	public partial class ToolbarDatePickerProxy : ToolbarControlProxy
	{
		private ToolbarDatePickerController TypedController
		{
			get
			{
				return Controller as ToolbarDatePickerController;
			}
		}

		private ToolbarDatePicker TypedCurrentItem
		{
			get
			{
				return CurrentItem as ToolbarDatePicker;
			}
		}

		/*
		 * IToolbarItemProxy specs
		 */

		/// <summary>
		/// Push out state
		/// </summary>
		protected internal override void PropagateState( Control control )
		{
			base.PropagateState( control );
			var dp = control as ToolbarDatePicker;
			// Controls that are not a ToolbarDatePicker receive only the base state.
			if ( dp != null )
			{
				dp.Value = myValue;
				dp.FitOptimalSize();
			}
		}
	}
}
