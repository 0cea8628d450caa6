/*
 * Builds the individual controls that go on toolbars, with one static method per control kind,
 * each returning a new instance and caching nothing. Most methods pass their arguments straight to
 * the matching constructor. The Controlled methods build the same control but return it inside a
 * ControlledToolbarItem, without taking handlers. Only two methods do more. The width-only text
 * combo box starts from a default instance and overrides its width. The symbol box is linked to
 * the shared SymbolHistory and to the search mode SymbolsAutoComplete has when the box is made.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorleZo;
using DalleZo.Avalanche.SymbolChoice;
using UtilityLibrary.WinControls;

namespace DalleZo.Avalanche.Toolbars
{
    /// <summary>
    /// Static factories for toolbar controls. The Controlled variants pass null handlers, so the
    /// caller wires events on ControlledItem.
    /// </summary>
    public class ToolbarBuilder
    {
        /// <summary>
        /// Takes the same arguments as CreateControlledPushButton plus the click handler. Use this
        /// when the handler is known at creation time and no wrapper is needed.
        /// </summary>
        public static ToolbarPushButton CreatePushButton(Image image, string text, string toolTip,
            EventHandler clickHandler, ToolbarItemDisplayStyle defaultDisplayStyle)
        {
            return new ToolbarPushButton(image, text, toolTip, clickHandler, defaultDisplayStyle);
        }

        public static ControlledToolbarItem CreateControlledPushButton(Image image, string text, string toolTip,
            ToolbarItemDisplayStyle defaultDisplayStyle)
        {
            return new ControlledToolbarItem(new ToolbarPushButton(image, text, toolTip, null, defaultDisplayStyle));
        }

        public static ToolbarCheckButton CreateCheckButton(Image image, string text, string toolTip,
            EventHandler checkedChangedHandler, ToolbarItemDisplayStyle defaultDisplayStyle)
        {
            return new ToolbarCheckButton(image, text, toolTip, checkedChangedHandler, defaultDisplayStyle);
        }

        public static ControlledToolbarItem CreateControlledCheckButton(Image image, string text, string toolTip,
            ToolbarItemDisplayStyle defaultDisplayStyle)
        {
            return new ControlledToolbarItem(new ToolbarCheckButton(image, text, toolTip, null, defaultDisplayStyle));
        }

        /// <summary>
        /// The click handler and the drop-down handler are separate arguments. The Controlled
        /// variant below passes null for both of them.
        /// </summary>
        public static ToolbarDropDownButton CreateDropDownButton(Image image, string text, string toolTip,
            EventHandler clickHandler, EventHandler dropDownHandler, ToolbarItemDisplayStyle defaultDisplayStyle)
        {
            return new ToolbarDropDownButton(image, text, toolTip, clickHandler, dropDownHandler, defaultDisplayStyle);
        }

        public static ControlledToolbarItem CreateControlledDropDownButton(Image image, string text, string toolTip,
            ToolbarItemDisplayStyle defaultDisplayStyle)
        {
            return new ControlledToolbarItem(new ToolbarDropDownButton(
                image, text, toolTip, null, null, defaultDisplayStyle)
                );
        }

        /// <summary>
        /// selectedItem is passed through as given, together with items. Nothing here checks that
        /// it appears in the items array or that the array is non-empty.
        /// </summary>
        public static ToolbarComboButton CreateComboButton(Image image, string[] items, string selectedItem,
            string toolTip, EventHandler textChangedHandler, ToolbarItemDisplayStyle defaultDisplayStyle)
        {
            return new ToolbarComboButton(image, items, selectedItem, toolTip, textChangedHandler, defaultDisplayStyle);
        }

        public static GenericToolbarItem CreateGeneric(Control c, string toolTip, Size optimalSize)
        {
            return new GenericToolbarItem(c, toolTip, optimalSize);
        }

        /// <summary>
        /// The declared return type is the base GenericToolbarItem, so a caller reaches the
        /// variable-width subclass only by casting. minWidth is passed only to that subclass.
        /// </summary>
        public static GenericToolbarItem CreateGenericVariableWidth(Control c, string toolTip,
            Size optimalSize, int minWidth)
        {
            return new GenericVariableWidthToolbarItem(c, toolTip, optimalSize, minWidth);
        }

        public static ToolbarTextComboBox CreateTextComboBox()
        {
            return new ToolbarTextComboBox();
        }

        /// <summary>
        /// Keeps the default height and replaces only the width; for example width 120 with default
        /// height 21 gives 120 by 21.
        /// </summary>
        public static ToolbarTextComboBox CreateTextComboBox(int width)
        {
            // The width is taken as given, with no check for zero or negative values. Only the
            // height comes from the fresh default instance.
            ToolbarTextComboBox textComboBox = new ToolbarTextComboBox();
            textComboBox.OptimalSize = new Size(width, textComboBox.OptimalSize.Height);
            return textComboBox;
        }

        /// <summary>
        /// Shared by every symbol box made here, so all of them see one history of entered text.
        /// </summary>
        public static StringHistory SymbolHistory = new StringHistory();

        /// <summary>
        /// The static SymbolHistory field is read at call time. A StringHistory assigned to it
        /// later reaches only the boxes made after that, while earlier boxes keep sharing the old
        /// one.
        /// </summary>
        public static ToolbarAutoCompleteTextBox CreateSymbolAutoCompleteTexBox()        
        {
            // History and lookup mode are set before the width cap, and the lookup mode is read
            // once here, so later changes to the search mode do not reach this box.
            ToolbarAutoCompleteTextBox s = new ToolbarAutoCompleteTextBox();
            s.StringHistory = SymbolHistory;
          
            s.LookupMode = SymbolsAutoComplete.Instance.CurrentSearchMode;
            // The maximum width is what 60 characters of text need in this box's font.
            s.MaxWidth = s.OptimalSizeForContent("123456789012345678901234567890123456789012345678901234567890").Width;
            return s;
        }


        public static ToolbarComboTree CreateComboTree()
        {
            return new ToolbarComboTree();
        }

        public static ToolbarVariableWidthTextComboBox CreateVariableWidthTextComboBox()
        {
            return new ToolbarVariableWidthTextComboBox();
        }

        public static ToolbarNumbersOnlyComboBox CreateNumbersOnlyComboBox()
        {
            return new ToolbarNumbersOnlyComboBox();
        }

        public static ToolbarTextBox CreateTextBox()
        {
            return new ToolbarTextBox();
        }

        public static ToolbarVariableWidthTextBox CreateVariableWidthTextBox()
        {
            return new ToolbarVariableWidthTextBox();
        }

        public static ToolbarColorPicker CreateColorPicker()
        {
            return new ToolbarColorPicker();
        }

        public static ToolbarLabel CreateLabel(Image image, string text, string maxText, string toolTip,
            ToolbarItemDisplayStyle defaultDisplayStyle)
        {
            return new ToolbarLabel(image, text, maxText, toolTip, defaultDisplayStyle);
        }

        /// <summary>
        /// minValue and maxValue are passed on unchecked, so their order is not enforced here.
        /// </summary>
        public static ToolbarNumericUpDown CreateNumericUpDown(int minValue, int maxValue)
        {
            return new ToolbarNumericUpDown(minValue, maxValue);
        }

        /// <summary>
        /// Unlike the button variants, there is no handler argument to set to null. The only
        /// difference from CreateNumericUpDown is the wrapper around the same control.
        /// </summary>
        public static ControlledToolbarItem CreateControlledNumericUpDown(int minValue, int maxValue)
        {
            return new ControlledToolbarItem(new ToolbarNumericUpDown(minValue, maxValue));
        }
    }
}
