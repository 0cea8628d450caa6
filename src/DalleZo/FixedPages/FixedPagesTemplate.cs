/*
 * Registers the fixed-pages form type with the host. A single shared template supplies the menu
 * caption, button caption, icon and shortcut, creates FixedPagesForm windows, and restores or
 * saves them through a formatter. It also declares the one "Fixed Pages" toolbar and the group of
 * items a toolbar editor can offer. Two factories must agree with each other: CreateToolbarItem
 * builds the control for an item name, and CreateToolbarItemController builds the controller for
 * the same name. The string constants at the bottom are the keys that tie these members together.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Toolbars;
using LorleZo;
using AvalancheResources;

namespace DalleZo.FixedPages
{
    [Serializable]
    [Order(60)]
    public class FixedPagesTemplate : FormTemplate
    {
        #region Forms template singleton

        /// <summary>
        /// Shared instance. NewForm and DeserializeForm pass the template they were called on to
        /// each form, so that template is this object whenever callers go through Instance.
        /// </summary>
        public static readonly FixedPagesTemplate Instance = new FixedPagesTemplate();

        #endregion

        #region Form template overrides

        /// <summary>
        /// The menu text and the button text both come from the toolbar name constant, which also
        /// names the toolbar and its item group, so changing that constant changes all four.
        /// </summary>
        public override string MenuItemText
        {
            get
            {
                return FIXED_PAGES_TOOLBAR;
            }
        }

        public override string ButtonText
        {
            get
            {
                return FIXED_PAGES_TOOLBAR;
            }
        }

        public override Icon Icon
        {
            get
            {
                return
                    AvalancheResources.AvalancheIcons.PlugInIcons.
                        FixedPages;
            }
        }

        public override Shortcut MenuItemDefaultShortcut
        {
            get
            {
                // No default keyboard shortcut opens this form.
                return Shortcut.None;
            }
        }

        /// <summary>
        /// The form gets the kit and this template, and its icon is taken from the template, so
        /// every fixed-pages window shows the same icon.
        /// </summary>
        public override AvalancheForm NewForm(Kit kit)
        {
            FixedPagesForm fixedPagesForm = new FixedPagesForm(kit, this);
            fixedPagesForm.Icon = Icon;
            return fixedPagesForm;
        }

        public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
        {
            // Precondition: whoever set up the formatter must have put an IDictionary into its
            // StreamingContext, with the Kit stored under the key typeof(Kit). If the context
            // object is some other type the cast throws, and a null context fails at the indexer.
            IDictionary dataCarrier = (IDictionary)formatter.Context.Context;
            Kit kit = (Kit)dataCarrier[typeof(Kit)];

            // Reading the saved state is left to the FixedPagesForm constructor that takes the
            // formatter and stream, just as SerializeForm hands writing to
            // FixedPagesForm.Serialize.
            FixedPagesForm fixedPagesForm = new FixedPagesForm(kit, this, formatter, stream);
            fixedPagesForm.Icon = Icon;
            return fixedPagesForm;
        }

        /// <summary>
        /// The cast assumes this template produced the form; any other AvalancheForm type throws
        /// InvalidCastException.
        /// </summary>
        public override void SerializeForm(
            IFormatter formatter,
            Stream stream,
            AvalancheForm form)
        {
            ((FixedPagesForm)form).Serialize(formatter, stream);
        }

        /// <summary>
        /// This is not an override; it always reports MenuSymbolHandlerPosition.FixedPagesPosition.
        /// </summary>
        public MenuSymbolHandlerPosition MenuPosition
        {
            get
            {
                return MenuSymbolHandlerPosition.FixedPagesPosition;
            }
        }

        /// <summary>
        /// Static, so it can be read without a template instance; it forwards to the default theme
        /// held by FpThemeRecordCollection.Instance.
        /// </summary>
        public static FpThemeRecord DefaultFormProperties
        {
            get
            {
                return FpThemeRecordCollection.Instance.DefaultTheme;
            }
        }
        #endregion


        #region ToolbarDefinerBase Members

        /// <summary>
        /// Defines one toolbar, flagged true, whose items appear in this order. "Separator" and the
        /// back, forward and snapshot names are plain strings rather than constants of this class,
        /// and CreateToolbarItem has no case for them.
        /// </summary>
        public override ToolbarInfo[] DefinedToolbars()
        {
            return new ToolbarInfo[] { new ToolbarInfo(FIXED_PAGES_TOOLBAR, true, NEWS_SERVICE_COMBO_BOX, PAGE_NUMBER_COMBO_BOX, GO_BUTTON, "Separator", PREV_PAGE_BUTTON, NEXT_PAGE_BUTTON, "GoBackButton", "GoForwardButton", "Separator", "SnapshotToggleButton", "SnapshotRefreshButton") };
        }

        public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
        {
            // The group lists only the five items that CreateToolbarItem builds, each with a
            // caption and a toolbar-editor image.
            return new ToolbarItemGroupInfo[] { new ToolbarItemGroupInfo(FIXED_PAGES_TOOLBAR, "Fixed pages toolbar items", true, new ToolbarItemInfo(NEWS_SERVICE_COMBO_BOX, "Fixed pages service", AvalancheResources.AvalancheImages.ToolbarEditor.TextComboBox), new ToolbarItemInfo(PAGE_NUMBER_COMBO_BOX, "Fixed page number", AvalancheResources.AvalancheImages.ToolbarEditor.TextComboBox), new ToolbarItemInfo(GO_BUTTON, "Go to fixed page", AvalancheResources.AvalancheImages.Go), new ToolbarItemInfo(PREV_PAGE_BUTTON, "Previous page", AvalancheResources.AvalancheImages.PrevPage), new ToolbarItemInfo(NEXT_PAGE_BUTTON, "Next page", AvalancheResources.AvalancheImages.NextPage)) };
        }

        public override ControlledToolbarItem CreateToolbarItem(string name)
        {
            switch (name)
            {
                // The service list is 200 pixels wide and shows up to 10 entries when dropped. Its
                // DropDownList style lets the user pick an existing entry but not type one.
                case NEWS_SERVICE_COMBO_BOX:

                    ToolbarTextComboBox textCombo = ToolbarBuilder.CreateTextComboBox();
                    textCombo.Size = new Size(200, 20);
                    textCombo.MaxDropDownItems = 10;
                    textCombo.DropDownStyle = ComboBoxStyle.DropDownList;
                    return new ControlledToolbarItem(textCombo);

                case PAGE_NUMBER_COMBO_BOX:

                    // The page number box is narrower and keeps whatever drop-down style it was
                    // created with.
                    ToolbarTextComboBox pageComboBox = ToolbarBuilder.CreateTextComboBox();
                    pageComboBox.Size = new Size(100, 20);
                    return new ControlledToolbarItem(pageComboBox);

                case GO_BUTTON:

                    // Go shows both image and text. Previous and Next below show text only when
                    // they have no image.
                    return ToolbarBuilder.CreateControlledPushButton(
                        AvalancheResources.AvalancheImages.Go,
                        "Go",
                        "Go",
                        ToolbarItemDisplayStyle.ImageAndText);

                case PREV_PAGE_BUTTON:

                    return ToolbarBuilder.CreateControlledPushButton(
                        AvalancheResources.AvalancheImages.PrevPage,
                        "Previous",
                        "Previous Page",
                        ToolbarItemDisplayStyle.TextIfNoImage);

                case NEXT_PAGE_BUTTON:

                    return ToolbarBuilder.CreateControlledPushButton(
                        AvalancheResources.AvalancheImages.NextPage,
                        "Next",
                        "Next Page",
                        ToolbarItemDisplayStyle.TextIfNoImage);
            }
            // Any other name, including every toolbar entry without a case above, yields the EMPTY
            // placeholder.
            return ControlledToolbarItem.EMPTY;
        }

        /// <summary>
        /// Must cover the same names as CreateToolbarItem: the buttons get a button controller and
        /// the two combo boxes get a text combo box controller, each keyed by the item name.
        /// </summary>
        public override IToolbarItemController CreateToolbarItemController(string name)
        {
            switch (name)
            {
                case GO_BUTTON:
                case PREV_PAGE_BUTTON:
                case NEXT_PAGE_BUTTON:

                    return new ToolbarButtonController(name);

                case NEWS_SERVICE_COMBO_BOX:
                case PAGE_NUMBER_COMBO_BOX:

                    return new ToolbarTextComboBoxController(name);
            }
            // Names without a controller return null, so callers must cope with a missing
            // controller.
            return null;
        }
        #endregion
        #region Constants


        // Name of the toolbar.
        const string FIXED_PAGES_TOOLBAR = "Fixed Pages";

        // Strings relating to the fixed-pages group toolbar.
        public const string NEWS_SERVICE_COMBO_BOX = "FixedPagesServiceComboBox";

        /// <summary>
        /// These values are the item keys matched in both switch statements and in both toolbar
        /// definitions, so a change here changes the key everywhere at once.
        /// </summary>
        public const string PAGE_NUMBER_COMBO_BOX = "FixedPageNumberComboBox";

        public const string GO_BUTTON = "FixedPageNumberGoButton";

        public const string PREV_PAGE_BUTTON = "PreviousPageButton";

        public const string NEXT_PAGE_BUTTON = "NextPageButton";
        #endregion
    }
}
