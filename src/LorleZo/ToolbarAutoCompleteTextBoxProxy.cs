/*
 * Holds the state of one logical auto-complete toolbar text box and hands it to the controller
 * that drives the real controls. Setters always record the value in a backing field and, when
 * attached, ask the controller to apply it. Getters read the current text box when there is one
 * and otherwise return the backing field. PropagateState pushes the backing fields into a control,
 * and PickState copies them back, so the state carries over from one control to the next. The
 * controller calls the internal On* methods to raise the public events for clients.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using DalleZo.Utility;

namespace LorleZo
{
	/// <summary>
	/// Summary description for ToolbarAutoCompleteTextBoxProxy.
	/// </summary>
	public class ToolbarAutoCompleteTextBoxProxy : ToolbarControlProxy
	{
		public ToolbarAutoCompleteTextBoxProxy( string name ) : base( name )
		{
		}

		/*
		 * Backing state
		 */
		private string myText = "";
		private int mySelectedIndex = -1;
		private object mySelectedItem = null;
		private int mySelectionStart = 0;
		private int mySelectionLength = 0;
		/// <summary>
		/// Color.Empty is pushed to each control by PropagateState; for a WinForms control that
		/// leaves ForeColor taken from its parent.
		/// </summary>
		private Color myForeColor = Color.Empty;
		private ArrayList myItems = null;

		/*
		 * Client events
		 */
		public event EventHandler TextChanged;

		public event EventHandler TextChangedByUser;

		public event KeyPressEventHandler KeyPress;

		public event EventHandler EnterKeyPressed;

		public event EventHandler SelectedValueChanged;

		public event EventHandler SelectionChangeCommitted;

		public event EventHandler SelectedIndexChanged;

		/// <summary>
		/// Raised from the controller's handler for a box's RightButtonArrowClick.
		/// </summary>
		public event EventHandler ArrowRMBClick;

		/*
		 * Implementation to search out each event handler
		 * and fire.
		 */
		internal void OnTextChanged( object sender , EventArgs args )
		{
			// The null check covers the case where no client has subscribed; sender is the
			// originating text box passed through by the controller, not this proxy.
			if ( TextChanged != null )
			{
				TextChanged( sender , args );
			}
		}

		internal void OnTextChangedByUser( object sender , EventArgs args )
		{
			if ( TextChangedByUser != null )
			{
				TextChangedByUser( sender , args );
			}
		}

		internal void OnKeyPress( object sender , KeyPressEventArgs args )
		{
			if ( KeyPress != null )
			{
				KeyPress( sender , args );
			}
		}

		internal void OnEnterKeyPressed( object sender , EventArgs args )
		{
			if ( EnterKeyPressed != null )
			{
				EnterKeyPressed( sender , args );
			}
		}

		internal void OnSelectedValueChanged( object sender , EventArgs args )
		{
			if ( SelectedValueChanged != null )
			{
				SelectedValueChanged( sender , args );
			}
		}

		internal void OnSelectionChangeCommitted( object sender , EventArgs args )
		{
			if ( SelectionChangeCommitted != null )
			{
				SelectionChangeCommitted( sender , args );
			}
		}

		internal void OnSelectedIndexChanged( object sender , EventArgs args )
		{
			if ( SelectedIndexChanged != null )
			{
				SelectedIndexChanged( sender , args );
			}
		}

		internal void OnArrowRMBClick( object sender , EventArgs args )
		{
			if ( ArrowRMBClick != null )
			{
				ArrowRMBClick( sender , args );
			}
		}

		/// <summary>
		/// ToolbarAutoCompleteTextController
		/// </summary>
		protected ToolbarAutoCompleteTextController TextBoxController
		{
			get
			{
				// Direct cast, so a controller of any other type throws InvalidCastException;
				// every use below sits behind IsAttached.
				return ( ToolbarAutoCompleteTextController ) Controller;
			}
		}

		/// <summary>
		/// The ToolbarAutoCompleteTextBox that is currently active
		/// </summary>
		public ToolbarAutoCompleteTextBox CurrentTextBox
		{
			get
			{
				return ( ToolbarAutoCompleteTextBox ) CurrentItem;
			}
		}

		/// <summary>
		/// The Text property of the currently selected ToolbarAutoCompleteTextBox
		/// </summary>
		public string Text
		{
			get
			{
				if ( !HasCurrentItem )
				{
					// With no current text box, this is the last value set here or picked from a
					// control.
					return myText;
				}
				return CurrentTextBox.Text;
			}
			set
			{
				// Stored even when detached, so the next PropagateState applies it to whichever
				// control attaches.
				myText = value;
				if ( IsAttached )
				{
					// The controller writes the text to every text box it owns, not only the
					// current one.
					TextBoxController.SetText( value );
				}
			}
		}

		/// <summary>
		/// The SelectedItem property of the currently selected ToolbarAutoCompleteTextBox
		/// </summary>
		public object SelectedItem
		{
			get
			{
				if ( !HasCurrentItem )
				{
					return mySelectedItem;
				}
				return CurrentTextBox.SelectedItem;
			}
			set
			{
				mySelectedItem = value;
				if ( IsAttached )
				{
					TextBoxController.SetSelectedItem( value );
				}
			}
		}

		public int SelectionStart
		{
			get
			{
				if ( !HasCurrentItem )
				{
					return mySelectionStart;
				}
				return CurrentTextBox.SelectionStart;
			}
			set
			{
				mySelectionStart = value;
				if ( IsAttached )
				{
					TextBoxController.SetSelectionStart( value );
				}
			}
		}

		public int SelectionLength
		{
			get
			{
				if ( !HasCurrentItem )
				{
					return mySelectionLength;
				}
				return CurrentTextBox.SelectionLength;
			}
			set
			{
				mySelectionLength = value;
				if ( IsAttached )
				{
					TextBoxController.SetSelectionLength( value );
				}
			}
		}

		/// <summary>
		/// Color of the text in the underlying controls
		/// </summary>
		public Color ForeColor
		{
			get
			{
				if ( !HasCurrentItem )
				{
					return myForeColor;
				}
				return CurrentTextBox.ForeColor;
			}
			set
			{
				myForeColor = value;
				if ( IsAttached )
				{
					TextBoxController.SetForeColor( value );
				}
			}
		}

		public StringHistory StringHistory
		{
			set
			{
				// Nothing is stored here, so a history set while detached is not applied later;
				// LookupMode and LookupList below behave the same way.
				if ( IsAttached )
				{
					TextBoxController.StringHistory = value;
				}
			}
		}

		public void FitOptimalSize()
		{
			if ( IsAttached )
			{
				TextBoxController.FitOptimalSize();
			}
		}

		public void SetMRUItem( string text )
		{
			if ( IsAttached )
			{
				TextBoxController.SetMRUItem( text );
			}
		}

		public int LookupMode
		{
			set
			{
				if ( IsAttached )
				{
					TextBoxController.LookupMode = value;
				}
			}
		}

		public AutoCompleteSymbol[] LookupList
		{
			set
			{
				if ( IsAttached )
				{
					TextBoxController.LookupList = value;
				}
			}
		}

		public void SelectAll()
		{
			if ( IsAttached )
			{
				TextBoxController.SelectAll();
			}
		}

		public void Focus()
		{
			if ( IsAttached )
			{
				// The controller applies Focus and ForceKey only to its current text box and does
				// nothing when there is none.
				TextBoxController.Focus();
			}
		}

		public void ForceKey( char key )
		{
			if ( IsAttached )
			{
				TextBoxController.ForceKey( key );
			}
		}

		/// <summary>
		/// Push out state
		/// </summary>
		protected internal override void PropagateState( Control control )
		{
			base.PropagateState( control );
			// Direct cast; a control that is not a ToolbarAutoCompleteTextBox throws here, after
			// the base state has already been pushed.
			var acText = ( ToolbarAutoCompleteTextBox ) control;

			if ( myItems != null )
			{
				acText.FitOptimalSize();
			}

			if ( myFirstAttach )
			{
				// Because propDefined is false, the first attach also assigns myText, then clears
				// myFirstAttach; later attaches take the else branch, so each attach writes the
				// stored text.
				bool propDefined = false;
				if ( myText != "" || !propDefined )
				{
					acText.Text = myText;
				}
				myFirstAttach = false;
			}
				// keep in sync...
			else
			{
				acText.Text = myText;
			}

			// The selection is restored only when the proxy is enabled and there is text, e.g.
			// with myText "" the control keeps its own selection.
			if ( Enabled && myText.Length > 0 )
			{
				acText.SelectionStart = mySelectionStart;
				acText.SelectionLength = mySelectionLength;
			}
			acText.ForeColor = myForeColor;
		}

		private bool myFirstAttach = true;


		/// <summary>
		/// Pull in state
		/// </summary>
		protected internal override void PickState( Control control )
		{
			base.PickState( control );
			var acText = ( ToolbarAutoCompleteTextBox ) control;
			// The text, selection and color are copied back so a later PropagateState can restore
			// them on another control.
			myText = acText.Text;
			mySelectionStart = acText.SelectionStart;
			mySelectionLength = acText.SelectionLength;
			myForeColor = acText.ForeColor;
		}
	}
}
