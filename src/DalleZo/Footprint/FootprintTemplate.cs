/*
 * Registers the footprint window as a form template, shared through the single Instance. It
 * creates new FootprintWindow forms, restores saved ones through a formatter, and gives each the
 * template's icon. It also defines a "Footprint" toolbar, and the host builds each toolbar control
 * and its controller by looking up item names. The two combo-box name constants tie together the
 * toolbar list, the item group, CreateToolbarItem and CreateToolbarItemController, so a renamed
 * item must be renamed in all of them.
 */
using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Utility.Undo;

namespace DalleZo.Footprint
{
	[Serializable]
    [Order(150)]
	public class FootprintTemplate : FormTemplate
	{
		/// <summary>
		/// Serves as the menu text, the toolbar name and the item-group key, so these three always
		/// stay the same.
		/// </summary>
		private const string FOOTPRINT_TOOLBAR = "Footprint";

		/// <summary>
		/// DeserializeForm assigns this template to each restored window, so restored and newly
		/// created forms point to the same template.
		/// </summary>
		public static readonly FootprintTemplate Instance = new FootprintTemplate();

        /// <summary>
        /// Used as the switch keys in CreateToolbarItem and CreateToolbarItemController. They also
        /// name the items in DefinedToolbars and DefinedToolbarItemGroups.
        /// </summary>
        public const string AGGREGATION_COMBO_BOX = "FootprintAggregationComboBox";
        public const string DISPLAY_TYPE_COMBO_BOX = "DisplayTypeComboBox";

		public override string MenuItemText
		{
			get
			{
				return FOOTPRINT_TOOLBAR;
			}
		}

		public override System.Windows.Forms.Shortcut MenuItemDefaultShortcut
		{
			// default is none
			get
			{
				return System.Windows.Forms.Shortcut.None;
			}
		}

		public override System.Drawing.Icon Icon
		{
			get
			{
                return AvalancheResources.AvalancheIcons.PlugInIcons.Footprint;
			}
		}

		public override AvalancheForm NewForm(Kit kit)
		{
			FootprintWindow form = new FootprintWindow(this, kit);

			form.Icon = Icon;

			return form;
		}

		public override AvalancheForm DeserializeForm(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
		{
			// The cast throws InvalidCastException if the stream holds a form of any other type.
			FootprintWindow form = (FootprintWindow)formatter.Deserialize(stream);
			// Sets the same template, and below the same icon, that NewForm gives a new window.
			form.Template = this;

			form.Icon = Icon;

			return form;
		}

		public override void SerializeForm(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream, AvalancheForm form)
		{
			// Writes the whole form object, and DeserializeForm casts it back to FootprintWindow.
			// A round trip therefore works only for footprint windows.
			formatter.Serialize(stream, form);
		}

		public override void GetDomSubObjects(AvalancheForm form, DomObjectCollection collection)
		{
			// add the form's DOM object with id "form"
			collection.Add("form", form);
		}

		public override ToolbarInfo[] DefinedToolbars()
		{
			return new ToolbarInfo[]
			{
				new ToolbarInfo(
					FOOTPRINT_TOOLBAR,
					true,
                    new string[] { "SymbolEntryComboBox", "PickSymbolButton", AGGREGATION_COMBO_BOX, DISPLAY_TYPE_COMBO_BOX })
			};
		}

        public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
        {
            return new ToolbarItemGroupInfo[]
			{
				new ToolbarItemGroupInfo(
                    FOOTPRINT_TOOLBAR,
					"Footprint toolbar items",
					true,
					new ToolbarItemInfo[]
					{
                        new ToolbarItemInfo(AGGREGATION_COMBO_BOX, "Footprint aggregation", AvalancheResources.AvalancheImages.ToolbarEditor.TextComboBox),
                        new ToolbarItemInfo(DISPLAY_TYPE_COMBO_BOX, "Display type", AvalancheResources.AvalancheImages.ToolbarEditor.TextComboBox),
					}
				)
			};
        }

        public override ControlledToolbarItem CreateToolbarItem(string name)
        {
            switch (name)
            {
                case AGGREGATION_COMBO_BOX:
                    {
                        var textComboBox = ToolbarBuilder.CreateTextComboBox();
                        textComboBox.Size = new System.Drawing.Size(112, 21);
                        // Only six choices are added below, so the list shows all of them without
                        // scrolling.
                        textComboBox.MaxDropDownItems = 20;

                        // Offers three tick aggregations with sizes 1, 2 and 3, and three intraday
                        // aggregations with sizes 1, 5 and 15.
                        textComboBox.Items.Add(new FootprintWindow.FootprintAggregation(1, FootprintWindow.FootprintAggregationType.Tick));
                        textComboBox.Items.Add(new FootprintWindow.FootprintAggregation(2, FootprintWindow.FootprintAggregationType.Tick));
                        textComboBox.Items.Add(new FootprintWindow.FootprintAggregation(3, FootprintWindow.FootprintAggregationType.Tick));

                        textComboBox.Items.Add(new FootprintWindow.FootprintAggregation(1, FootprintWindow.FootprintAggregationType.Intraday));
                        textComboBox.Items.Add(new FootprintWindow.FootprintAggregation(5, FootprintWindow.FootprintAggregationType.Intraday));
                        textComboBox.Items.Add(new FootprintWindow.FootprintAggregation(15, FootprintWindow.FootprintAggregationType.Intraday));

                        // Called after the items are added, so the fitted size can take the item
                        // texts into account instead of the preset 112 by 21.
                        textComboBox.FitOptimalSize();
                        return new ControlledToolbarItem(textComboBox);
                    }
                case DISPLAY_TYPE_COMBO_BOX:
                    {
                        var comboBox = ToolbarBuilder.CreateTextComboBox();
                        comboBox.Size = new System.Drawing.Size(112, 21);
                        comboBox.MaxDropDownItems = 4;
                        // Restricts this box to the four listed texts.
                        comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;

                        comboBox.Items.Add("Bid/Ask");
                        comboBox.Items.Add("Bid/Ask Strike");
                        comboBox.Items.Add("Delta");
                        comboBox.Items.Add("Volume");
                        comboBox.FitOptimalSize();

                        return new ControlledToolbarItem(comboBox);
                    }
            }
            // Names that no case handles get the EMPTY item.
            return ControlledToolbarItem.EMPTY;
        }

        public override LorleZo.IToolbarItemController CreateToolbarItemController(string name)
        {
            switch (name)
            {
                // Both combo boxes use the same controller type, each told apart by its item name.
                // Any other name gets null.
                case AGGREGATION_COMBO_BOX: return new LorleZo.ToolbarTextComboBoxController(name);
                case DISPLAY_TYPE_COMBO_BOX: return new LorleZo.ToolbarTextComboBoxController(name);
            }
            return null;
        }
	}
}
