/*
 * Builds the shared template behind every Time & Sales window. It creates new windows and rebinds
 * windows restored from a stream. It keeps one persisted display settings object that all the
 * windows use. It also adds a symbol-menu entry and a toolbar to the rest of the application. The
 * public toolbar item names link the four toolbar methods: the layout lists them, the item groups
 * describe them, and the two factories build a control and a controller for each name.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using AvalancheResources;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Utility.Serialization;
using LorleZo;

namespace DalleZo.Avalanche.TimeAndSales
{
	/// <summary>
	/// Template of the Time &amp; Sales windows. It holds the display settings that all of them
	/// share (FormProperties) and offers "Show Time &amp; Sales" on other windows' symbol menus.
	/// Start-up switches it off when the user is not entitled to time and sales.
	/// </summary>
	[Serializable]
	[Order(70)]
	public class TimeAndSalesTemplate : FormTemplate, IMenuFormSingleSymbolHandler, IMenuFormSingleRecordSourceHandler
	{
		/// <summary>
		/// Used as both the toolbar name and the item group name, which keeps the toolbar and its
		/// group linked.
		/// </summary>
		private const string TIME_AND_SALES_TOOLBAR = "Time & Sales";

		public const string DATE_ENTRY_TEXT_BOX = "DateEntryTextBox";
		public const string TIME_ENTRY_TEXT_BOX = "TimeEntryTextBox";
		public const string APPLY_DATE_TIME_BUTTON = "ApplyDateTimeButton";

		/// <summary>
		/// The single instance; the template data it holds, including FormProperties, is shared by
		/// all Time &amp; Sales windows.
		/// </summary>
		public static readonly TimeAndSalesTemplate Instance = new TimeAndSalesTemplate();

		[PersistentTemplateField]
		public STimeAndSalesData FormProperties = STimeAndSalesData.CreateDefault();

		public override string MenuItemText
		{
			// The doubled ampersand shows a literal '&' in a Windows Forms menu instead of marking
			// a mnemonic letter.
			get { return "Time && Sales"; }
		}

		public override Icon Icon
		{
			get { return AvalancheIcons.PlugInIcons.TimeAndSales; }
		}

		public override Shortcut MenuItemDefaultShortcut
		{
			get { return Shortcut.None; }
		}

		public override AvalancheForm NewForm(Kit kit)
		{
			TimeAndSalesForm form = new TimeAndSalesForm(kit, this);
			form.Icon = Icon;
			return form;
		}

		public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
		{
			TimeAndSalesForm form = (TimeAndSalesForm)formatter.Deserialize(stream);
			// The template is attached before ApplyProperties runs, so the restored form applies
			// its properties with this template in place; the icon is set from the template on
			// every load.
			form.Template = this;
			form.ApplyProperties();
			form.Icon = Icon;
			return form;
		}

		public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form)
		{
			formatter.Serialize(stream, form);
		}

		public override void DeserializeTemplateData(IFormatter formatter, Stream stream)
		{
			try
			{
				// Any exception while reading the saved template data is swallowed, and the
				// display settings fall back to their defaults.
				base.DeserializeTemplateData(formatter, stream);
			}
			catch
			{
				FormProperties = STimeAndSalesData.CreateDefault();
			}
		}

		public override void ResetTemplateData()
		{
			FormProperties = STimeAndSalesData.CreateDefault();
		}

		#region Symbol menus

		public MenuSymbolHandlerPosition MenuPosition
		{
			get { return MenuSymbolHandlerPosition.PositionMiddle; }
		}

		public MenuItem[] QueryMenuSingle(object QueryingTemplate, string Symbol)
		{
			// A Time & Sales window gets no entry for opening another one; the check compares the
			// exact type, so only this template itself is excluded.
			if (QueryingTemplate.GetType() == typeof(TimeAndSalesTemplate))
				return new MenuItem[0];
			// The handler captures the symbol, so clicking the item opens a new window already set
			// to that symbol.
			return new MenuItem[] { new MenuItem("Show Time && Sales for " + Symbol, new SymbolEventHandler(Symbol, new SymbolHandler(OnNewFormFromOther)).DoHandle) };
		}

		public MenuItem[] QueryMenuSingleRecordSource(object QueryingTemplate, string Expression)
		{
			// A record-source expression gets the same menu entry as a symbol, with the expression
			// standing in the symbol's place.
			return QueryMenuSingle(QueryingTemplate, Expression);
		}

		private void OnNewFormFromOther(string symbol)
		{
			// A null symbol opens no window.
			if (symbol != null)
				AvalancheFormFactory.Instance.Create(Moniker, new TimeAndSalesForm.OnSetSymbol(symbol), "New Time & Sales for " + symbol);
		}

		#endregion

		#region Toolbars

		public override ToolbarInfo[] DefinedToolbars()
		{
			return new ToolbarInfo[]
			{
				new ToolbarInfo(TIME_AND_SALES_TOOLBAR, true, new string[]
				{
					CommonToolbarItemsDefiner.SYMBOL_ENTRY_COMBO_BOX,
					CommonToolbarItemsDefiner.PICK_SYMBOL_BUTTON,
					CommonToolbarItemsDefiner.GO_TO_LAST_TIME_BUTTON,
					DATE_ENTRY_TEXT_BOX,
					TIME_ENTRY_TEXT_BOX,
					APPLY_DATE_TIME_BUTTON
				})
			};
		}

		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			return new ToolbarItemGroupInfo[]
			{
				new ToolbarItemGroupInfo(TIME_AND_SALES_TOOLBAR, "Time & Sales toolbar items", true,
					new ToolbarItemInfo[]
					{
						new ToolbarItemInfo(DATE_ENTRY_TEXT_BOX, "Date", AvalancheImages.ToolbarEditor.TextComboBox),
						new ToolbarItemInfo(TIME_ENTRY_TEXT_BOX, "Time", AvalancheImages.ToolbarEditor.TextComboBox),
						new ToolbarItemInfo(APPLY_DATE_TIME_BUTTON, "Go to date and time", AvalancheImages.TimeAndSalesToolbar.GoToTime)
					})
			};
		}

		public override ControlledToolbarItem CreateToolbarItem(string name)
		{
			switch (name)
			{
				// The date and time boxes are built the same way, 70 pixels wide; only their names
				// tell them apart.
				case DATE_ENTRY_TEXT_BOX:
				case TIME_ENTRY_TEXT_BOX:
					ToolbarTextBox textBox = ToolbarBuilder.CreateTextBox();
					textBox.OptimalWidth = 70;
					return new ControlledToolbarItem(textBox);
				case APPLY_DATE_TIME_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.TimeAndSalesToolbar.GoToTime,
						"Go", "Go to the date and time entered", ToolbarItemDisplayStyle.ImageOnly);
			}
			// A name this template does not define gives the empty item; the controller factory
			// below returns null for the same names.
			return ControlledToolbarItem.EMPTY;
		}

		public override IToolbarItemController CreateToolbarItemController(string name)
		{
			switch (name)
			{
				case DATE_ENTRY_TEXT_BOX:
				case TIME_ENTRY_TEXT_BOX:
					return new ToolbarTextBoxController(name);
				case APPLY_DATE_TIME_BUTTON:
					return new ToolbarButtonController(name);
			}
			return null;
		}

		#endregion
	}
}
