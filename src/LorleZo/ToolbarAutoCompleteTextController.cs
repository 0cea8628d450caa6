/*
 * Manages the ToolbarAutoCompleteTextBox controls that stand for one toolbar item and links them
 * to a ToolbarAutoCompleteTextBoxProxy. AddItem subscribes to a box's events and RemoveItem
 * unsubscribes. Each event handler first marks the sending box as the current item and then
 * forwards the event to the attached proxy. The internal setters called by the proxy apply a value
 * to every box, while Focus and ForceKey act on the current box only.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility;

namespace LorleZo
{
	/// <summary>
	/// Summary description for ToolbarAutoCompleteTextController.
	/// </summary>
	public class ToolbarAutoCompleteTextController : ToolbarControlController
	{
		public ToolbarAutoCompleteTextController( string name ) : base( name )
		{
		}

		/// <summary>
		/// Sync up with the current item
		/// </summary>
		public override void AddItem( IToolbarItem item )
		{
			// Items of any other type are ignored: they are neither added to the base list nor
			// subscribed.
			var acText = item as ToolbarAutoCompleteTextBox;
			if ( acText != null )
			{
				base.AddItem( item );
				acText.TextChanged += OnTextChanged;
				acText.TextChangedByUser += OnTextChangedByUser;
				acText.KeyPress += OnKeyPress;
				acText.EnterKeyPressed += OnEnterKeyPressed;
				acText.RightButtonArrowClick += OnRightButtonArrowClick;
			}
		}

		public override void RemoveItem( IToolbarItem item )
		{
			var acText = item as ToolbarAutoCompleteTextBox;
			if ( acText != null )
			{
				// Handlers are detached before the base removal; a text box's Dispose calls
				// RemoveItem on its controller, so disposal goes through here.
				acText.TextChanged -= OnTextChanged;
				acText.TextChangedByUser -= OnTextChangedByUser;
				acText.KeyPress -= OnKeyPress;
				acText.EnterKeyPressed -= OnEnterKeyPressed;
				acText.RightButtonArrowClick -= OnRightButtonArrowClick;
				base.RemoveItem( item );
			}
		}

		/// <summary>
		/// Sync up with the new proxy
		/// </summary>
		public override void AttachProxy( IToolbarItemProxy proxy )
		{
			// Proxies of any other type are not passed to the base, so the TextBoxProxy cast below
			// only ever sees this proxy type.
			var textBoxProxy = proxy as ToolbarAutoCompleteTextBoxProxy;
			if ( textBoxProxy != null )
			{
				base.AttachProxy( textBoxProxy );
			}
		}

		/// <summary>
		/// Proxy for us
		/// </summary>
		protected ToolbarAutoCompleteTextBoxProxy TextBoxProxy
		{
			get
			{
				return ( ToolbarAutoCompleteTextBoxProxy ) Proxy;
			}
		}

		protected ToolbarAutoCompleteTextBox CurrentTextBox
		{
			get
			{
				return ( ToolbarAutoCompleteTextBox ) CurrentItem;
			}
		}

		/*
		 * Client methods applied to every text box
		 */
		internal void SetText( string text )
		{
			// Setting Text can raise each box's TextChanged, which runs OnTextChanged and makes
			// that box current, so after the loop the current item can be the last box whose text
			// changed.
			foreach ( var item in Items )
			{
				var acText = ( ToolbarAutoCompleteTextBox ) item;
				acText.Text = text;
			}
		}

		internal void SetSelectedIndex( int selectedIndex )
		{
		}

		internal void SetSelectedItem( object selectedItem )
		{
		}

		internal void SetSelectionStart( int selectionStart )
		{
			foreach ( var item in Items )
			{
				var acText = ( ToolbarAutoCompleteTextBox ) item;
				acText.SelectionStart = selectionStart;
			}
		}

		internal void SetSelectionLength( int selectionLength )
		{
			foreach ( var item in Items )
			{
				var acText = ( ToolbarAutoCompleteTextBox ) item;
				acText.SelectionLength = selectionLength;
			}
		}

		internal void SetForeColor( Color color )
		{
			foreach ( var item in Items )
			{
				var acText = ( ToolbarAutoCompleteTextBox ) item;
				acText.ForeColor = color;
			}
		}

		internal void SetStringHistory( StringHistory stringHistory )
		{
			foreach ( var item in Items )
			{
				var acText = ( ToolbarAutoCompleteTextBox ) item;
				acText.StringHistory = stringHistory;
			}
		}

		internal void Items_Clear()
		{
		}

		internal void Items_Add( object item )
		{
		}

		internal void Items_AddRange( object[] items )
		{
		}

		internal void Items_Insert( int index , object item )
		{
		}

		internal void FitOptimalSize()
		{
			foreach ( var item in Items )
			{
				var cb = ( ToolbarAutoCompleteTextBox ) item;
				// Each box measures its popup items against its MinSizeContent and raises
				// OptimalSizeChanged if the result differs.
				cb.FitOptimalSize();
			}
		}

		internal StringHistory StringHistory
		{
			set
			{
				// Each box drops its Changed subscription on the previous history, subscribes to
				// the new one and reloads its MRU list from CompleteHistory; passing null only
				// unsubscribes.
				foreach ( var item in Items )
				{
					var acText = ( ToolbarAutoCompleteTextBox ) item;
					acText.StringHistory = value;
				}
			}
		}

		/// <summary>
		/// Makes specified item most recently used
		/// </summary>
		internal void SetMRUItem( string text )
		{
			// Every box receives the same history from the StringHistory setter, so a shared
			// history gets SetMRUItem once per box; boxes skip null or blank text and boxes
			// without a history.
			foreach ( var item in Items )
			{
				var acText = ( ToolbarAutoCompleteTextBox ) item;
				acText.SetMRUItem( text );
			}
		}

		internal int LookupMode
		{
			set
			{
				foreach ( var item in Items )
				{
					var acText = ( ToolbarAutoCompleteTextBox ) item;
					acText.LookupMode = value;
				}
			}
		}

		internal AutoCompleteSymbol[] LookupList
		{
			set
			{
				foreach ( var item in Items )
				{
					var acText = ( ToolbarAutoCompleteTextBox ) item;
					acText.LookupList = value;
				}
			}
		}

		internal void SelectAll()
		{
			foreach ( var item in Items )
			{
				var acText = ( ToolbarAutoCompleteTextBox ) item;
				acText.SelectAll();
			}
		}

		internal void Focus()
		{
			if ( HasCurrentItem )
			{
				CurrentTextBox.Focus();
			}
		}


		internal void ForceKey( char key )
		{
			if ( HasCurrentItem )
			{
				CurrentTextBox.ForceKey( key );
			}
		}

		/*
		 * Proxy events against our models forward them to the Proxy
		 */

		private void OnTextChanged( object sender , EventArgs args )
		{
			// The current item is updated before forwarding, so a proxy handler that reads Text or
			// the selection gets the sending box's values.
			UpdateCurrentTextBox( sender );
			if ( IsProxyAttached )
			{
				TextBoxProxy.OnTextChanged( sender , args );
			}
		}

		private void OnTextChangedByUser( object sender , EventArgs args )
		{
			UpdateCurrentTextBox( sender );
			if ( IsProxyAttached )
			{
				TextBoxProxy.OnTextChangedByUser( sender , args );
			}
		}

		private void OnKeyPress( object sender , KeyPressEventArgs args )
		{
			UpdateCurrentTextBox( sender );
			if ( IsProxyAttached )
			{
				TextBoxProxy.OnKeyPress( sender , args );
			}
		}

		private void OnEnterKeyPressed( object sender , EventArgs args )
		{
			UpdateCurrentTextBox( sender );
			if ( IsProxyAttached )
			{
				TextBoxProxy.OnEnterKeyPressed( sender , args );
			}
		}

		private void OnSelectedValueChanged( object sender , EventArgs args )
		{
			UpdateCurrentTextBox( sender );
			if ( IsProxyAttached )
			{
				TextBoxProxy.OnSelectedValueChanged( sender , args );
			}
		}

		private void OnSelectionChangeCommitted( object sender , EventArgs args )
		{
			UpdateCurrentTextBox( sender );
			if ( IsProxyAttached )
			{
				TextBoxProxy.OnSelectionChangeCommitted( sender , args );
			}
		}

		private void OnSelectedIndexChanged( object sender , EventArgs args )
		{
			UpdateCurrentTextBox( sender );
			if ( IsProxyAttached )
			{
				TextBoxProxy.OnSelectedIndexChanged( sender , args );
			}
		}

		private void UpdateCurrentTextBox( object sender )
		{
			// Senders of any other type leave the current item unchanged.
			var comboBox = sender as ToolbarAutoCompleteTextBox;
			if ( comboBox != null )
			{
				UpdateCurrentItem( comboBox );
			}
		}

		private void OnRightButtonArrowClick( object sender , EventArgs e )
		{
			// Unlike the other handlers, this one forwards without changing the current item.
			if ( IsProxyAttached )
			{
				TextBoxProxy.OnArrowRMBClick( sender , e );
			}
		}
	}
}
