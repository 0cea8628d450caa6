/*
 * Single shared template for market depth windows. It creates new forms, loads and saves them
 * through a formatter, and keeps static default display properties that are stored as template
 * data. The defaults can be reset, and they can be changed through an undoable action. Other
 * templates' symbol menus get an item that opens a market depth form for a symbol. One toolbar is
 * declared, and it has no items of its own.
 */
using System;

using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.IO;

using AvalancheResources;

using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Toolbars;
using LorleZo;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.MarketDepth
{
	[Order(170)]	//scarey - plug-ins still sort by order.
	public class MarketDepthTemplate : FormTemplate, IMenuFormSingleFutureSymbolHandler
	{
		public static readonly MarketDepthTemplate Instance = new MarketDepthTemplate();
		private const string MARKET_DEPTH_TOOLBAR = "Market Depth";

        #region IMenuFormHandler		
		public override string MenuItemText
		{
			get 
			{
				return MARKET_DEPTH_TOOLBAR;
			}
		}
		
		public override string ButtonText
		{
            get 
			{
				return MARKET_DEPTH_TOOLBAR;
			}
		}

		public override Shortcut MenuItemDefaultShortcut 
		{
			get
			{
				return Shortcut.None;
			}
		}
		
		public override Icon Icon 
		{
			get { return AvalancheIcons.PlugInIcons.MarketDepth; }
		}

		public override bool ShowInMenus 
		{
			get { return true; }
		}

		/// <summary>
		/// This is static and replaced as a whole object by the undo action, by ResetTemplateData
		/// and by a failed template load.
		/// </summary>
		[PersistentTemplateField]
		public static MarketDepthProperties DefaultProperties = MarketDepthProperties.CreateDefault();


		public override AvalancheForm NewForm(Kit kit) 
		{
			MarketDepthForm form = new MarketDepthForm(this, kit);

			form.Icon = Icon;

			return form;
		}

		public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream) 
		{
			// The formatter's context must hold an IDictionary with the Kit stored under
			// typeof(Kit), or these casts throw.
			IDictionary dict = (IDictionary) formatter.Context.Context;
			Kit kit = (Kit) dict[typeof(Kit)];
			MarketDepthForm form = new MarketDepthForm(this, kit, formatter, stream);

			form.Icon = Icon;
			
			return form;
		}

		public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form) 
		{
			// Callers must pass a MarketDepthForm; for any other type the as-cast yields null.
			MarketDepthForm realForm = form as MarketDepthForm;

			realForm.Serialize(formatter, stream);
		}

		[Serializable]
		internal class ChangeDefaultPropertiesForNewTabs : DoAndUndoUserAction
		{
			private MarketDepthProperties myOldProperties;
			private MarketDepthProperties myNewProperties; 
			
			#region Construction
			public ChangeDefaultPropertiesForNewTabs(MarketDepthProperties newProperties)
			{
				myNewProperties = newProperties.Clone();
				// Captures the current defaults as the old value, so this must run before the
				// defaults change.
				myOldProperties = DefaultProperties.Clone();
			}
			
			public ChangeDefaultPropertiesForNewTabs(MarketDepthProperties oldProperties, MarketDepthProperties newProperties) 
			{
				myNewProperties = newProperties.Clone();
				myOldProperties = oldProperties.Clone();
			}
			#endregion

			#region Implementation of DoAndUndoUserAction
			protected override DoAndUndoUserAction Perform() 
			{
				DefaultProperties = myNewProperties;
				return new ChangeDefaultPropertiesForNewTabs(myNewProperties, myOldProperties);
			}

			public override string GetActionName() 
			{
				return "Change Default Market Depth Display Settings"; 
			}
			#endregion
		}

		public override void DeserializeTemplateData(IFormatter formatter, Stream stream)
		{
			// If base loading throws, fresh defaults are used and the error is not passed on.
			try
			{
				base.DeserializeTemplateData(formatter, stream);
			}
			catch
			{
				MarketDepthTemplate.DefaultProperties = MarketDepthProperties.CreateDefault();
			}
		}

		public override void ResetTemplateData()
		{
			MarketDepthTemplate.DefaultProperties = MarketDepthProperties.CreateDefault();
		}
		#endregion

		#region MarketDepthMenuItems
		public MenuSymbolHandlerPosition MenuPosition
		{
			get {return MenuSymbolHandlerPosition.GENERAL;}
		}

		public System.Windows.Forms.MenuItem[] QueryMenuSingle(object QueryingTemplate, string Symbol)
		{
			// Uses an exact type match, so no item is offered when the query comes from this
			// template itself.
			if (QueryingTemplate.GetType() == typeof(MarketDepthTemplate))
				return new MenuItem[0];

			MenuItem newFormMenus = new MenuItem(string.Format(ResourceLoader.GetString("MarketDepthFormForSymbol"), Symbol));
			// The symbol is bound together with the handler, so the click opens a form for that
			// particular symbol.
			newFormMenus.Click += new SymbolEventHandler(Symbol, new SymbolHandler(OnNewFormFromOther)).DoHandle;

			return (new MenuItem[]{newFormMenus});
		}
		
		private void OnNewFormFromOther(string symbol)
		{
			AvalancheFormFactory.Instance.Create(Moniker, new OnSetSymbol(symbol), "New Market Depth for " + symbol);
		}
		#endregion
    
		#region Toolbar items
		public override ToolbarInfo[] DefinedToolbars() 
		{
			// The toolbar shares the menu text as its name and lists the symbol entry box and the
			// pick-symbol button.
			return new ToolbarInfo[] 
				{ new ToolbarInfo(MARKET_DEPTH_TOOLBAR, true, new string[] { "SymbolEntryTextBox", "PickSymbolButton" }) };
		}

		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups() 
		{
			// The item list is empty, which matches CreateToolbarItem returning EMPTY and the
			// controller factory returning null for every name.
			return new ToolbarItemGroupInfo[] { 
				new ToolbarItemGroupInfo(
					MARKET_DEPTH_TOOLBAR, 
					"Market Depth toolbar items",
					true,
					new ToolbarItemInfo[0])};
		}

		/// <summary>
		/// The Market depth toolbar contains no items.
		/// </summary>
		public override ControlledToolbarItem CreateToolbarItem(string name) 
		{
			return ControlledToolbarItem.EMPTY;
		}

		public override IToolbarItemController CreateToolbarItemController(string name)
		{
			return null;
		}
		#endregion
	}
}
