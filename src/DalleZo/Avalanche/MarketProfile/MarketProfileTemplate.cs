/*
 * Creates, saves and restores Market Profile windows and keeps the default display settings that
 * new windows start from. Forms are built or deserialized here and then linked back to this
 * template and given its icon. Other templates can query it for a "Show Market Profile for" menu
 * item that opens a new form for a symbol. The static default MarketProfileData is written and
 * read with the template data, and can be replaced through an undoable action.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Avalanche.KitSupport;

using DalleZo.Avalanche.PlugIn;

using DalleZo.Avalanche.Toolbars;

using AvalancheResources;

using DalleZo.Avalanche.TimeSeriesSuite;

using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using LorleZo;

namespace DalleZo.Avalanche.MarketProfile
{
	[Serializable, Order(180)]
	public class MarketProfileTemplate : FormTemplate, IMenuFormSingleSymbolHandler
	{
		public static readonly MarketProfileTemplate Instance = new MarketProfileTemplate();
		
		private const string MARKET_PROFILE_TOOLBAR = "Market Profile";

		public override string MenuItemText { get { return MARKET_PROFILE_TOOLBAR;  } }

		public override string ButtonText { get { return MARKET_PROFILE_TOOLBAR; } }

		public override Icon Icon { get { return AvalancheIcons.PlugInIcons.MarketProfile; } }

		public override Shortcut MenuItemDefaultShortcut { get { return Shortcut.None; } }

		public override AvalancheForm NewForm(DalleZo.Avalanche.KitSupport.Kit kit)
		{
			MarketProfileForm f = new MarketProfileForm(kit, this);
			f.Icon = this.Icon;
			return f;
		}

		public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
		{
			// The restored form is linked back to this template and given the template icon, as
			// NewForm does for new forms.
			MarketProfileForm f = (MarketProfileForm) (formatter.Deserialize(stream));
			f.Template = this;
			f.Icon = this.Icon;
			return f;
		}


		public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form)
		{
			formatter.Serialize(stream, form);
		}

		public MenuSymbolHandlerPosition MenuPosition { get { return MenuSymbolHandlerPosition.AFTER; } }

		public MenuItem[] QueryMenuSingle(object QueryingTemplate, string Symbol)
		{
			// The check compares exact types, so only a querying MarketProfileTemplate gets an
			// empty menu; a subclass still gets the item.
			if (QueryingTemplate.GetType() == typeof(MarketProfileTemplate))
				return new MenuItem[0];

			// The SymbolEventHandler holds the symbol, so a click later calls OnNewFormFromOther
			// with that symbol.
			MenuItem item = new MenuItem("Show Market Profile for " + Symbol, new EventHandler(new SymbolEventHandler(Symbol, new SymbolHandler(OnNewFormFromOther)).DoHandle));
			return new MenuItem[]{item};
		}

		private void OnNewFormFromOther(string symbol)
		{
			AvalancheFormFactory.Instance.Create(this.Moniker, new MarketProfileForm.OnSetSymbol(symbol),
				"New Market Profile for " + symbol);
		}

		public override void SerializeTemplateData(IFormatter formatter, Stream stream)
		{
			base.SerializeTemplateData(formatter, stream);
		
			// DeserializeTemplateData reads this NamedValues back after the base data, so the two
			// methods must keep the same order and key.
			NamedValues v = new NamedValues("MarketProfileData");
			v.Add("MarketProfileData", DefaultMarketProfileData);
			formatter.Serialize(stream, v);
		}

		public override void DeserializeTemplateData(IFormatter formatter, Stream stream)
		{
			base.DeserializeTemplateData(formatter, stream);

			NamedValues v = (NamedValues) formatter.Deserialize(stream);
			// A null value or a missing key falls back to fresh defaults instead of failing.
			if (v != null && v.Contains("MarketProfileData"))
			{
				DefaultMarketProfileData = (MarketProfileData) v.Get("MarketProfileData");
			}
			else
			{
				DefaultMarketProfileData = new MarketProfileData();
			}
		}

		public override void ResetTemplateData()
		{
			myDefaultMarketProfileData = new MarketProfileData();
		}

		public override ToolbarInfo[] DefinedToolbars()
		{
			// Defines one toolbar with the same name as the menu text, made of symbol entry,
			// symbol picker and aggregation items.
			return new ToolbarInfo[]{
										new ToolbarInfo(MARKET_PROFILE_TOOLBAR, true,
														new string[]{"SymbolEntryComboBox", "PickSymbolButton", "AggregationComboBox"})
									};
		}

		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			return new ToolbarItemGroupInfo[0];
		}

		public override ControlledToolbarItem CreateToolbarItem(string name)
		{
			return ControlledToolbarItem.EMPTY;
		}

		public override IToolbarItemController CreateToolbarItemController(string name)
		{
			return null;
		}

		private static MarketProfileData myDefaultMarketProfileData;

		public static MarketProfileData DefaultMarketProfileData
		{
			get
			{
				// Created lazily, so the getter never returns null, even after the setter was
				// given null.
				if (myDefaultMarketProfileData == null) myDefaultMarketProfileData = new MarketProfileData();
				return myDefaultMarketProfileData;
			}
			set
			{
				myDefaultMarketProfileData = value;
			}
		}

		[Serializable]
		internal class ChangeDefaultPropertiesForNewWindows : DoAndUndoUserAction
		{
			private MarketProfileData myOldData;
			private MarketProfileData myNewData;

			public ChangeDefaultPropertiesForNewWindows(MarketProfileData newData)
			{
				myNewData = newData;
				// The old defaults are captured when the action is built, not when Perform runs.
				myOldData = MarketProfileTemplate.DefaultMarketProfileData;
			}

			public ChangeDefaultPropertiesForNewWindows(MarketProfileData oldData, MarketProfileData newData)
			{
				myNewData = newData;
				myOldData = oldData;
			}

			protected override DoAndUndoUserAction Perform()
			{
				MarketProfileTemplate.DefaultMarketProfileData = myNewData;
				// Returns the inverse action with old and new swapped, so performing it restores
				// the previous defaults and yields the redo action.
				return new ChangeDefaultPropertiesForNewWindows(myNewData, myOldData);
			}

			public override string GetActionName()
			{
				return "Change Default Market Profile Display Settings";
			}
		}
	}
}
