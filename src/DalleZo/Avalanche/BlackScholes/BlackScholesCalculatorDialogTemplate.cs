/*
 * Registers the option calculator as a plug-in form template. It creates
 * BlackScholesCalculatorDialog windows and saves or restores them, offers a "What-if for" menu
 * entry to other forms, and defines a toolbar holding a single upper-case symbol combo box. The
 * symbol history is static, so every combo box the template creates shares it, and it is saved and
 * restored with the template data under "MRUList". BlackScholesFormToolbar is the per-form side:
 * it reaches the combo box through a proxy named by the same constant and raises
 * CurrentSymbolChanged when the user presses Enter or commits a selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;

using LorleZo;
using UtilityLibrary.WinControls;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Avalanche.KitSupport;
using AvalancheResources;

namespace DalleZo.Avalanche.BlackScholes
{
	[PlugIn.Order(40, 9)]
	public class BlackScholesFormTemplate : FormTemplate, IMenuFormSingleSymbolHandler
	{
		private const string BLACK_SHOLES_TOOLBAR = "Option Calculator (Black Scholes)";
		public const string SYMBOL_ENTRY_COMBO_BOX = "QuotesCalculatorSymbolEntryComboBox";

		/// <summary>
		/// The single template object.
		/// </summary>
		public static readonly BlackScholesFormTemplate Instance = new BlackScholesFormTemplate();

		/// <summary>
		/// One history shared by every symbol combo box built in CreateToolbarItem; it is persisted
		/// through SerializeTemplateData.
		/// </summary>
		private static StringHistory ourSymbolHistory = new StringHistory();

		public override void Dispose()
		{
			base.Dispose();
		}

		public override AvalancheForm NewForm(Kit kit)
		{
			return new BlackScholesCalculatorDialog();
		}

		public override void SerializeForm(System.Runtime.Serialization.IFormatter formatter,System.IO.Stream stream, AvalancheForm form)
		{
			// Writes only the dialog's SerializationObject; DeserializeForm reads that single
			// object back into a new dialog.
			BlackScholesCalculatorDialog dialog = form as BlackScholesCalculatorDialog;

			formatter.Serialize(stream, dialog.SerializationObject);
		}

		public override AvalancheForm DeserializeForm(System.Runtime.Serialization.IFormatter formatter,System.IO.Stream stream)
		{
			BlackScholesCalculatorDialog dialog = new BlackScholesCalculatorDialog();
			dialog.SerializationObject = formatter.Deserialize(stream);

			return dialog;
		}

		public override System.Drawing.Icon Icon
		{
			get
			{
				return AvalancheIcons.PlugInIcons.Option;
			}
		}

		public override Shortcut MenuItemDefaultShortcut
		{
			get
			{
				return Shortcut.None;
			}
		}

		public override string MenuItemText
		{
			get
			{
				return "Option Calculator";
			}
		}

		public override bool ShowInMenus
		{
			get
			{
				return true;
			}
		}

		public override void SerializeTemplateData(System.Runtime.Serialization.IFormatter formatter,System.IO.Stream stream)
		{
			// A single named entry holds the full MRU list.
			NamedValues nvpairs = new NamedValues( "data" );

			nvpairs.Add( "MRUList", ourSymbolHistory.CompleteHistory );

			formatter.Serialize( stream, nvpairs );
		}

		public override void DeserializeTemplateData(System.Runtime.Serialization.IFormatter formatter,System.IO.Stream stream)
		{
			// Any exception from reading or casting the stream is swallowed. Because the
			// assignment comes last, the current history is then kept unchanged.
			try
			{
				NamedValues nvpairs = (NamedValues)formatter.Deserialize( stream );

				string[] mru = ( string[] )nvpairs[ "MRUList" ];

				ourSymbolHistory.CompleteHistory = mru;
			}
			catch
			{
			}
		}

		///////////////////////////////////////
		// IMenuFormSingleSymbolHandler implementation

		public MenuItem[] QueryMenuSingle( object QueryingTemplate, string Symbol )
		{
			// The symbol must be non-null and non-empty.
			Param.Check( Symbol != null && Symbol.Length > 0 );

			string mytext = string.Concat( "What-if for ", Symbol );

			// The symbol is bound together with the handler, so the click event passes it on to
			// OnNewFormFromOther.
			MenuItem item = new MenuItem( mytext,	new EventHandler(
											   new SymbolEventHandler( Symbol, new SymbolHandler( OnNewFormFromOther ) ).DoHandle ) );

			return new MenuItem[]{ item };
		}

		private void OnNewFormFromOther( string symbol )
		{		
			// The new form gets an OnSetSymbol initializer, and its title matches the menu text,
			// for example "What-if for IBM".
			AvalancheFormFactory.Instance.Create(base.Moniker, new BlackScholesCalculatorDialog.OnSetSymbol( symbol ), "What-if for " + symbol );
		}

		public MenuSymbolHandlerPosition MenuPosition
		{
			get
			{
				return MenuSymbolHandlerPosition.BlackSholes;
			}
		}



		//////////////////////////////////////////////////////////////////////
		// toolbar related members

		public override ToolbarInfo[] DefinedToolbars()
		{
			// The toolbar holds only the combo box, linked by the SYMBOL_ENTRY_COMBO_BOX name.
			return new ToolbarInfo[]
			{
				new ToolbarInfo( BLACK_SHOLES_TOOLBAR, true, new string[] 
															 {
																 BlackScholesFormTemplate.SYMBOL_ENTRY_COMBO_BOX,
															 }
				)
			};
		}

		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			return new ToolbarItemGroupInfo[]
			{
				new ToolbarItemGroupInfo( "Option Calculator", "Option calculator (Black Scholes) toolbar items", true, new ToolbarItemInfo[] 
																												   {
																													   new ToolbarItemInfo(BlackScholesFormTemplate.SYMBOL_ENTRY_COMBO_BOX, "Symbol entry", AvalancheImages.ToolbarEditor.TextComboBox ),
																												   }
				)
			};
		}

		public override ControlledToolbarItem CreateToolbarItem(string name)
		{
			switch ( name )
			{
				case SYMBOL_ENTRY_COMBO_BOX:
				{
					// The box is 200 wide, upper-cases the typed symbols and uses the shared
					// history.
					ToolbarTextComboBox item = ToolbarBuilder.CreateTextComboBox( 200 );
					item.CharacterCasing = CharacterCasing.Upper;
					item.StringHistory = ourSymbolHistory;
					return new ControlledToolbarItem(item);
				}
			}
			// Unknown names get EMPTY here, and CreateToolbarItemController returns null for them.
			return ControlledToolbarItem.EMPTY;
		}

		public override IToolbarItemController CreateToolbarItemController(string name)
		{
			switch ( name )
			{
				case SYMBOL_ENTRY_COMBO_BOX:
				{
					return new ToolbarTextComboBoxController(name);
				}
			}
			return null;
		}
	}

	public class BlackScholesFormToolbar
	{
		private ToolbarTextComboBoxProxy mySymbolEntryComboBox;
		private IToolbarItemProxy[] myProxies;

		public BlackScholesFormToolbar()
		{
			// The proxy finds its toolbar item by the same name that the template registers.
			mySymbolEntryComboBox = new ToolbarTextComboBoxProxy(BlackScholesFormTemplate.SYMBOL_ENTRY_COMBO_BOX);

			myProxies = new IToolbarItemProxy[]
			{
				mySymbolEntryComboBox
			}
			;

			// Both user actions end in FireCurrentSymbolChanged.
			mySymbolEntryComboBox.EnterKeyPressed += new EventHandler( mySymbolEntryComboBox_EnterKeyPressed );
			mySymbolEntryComboBox.SelectionChangeCommitted += new EventHandler( mySymbolEntryComboBox_SelectionChangeCommitted );

		}

		public IToolbarItemProxy[] Proxies
		{
			get
			{
				return myProxies;
			}
		}

		private void mySymbolEntryComboBox_EnterKeyPressed(object sender, EventArgs e)
		{
			// Typed text is pushed into the MRU list and selected, so CurrentSymbol then returns
			// it through SelectedItem.
			string sNewVal = mySymbolEntryComboBox.Text;
			mySymbolEntryComboBox.SetMRUItem(sNewVal);
			mySymbolEntryComboBox.SelectedItem = sNewVal;

			FireCurrentSymbolChanged();
		}

		private void mySymbolEntryComboBox_SelectionChangeCommitted(object sender, EventArgs e)
		{
			string sNewVal = (string)mySymbolEntryComboBox.SelectedItem;
			mySymbolEntryComboBox.SetMRUItem(sNewVal);
			mySymbolEntryComboBox.SelectedItem = sNewVal;

			FireCurrentSymbolChanged();
		}

		public event EventHandler CurrentSymbolChanged;

		private void FireCurrentSymbolChanged()
		{
			// Raised with this as sender and null arguments.
			if ( CurrentSymbolChanged != null )
				CurrentSymbolChanged( this, null );
		}

		public string CurrentSymbol
		{
			get
			{
				// A selected item wins over the raw text in the box.
				if ( mySymbolEntryComboBox.SelectedItem != null )
					return (string)mySymbolEntryComboBox.SelectedItem;

				return mySymbolEntryComboBox.Text;
			}
			set
			{
				// Sets the selection only; CurrentSymbolChanged is not raised.
				mySymbolEntryComboBox.SelectedItem = value;				
			}
		}
	}
}
