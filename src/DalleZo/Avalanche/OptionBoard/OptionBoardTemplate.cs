/*
 * Registers the option board plug-in. It supplies menu text, button text, the icon and the F9
 * shortcut, and builds option board forms either fresh or from a serialized stream. A static set
 * of default properties, marked as a persistent template field, is shared by every new board.
 * Those defaults are restored when template data fails to load or is reset, and a nested undoable
 * action swaps them. The template also offers a menu item on other templates' symbol menus that
 * opens a board for that symbol, and it lays out a toolbar whose two board-specific items it
 * builds, with their controllers, by name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;

using LorleZo;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using AvalancheResources;
using DalleZo.Avalanche.Toolbars;

namespace DalleZo.Avalanche.OptionBoard
{
	/// <summary>
	/// This PlugIn Template will create OptionBoard 
	/// classes for the customer to display option information.
	/// </summary>
	[Order(40, 5)]
	public class OptionBoardTemplate
        : FormTemplate
        , IMenuFormSingleFutureSymbolHandler
	{
        private const string OPTION_BOARD_TOOLBAR = "Option Board";

        /// <summary>
        /// These names must stay const because they serve as case labels in the toolbar factories.
        /// They also appear in the toolbar layout and item group, so changing one string changes
        /// all three places together.
        /// </summary>
        public const string LINES_UP_DOWN = "NumberOfStrikesUpDown";
        public const string SHOW_ALL_BUTTON = "ShowAllStrikesButton";

		public override string MenuItemText
		{
            get { return OPTION_BOARD_TOOLBAR; }
		}

		public override string ButtonText
		{
            get { return OPTION_BOARD_TOOLBAR; }
		}

		public override string GroupText
		{
			get { return "Options"; }
		}

		public override Icon Icon
		{
			get { return AvalancheIcons.PlugInIcons.Option; }
		}

        public override Shortcut MenuItemDefaultShortcut
        {
            get { return Shortcut.F9; }
        }

		public override bool ShowInMenus
		{
			get { return true; }
		}

		#region NewForm
		public override AvalancheForm NewForm( Kit kit )
		{
			// Each new form takes the template's icon, as in the deserialization path.
			OptionBoardForm result = new OptionBoardForm( this, kit );

			result.Icon = Icon;

			return result;
		}
		#endregion

		#region Deserialisation
		public override AvalancheForm DeserializeForm( IFormatter formatter, System.IO.Stream stream )
		{
            // The formatter context must be an IDictionary holding the Kit keyed by typeof(Kit);
            // otherwise the cast throws.
            System.Collections.IDictionary context = (System.Collections.IDictionary)formatter.Context.Context;
            Kit kit = (Kit)context[typeof(Kit)];

			OptionBoardForm form = new OptionBoardForm( this, kit, formatter, stream );
			form.Icon = this.Icon;
			return form;
		}
		#endregion

		#region Serialisation
		public override void SerializeForm( IFormatter formatter, System.IO.Stream stream, AvalancheForm form )
		{
			// Callers must pass an OptionBoardForm. Any other form makes the cast yield null, and
			// the next call then throws.
			OptionBoardForm option = form as OptionBoardForm;

			option.Serialize( formatter, stream );
		}
        #endregion

        #region [PersistentTemplateField] Template properties
        [PersistentTemplateField]
        public static OptionBoardProperties DefaultProperties
            = OptionBoardProperties.CreateDefault();
        #endregion

        public override void DeserializeTemplateData(IFormatter formatter, System.IO.Stream stream)
        {
            // Any exception while reading template data is swallowed, and fresh defaults are
            // installed instead of the partially read state.
            try
            {
                base.DeserializeTemplateData(formatter, stream);
            }
            catch
            {
                OptionBoardTemplate.DefaultProperties = OptionBoardProperties.CreateDefault();
            }
        }

        public override void ResetTemplateData()
        {
            OptionBoardTemplate.DefaultProperties = OptionBoardProperties.CreateDefault();
        }

        /// <summary>
        /// One shared instance is created. DefaultProperties is static, so it is shared across
        /// every instance regardless.
        /// </summary>
        public static readonly OptionBoardTemplate Instance = new OptionBoardTemplate();

        #region ChangeDefaultPropertiesForNewTabs:: Undoable action changing the DefaultProperties of this template
        /// <summary>
        /// Perform installs the new defaults and returns the inverse action with old and new
        /// swapped. Performing that inverse restores the old defaults and returns a redo in the
        /// same way.
        /// </summary>
        [Serializable]
        internal class ChangeDefaultPropertiesForNewTabs : DoAndUndoUserAction
        {
            #region ChangeDefaultPropertiesForNewTabs(newProperties)
            public ChangeDefaultPropertiesForNewTabs(OptionBoardProperties newProperties)
            {
                // Both snapshots are clones, so later edits to the caller's object or to the live
                // defaults leave them intact. The old value is captured at construction, not when
                // Perform runs.
                myNewProperties = newProperties.Clone();
                myOldProperties = OptionBoardTemplate.DefaultProperties.Clone();
            }
            #endregion

            #region ChangeDefaultPropertiesForNewTabs(oldProperties, newProperties)
            public ChangeDefaultPropertiesForNewTabs(OptionBoardProperties oldProperties, OptionBoardProperties newProperties)
            {
                myNewProperties = newProperties.Clone();
                myOldProperties = oldProperties.Clone();
            }
            #endregion

            #region Perform
            protected override DoAndUndoUserAction Perform()
            {
                // The stored clone itself becomes the live defaults, so a later change to
                // DefaultProperties also alters this action's snapshot.
                OptionBoardTemplate.DefaultProperties = myNewProperties;

                return new ChangeDefaultPropertiesForNewTabs(myNewProperties, myOldProperties);
            }
            #endregion

            #region GetActionName
            public override string GetActionName()
            {
                return "Change Default Option Board Display Settings";
            }
            #endregion

            OptionBoardProperties myOldProperties;
            OptionBoardProperties myNewProperties;
        }
        #endregion

        #region IMenuFormSingleFutureSymbolHandler Members:
        #region MenuPosition
        public MenuSymbolHandlerPosition MenuPosition
        {
            get { return MenuSymbolHandlerPosition.SINGLE_RIG; }
        }
        #endregion

        #region QueryMenuSingle
        public MenuItem[] QueryMenuSingle(object QueryingTemplate, string Symbol)
        {
            // An exact type comparison keeps the board from offering itself on its own symbol
            // menu. A subclass would not match and would still get the item.
            if (QueryingTemplate.GetType() == typeof(OptionBoardTemplate))
                return new MenuItem[] { };
            
            // The SymbolEventHandler binds the symbol, so a click calls OnNewFormFromOther with
            // the symbol it was built with.
            MenuItem item = new MenuItem("Show Option Board for " + Symbol,
                new EventHandler(new SymbolEventHandler(Symbol, new SymbolHandler(OnNewFormFromOther)).DoHandle));

            return new MenuItem[]{item};
        }
        #endregion

        #region onNewFormFromOther
        private void OnNewFormFromOther(string symbol)
        {
            // The factory builds the form from this template's Moniker and applies the symbol
            // through OnSetSymbol; the last argument is the caption text.
            AvalancheFormFactory.Instance.Create(Moniker, new OnSetSymbol(symbol),
                "New Option Board for " + symbol);
        }
        #endregion
        #endregion

        #region Toolbar setup methods:
        public override ToolbarInfo[] DefinedToolbars()
        {
            // Names appear in toolbar order. Only the two constants are built by this template;
            // the other names are handled elsewhere.
            return new ToolbarInfo[]{
				new ToolbarInfo (OPTION_BOARD_TOOLBAR, true, 
                "SymbolEntryTextBox", "PickSymbolButton", 
                LINES_UP_DOWN,
                SHOW_ALL_BUTTON,
                "Separator",
				"SnapshotToggleButton", "SnapshotRefreshButton" ) };
        }

        public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
        {
            return new ToolbarItemGroupInfo[]{
				new ToolbarItemGroupInfo (OPTION_BOARD_TOOLBAR, "Option board toolbar items", true,
					new ToolbarItemInfo(
                        LINES_UP_DOWN, "Number of strikes", AvalancheImages.ToolbarEditor.UpDown),
					new ToolbarItemInfo(
						SHOW_ALL_BUTTON, "Show all strikes", AvalancheImages.ToolbarEditor.Button)
                    ) };
        }

        public override ControlledToolbarItem CreateToolbarItem(string name)
        {
            switch (name)
            {
                case LINES_UP_DOWN:
                    // The strike count pairs a text label with a numeric up-down limited to the
                    // range 5 to 100.
                    return new ControlledToolbarItem(
                        new ToolbarLabel(null, "Strikes:", "Strikes:", "Number of Strikes To Display", ToolbarItemDisplayStyle.Text),
                        ToolbarBuilder.CreateNumericUpDown(5, 100));

                case SHOW_ALL_BUTTON:
                    return ToolbarBuilder.CreateControlledCheckButton(null, "Show All Strikes", "Show All Strikes", ToolbarItemDisplayStyle.Text);
            }

            // Unknown names yield ControlledToolbarItem.EMPTY here, while the controller factory
            // below returns null, so callers must handle both.
            return ControlledToolbarItem.EMPTY;
        }

        public override IToolbarItemController CreateToolbarItemController(string name)
        {
            switch (name)
            {
                case LINES_UP_DOWN:
                    return new ToolbarUpDownController(name);

                case SHOW_ALL_BUTTON:
                    return new ToolbarButtonController(name);
            }

            return null;
        }
        #endregion
    }
}
