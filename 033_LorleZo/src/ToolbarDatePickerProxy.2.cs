using System;
using System.Windows.Forms;
using DalleZo.Utility;
using UtilityLibrary.WinControls.Utility;


namespace LorleZo
{
	/// <summary>
	/// Proxy class for ToolbarDatePicker
	/// </summary>
	public class ToolbarDatePickerProxy : ToolbarControlProxy
	{
		/// <summary>
		/// State
		/// </summary>
		private Date				myValue;


		/// <summary>
		/// Construct using unique name
		/// </summary>
		public ToolbarDatePickerProxy( string name ) : base( name )
		{
		}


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

		/// <summary>
		/// Value
		/// </summary>
		public Date Value
		{
			get
			{
				// With a live item the item is the truth; the cached value is only read while no
				// item is current.
				if ( HasCurrentItem )
				{
					return TypedCurrentItem.Value;
				}
				return myValue;
			}
			set
			{
				// The cache is written first so an item attached later still receives the value
				// through PropagateState.
				myValue = value;
				if ( IsAttached )
				{
					TypedController.SetValue( value );
				}
			}
		}

		/// <summary>
		/// Fire an event when Value property is changed
		/// </summary>
		public event EventHandler ValueChanged;

		/// <summary>
		/// Propagate the change event from ToolbarDatePicker to the event handlers
		/// of the proxy's ValueChanged
		/// </summary>
		internal void OnValueChanged( object sender , EventArgs ea )
		{
			if ( ValueChanged != null )
			{
				ValueChanged( sender , ea );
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
			if ( dp != null )
			{
				// The value is pushed before sizing so FitOptimalSize measures the new content.
				dp.Value = myValue;
				dp.FitOptimalSize();
			}
		}

		/// <summary>
		/// Pull in state
		/// </summary>
		protected internal override void PickState( Control control )
		{
			base.PickState( control );
			// The cast is unchecked here, unlike PropagateState: a control that is not a
			// ToolbarDatePicker throws NullReferenceException.
			myValue = ( control as ToolbarDatePicker ).Value;
		}
	}
}
