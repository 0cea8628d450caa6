/*
 * Registers the data-table form type: it supplies the menu text, icon and F6 shortcut, builds new
 * HistoricDataForm instances and restores saved ones, and keeps the form properties that persist
 * with the template. It also answers other templates' context-menu queries with a popup of
 * aggregations for a symbol or expression. Choosing an aggregation leads through
 * OnNewFormFromOther to the form factory, which opens a new table for that pair. Template data
 * that fails to load falls back to defaults, and the template defines one fixed toolbar with no
 * custom items of its own.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.Toolbars;

namespace DalleZo.Avalanche.HistoricData
{
	[Serializable]
	[Order(80)]
	public class HistoricDataTemplate : FormTemplate,
		IMenuFormSingleSymbolWithAggregationHandler,
		IMenuFormSingleRecordSourceWithAggregationHandler,
		IMenuFormSingleChartSourceWithDefaultFieldWithAggregationHandler,
		IMenuFormSingleChartSourceWithoutDefaultFieldWithAggregationHandler
	{
		private const string HISTORIC_DATA_TOOLBAR = "Historic Data Table";

		/// <summary>
		/// Shared instance; the public constructor still allows other instances.
		/// </summary>
		public static readonly HistoricDataTemplate Instance = new HistoricDataTemplate();

		/// <summary>
		/// Persisted with the template and replaced by CreateDefault on a failed load or a reset.
		/// </summary>
		[PersistentTemplateField]
		public SHistoricDataProps FormProperties = SHistoricDataProps.CreateDefault();

		public HistoricDataTemplate()
		{
		}

		public override string MenuItemText
		{
			get { return "Data Table"; }
		}

		public override Icon Icon
		{
			get { return AvalancheResources.AvalancheIcons.PlugInIcons.HistoricDataTable; }
		}

		public override Shortcut MenuItemDefaultShortcut
		{
			get { return Shortcut.F6; }
		}

		public override AvalancheForm NewForm(Kit kit)
		{
			HistoricDataForm f = new HistoricDataForm(kit, this);
			f.Icon = Icon;
            return f;
		}

		public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
		{
			// Template and Icon are assigned after deserializing rather than taken from the
			// stream, and ApplyProperties runs only once the template is set.
			HistoricDataForm f = (HistoricDataForm) formatter.Deserialize(stream);
			f.Template = this;
			f.ApplyProperties();
			f.Icon = Icon;
            return f;
		}

		public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form)
		{
			formatter.Serialize(stream, form);
		}

		public MenuSymbolHandlerPosition MenuPosition
		{
			get { return MenuSymbolHandlerPosition.MenuItemEmbeddedPopup; }
		}

		public MenuItem[] QueryMenuSingle(object QueryingTemplate, string Symbol, Aggregation preferredIntradayAggregation)
		{
			// The exact type is compared, so a data table's own menu never offers to open another
			// data table, while a subclass would still get the item.
			if (QueryingTemplate.GetType() == typeof(HistoricDataTemplate))
				return new MenuItem[0];
			
			MenuItem itm = new MenuItem("Show Data Table for " + Symbol);
			// The caller's preferred intraday aggregation sits second, after Tick; with the QSA
			// enablement on, the list has 8 entries instead of 5, adding Quarterly, Semiannually
			// and Annually.
			Aggregation[] arr = EnablementsHandler.Instance.DisplayQSAAggregations
				? new Aggregation[]
				{
					Aggregation.Tick,
					preferredIntradayAggregation,
					Aggregation.Daily,
					Aggregation.Weekly,
					Aggregation.Monthly,
					Aggregation.Quarterly,
					Aggregation.Semiannually,
					Aggregation.Annually,
				}
				: new Aggregation[]
				{
					Aggregation.Tick,
					preferredIntradayAggregation,
					Aggregation.Daily,
					Aggregation.Weekly,
					Aggregation.Monthly
				};
			// Each submenu item is labelled with the aggregation type's name, while its handler
			// carries agg.ToString(), which is the string later passed to OnNewFormFromOther.
			foreach (Aggregation agg in arr)
				itm.MenuItems.Add(new MenuItem(agg.AggregationType.ToString(), new SymbolAndAggregationEventHandler(Symbol, agg.ToString(), new SymbolAndAggregationHandler(OnNewFormFromOther)).DoHandle));
			return new MenuItem[] {itm};
		}

		/// <summary>
		/// The record-source and both chart-source queries pass their expression as the symbol, so
		/// all four interfaces build the same menu.
		/// </summary>
		public MenuItem[] QueryMenuSingleRecordSource(object QueryingTemplate, string Expression, Aggregation preferredIntradayAggregation)
		{
			return QueryMenuSingle(QueryingTemplate, Expression, preferredIntradayAggregation);
		}

		public MenuItem[] QueryMenuSingleChartSourceWithDefaultField(object QueryingTemplate, string Expression, Aggregation preferredIntradayAggregation)
		{
			return QueryMenuSingle(QueryingTemplate, Expression, preferredIntradayAggregation);
		}

		public MenuItem[] QueryMenuSingleChartSourceWithoutDefaultField(object QueryingTemplate, string Expression, Aggregation preferredIntradayAggregation)
		{
			return QueryMenuSingle(QueryingTemplate, Expression, preferredIntradayAggregation);
		}

		private void OnNewFormFromOther(string symbol, string agg)
		{
			// A null symbol opens nothing.
			if (symbol == null)
			{
				return;
			}
			// For an aggregation string "Daily" and symbol "ABC", the name is "New Daily Data
			// Table for ABC".
			string friendlyname = "New " + agg + " Data Table for " + symbol;
			AvalancheFormFactory.Instance.Create(Moniker, new HistoricDataForm.OnSetSymbolAndAggregation(symbol, agg), friendlyname);
		}

		public override void DeserializeTemplateData(IFormatter formatter, Stream stream)
		{
			try
			{
				// Any exception while reading is swallowed and only FormProperties is reset, so a
				// corrupt stream never blocks loading.
				base.DeserializeTemplateData(formatter, stream);
			}
			catch
			{
				FormProperties = SHistoricDataProps.CreateDefault();
			}
		}

		public override void ResetTemplateData()
		{
			FormProperties = SHistoricDataProps.CreateDefault();
		}

		public override ToolbarInfo[] DefinedToolbars()
		{
			// The toolbar's items are referred to only by these string names.
			return new ToolbarInfo[]
			{
				new ToolbarInfo(HISTORIC_DATA_TOOLBAR, true, new string[]
				{
					"SymbolEntryComboBox",
					"PickSymbolButton",
					"AggregationComboBox",
					"GoToLastTimeButton"
				}),
			};
		}

		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			return new ToolbarItemGroupInfo[0];
		}

		/// <summary>
		/// No template-specific items exist: any name yields EMPTY here and a null controller
		/// below.
		/// </summary>
		public override ControlledToolbarItem CreateToolbarItem(string name)
		{
			return ControlledToolbarItem.EMPTY;
		}

		public override LorleZo.IToolbarItemController CreateToolbarItemController(string name)
		{
			return null;
		}
	}
}
