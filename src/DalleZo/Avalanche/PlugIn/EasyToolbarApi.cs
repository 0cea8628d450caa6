/*
 * Builds Avalanche toolbars for plug-ins from lightweight item descriptors. Each descriptor is an
 * IEasyToolbarItem, and most also derive from a LorleZo proxy class. On request, a descriptor
 * makes a fresh toolbar control, the controller that drives it, an optional label-plus-control
 * pairing, and an info record for the toolbar editor. EasyToolbar collects descriptors in
 * insertion order and answers every host query by scanning that list, matching items by name.
 * EasyToolbarBuilder is a set of static shortcuts for constructing descriptors, and the small
 * subclasses at the end fix the slot name and context sensitivity.
 */
namespace DalleZo.Avalanche.PlugIn
{
    using System.Collections.Generic;

    using DalleZo.Avalanche.Toolbars;
    using LorleZo;

    using AvalancheResources;

    /// <summary>
    /// Includes a number of static methods which make it simpler and
    /// faster to create instances of Avalanche toolbars and create and
    /// register them during a plug-in's registration process.
    /// </summary>
    public class EasyToolbarBuilder
    {
        /// <summary>
        /// Returns a new separator on each call, unlike StdSeparator, which hands back the one
        /// shared instance; both report the same item name "Separator".
        /// </summary>
        public static EasyToolbarSeparator CreateSeparator()
        {
            return new EasyToolbarSeparator();
        }

        /// <summary>
        /// The Std variants only set the item name, so text, tooltip and image stay null and the
        /// display style is the enum's default value.
        /// </summary>
        public static EasyToolbarPushButton CreatePushButtonStd(string name)
        {
            return new EasyToolbarPushButton(name);
        }

        /// <summary>
        /// The image is cloned inside the button's constructor, so the caller may dispose its own
        /// image after this returns.
        /// </summary>
        public static EasyToolbarPushButton CreatePushButton(string name, string text, string description,
            System.Drawing.Image image, ToolbarItemDisplayStyle defaultDisplayStyle)
        {
            return new EasyToolbarPushButton(name, image, text, description, defaultDisplayStyle);
        }

        public static EasyToolbarCheckButton CreateCheckButtonStd(string name)
        {
            return new EasyToolbarCheckButton(name);
        }

        public static EasyToolbarCheckButton CreateCheckButton(string name, string text, string description,
            System.Drawing.Image image, ToolbarItemDisplayStyle defaultDisplayStyle)
        {
            return new EasyToolbarCheckButton(name, image, text, description, defaultDisplayStyle);
        }

        public static EasyToolbarDropDownButton CreateDropDownButtonStd(string name)
        {
            return new EasyToolbarDropDownButton(name);
        }

        public static EasyToolbarDropDownButton CreateDropDownButton(string name, string text, string description,
            System.Drawing.Image image, ToolbarItemDisplayStyle defaultDisplayStyle)
        {
            return new EasyToolbarDropDownButton(name, image, text, description, defaultDisplayStyle);
        }

        public static EasyToolbarTextBox CreateTextBoxStd(string name)
        {
            return new EasyToolbarTextBox(name);
        }

        public static EasyToolbarTextBox CreateTextBox(string name, string label, string toolTip)
        {
            return new EasyToolbarTextBox(name, label, toolTip);
        }

        /// <summary>
        /// The variable-width variants differ from the plain ones only in the concrete control
        /// their descriptor creates.
        /// </summary>
        public static EasyToolbarVariableWidthTextBox CreateVarTextBox(string name, string label, string toolTip)
        {
            return new EasyToolbarVariableWidthTextBox(name, label, toolTip);
        }

        public static EasyToolbarVariableWidthTextBox CreateVarTextBoxStd(string name)
        {
            return new EasyToolbarVariableWidthTextBox(name);
        }

        /// <summary>
        /// The minimum and maximum are stored as given and passed unchanged to every numeric
        /// control the descriptor later creates; they are not checked against each other here.
        /// </summary>
        public static EasyToolbarNumericUpDown CreateNumericUpDown(string name, string label, string toolTip, int minValue, int maxValue)
        {
            return new EasyToolbarNumericUpDown(name, label, toolTip, minValue, maxValue);
        }

        public static EasyToolbarTextComboBox CreateTextComboBox(string name, string label, string toolTip)
        {
            return new EasyToolbarTextComboBox(name, label, toolTip);
        }

        public static EasyToolbarTextComboBox CreateTextComboBoxStd(string name)
        {
            return new EasyToolbarTextComboBox(name);
        }

        public static EasyToolbarVariableWidthTextComboBox CreateVarTextComboBox(string name, string label, string toolTip)
        {
            return new EasyToolbarVariableWidthTextComboBox(name, label, toolTip);
        }

        public static EasyToolbarVariableWidthTextComboBox CreateVarTextComboBoxStd(string name)
        {
            return new EasyToolbarVariableWidthTextComboBox(name);
        }

        /// <summary>
        /// Only this overload exists for date pickers in the builder, though the descriptor also
        /// has a name-only constructor.
        /// </summary>
        public static EasyToolbarDatePicker CreateDatePicker(string name, string label, string toolTip)
        {
            return new EasyToolbarDatePicker(name, label, toolTip);
        }

        /// <summary>
        /// The symbol helpers return descriptors with fixed item names and no label, tooltip or
        /// image.
        /// </summary>
        public static EasyToolbarSymbolTextBox StdSymbolTextBox()
        {
            return new EasyToolbarSymbolTextBox();
        }

        public static EasyToolbarPickSymbolButton StdPickSymbolButton()
        {
            return new EasyToolbarPickSymbolButton();
        }

        public static EasyToolbarSymbolComboBox StdSymbolComboBox()
        {
            return new EasyToolbarSymbolComboBox();
        }

        /// <summary>
        /// Returns the static EasyToolbar.SEPARATOR, so every toolbar built with this call holds
        /// the same separator object; that object has no fields, so sharing it carries no
        /// per-toolbar state.
        /// </summary>
        public static IEasyToolbarItem StdSeparator()
        {
            return EasyToolbar.SEPARATOR;
        }

        /// <summary>
        /// Each fixed name here becomes the key that EasyToolbar matches in CreateToolbarItem and
        /// CreateToolbarItemController, and that the common-item definer is asked about.
        /// </summary>
        public static EasyToolbarPushButton StdBestFitButton()
        {
            return new EasyToolbarPushButton("BestFitButton");
        }

        public static EasyToolbarCheckButton StdFitColumnsChkButton()
        {
            return new EasyToolbarCheckButton("FitColumnsButton");
        }

        public static EasyToolbarTextComboBox StdAggregationCombo()
        {
            return new EasyToolbarTextComboBox("AggregationComboBox");
        }

        public static EasyToolbarCheckButton StdSnapshotToggleChkButton()
        {
            return new EasyToolbarCheckButton("SnapshotToggleButton");
        }

        public static EasyToolbarPushButton StdSnapshotRefreshButton()
        {
            return new EasyToolbarPushButton("SnapshotRefreshButton");
        }
    }

    /// <summary>
    /// Separator descriptor: it has no controller or editor info and is not a proxy, so EasyToolbar
    /// leaves it out of the proxy list but still lists its name.
    /// </summary>
    public class EasyToolbarSeparator : IEasyToolbarItem
    {
        #region IEasyToolbarItem Members

        /// <summary>
        /// A null controller is what CreateToolbarItemController hands back when it matches a
        /// separator by name.
        /// </summary>
        public LorleZo.IToolbarItemController EasyGetController()
        {
            return null;
        }

        public LorleZo.IToolbarItem EasyGetToolbarItem()
        {
            return new ToolbarSeparator();
        }

        /// <summary>
        /// Creates a new ToolbarSeparator on each call, so repeated lookups never share a control.
        /// </summary>
        public DalleZo.Avalanche.Toolbars.ControlledToolbarItem EasyGetControlledToolbarItem()
        {
            return new ControlledToolbarItem(this.EasyGetToolbarItem());
        }

        /// <summary>
        /// Every separator reports this same name, so a name lookup on a toolbar with several
        /// separators always stops at the first one.
        /// </summary>
        public string EasyGetItemName()
        {
            return "Separator";
        }

        public string EasyGetItemDescription()
        {
            return "Separator";
        }

        /// <summary>
        /// When the common-item definer does not claim "Separator", this null is added to the
        /// arrays from EasyToolbar.EasyGetToolbarItemInfos.
        /// </summary>
        public DalleZo.Avalanche.Toolbars.ToolbarItemInfo EasyGetItemInfo()
        {
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Push-button descriptor: it keeps a private image copy and its display settings, then stamps
    /// out a new ToolbarPushButton each time the host asks for one.
    /// </summary>
    public class EasyToolbarPushButton : LorleZo.ToolbarButtonProxy, IEasyToolbarItem
    {
        /// <summary>
        /// Either a clone of the caller's image or null; this object owns the copy, and it is
        /// cloned again for each control it creates.
        /// </summary>
        protected System.Drawing.Image myImage;
        protected string myText;
        protected string myToolTip;
        protected ToolbarItemDisplayStyle myDefaultDisplayStyle;

        /// <summary>
        /// Name-only form used by the Std builders and by EasyToolbarPickSymbolButton; every
        /// display field is left at its default.
        /// </summary>
        public EasyToolbarPushButton(string itemName)
            : base(itemName)
        {
        }

        /// <summary>
        /// Chains to the name-only constructor, so the proxy base is set up by name before the
        /// display fields are filled in.
        /// </summary>
        public EasyToolbarPushButton(string itemName, System.Drawing.Image image, string text, string toolTip, ToolbarItemDisplayStyle defaultDisplayStyle)
            : this(itemName)
        {
            // Cloning keeps the stored image independent of whatever the caller later does with
            // the original; a null image stays null.
            this.myImage = (image != null) ? image.Clone() as System.Drawing.Image : null;
            this.myText = text;
            this.myToolTip = toolTip;
            this.myDefaultDisplayStyle = defaultDisplayStyle;
        }

        #region IEasyToolbarItem Members

        public LorleZo.IToolbarItemController EasyGetController()
        {
            return new ToolbarButtonController(this.Name);
        }

        /// <summary>
        /// The host may call this many times, and each call yields a new control with its own image
        /// clone.
        /// </summary>
        public LorleZo.IToolbarItem EasyGetToolbarItem()
        {
            // A fresh clone per control, so disposing one control's image cannot affect the stored
            // copy or other controls.
            System.Drawing.Image image = (this.myImage != null) ? this.myImage.Clone() as System.Drawing.Image : null;
            return new ToolbarPushButton(image, this.myText, this.myToolTip, null, this.myDefaultDisplayStyle);
        }

        public DalleZo.Avalanche.Toolbars.ControlledToolbarItem EasyGetControlledToolbarItem()
        {
            return new ControlledToolbarItem(this.EasyGetToolbarItem());
        }

        public string EasyGetItemName()
        {
            return this.Name;
        }

        public string EasyGetItemDescription()
        {
            // Passes the tooltip, then the text, then the item name to FirstNotEmpty, in that
            // order.
            return EasyToolbarHelper.FirstNotEmpty(this.myToolTip, this.myText, this.Name);
        }

        /// <summary>
        /// Unlike EasyGetToolbarItem, this passes the stored image itself rather than a clone.
        /// </summary>
        public DalleZo.Avalanche.Toolbars.ToolbarItemInfo EasyGetItemInfo()
        {
            return new ToolbarItemInfo(this.Name, this.EasyGetItemDescription(), this.myImage);
        }

        #endregion
    }

    /// <summary>
    /// Check-button descriptor; it works exactly like the push button except that the control it
    /// creates is a ToolbarCheckButton.
    /// </summary>
    public class EasyToolbarCheckButton : LorleZo.ToolbarButtonProxy, IEasyToolbarItem
    {
        protected System.Drawing.Image myImage;
        protected string myText;
        protected string myToolTip;
        protected ToolbarItemDisplayStyle myDefaultDisplayStyle;

        public EasyToolbarCheckButton(string itemName)
            : base(itemName)
        {
        }

        public EasyToolbarCheckButton(string itemName, System.Drawing.Image image, string text, string toolTip, ToolbarItemDisplayStyle defaultDisplayStyle)
            : this(itemName)
        {
            this.myImage = (image != null) ? image.Clone() as System.Drawing.Image : null;
            this.myText = text;
            this.myToolTip = toolTip;
            this.myDefaultDisplayStyle = defaultDisplayStyle;
        }

        #region IEasyToolbarItem Members

        public LorleZo.IToolbarItemController EasyGetController()
        {
            return new ToolbarButtonController(this.Name);
        }

        /// <summary>
        /// Each call returns a new check button with its own image clone, built from the stored
        /// text, tooltip and display style.
        /// </summary>
        public LorleZo.IToolbarItem EasyGetToolbarItem()
        {
            System.Drawing.Image image = (this.myImage != null) ? this.myImage.Clone() as System.Drawing.Image : null;
            return new ToolbarCheckButton(image, this.myText, this.myToolTip, null, this.myDefaultDisplayStyle);
        }

        public DalleZo.Avalanche.Toolbars.ControlledToolbarItem EasyGetControlledToolbarItem()
        {
            return new ControlledToolbarItem(this.EasyGetToolbarItem());
        }

        public string EasyGetItemName()
        {
            return this.Name;
        }

        public string EasyGetItemDescription()
        {
            return EasyToolbarHelper.FirstNotEmpty(this.myToolTip, this.myText, this.Name);
        }

        public DalleZo.Avalanche.Toolbars.ToolbarItemInfo EasyGetItemInfo()
        {
            return new ToolbarItemInfo(this.Name, this.EasyGetItemDescription(), this.myImage);
        }

        #endregion
    }

    /// <summary>
    /// Drop-down descriptor; it is built on the drop-down proxy and pairs its controls with a
    /// drop-down controller.
    /// </summary>
    public class EasyToolbarDropDownButton : LorleZo.ToolbarDropDownButtonProxy, IEasyToolbarItem
    {
        protected System.Drawing.Image myImage;
        protected string myText;
        protected string myToolTip;
        protected ToolbarItemDisplayStyle myDefaultDisplayStyle;

        public EasyToolbarDropDownButton(string itemName)
            : base(itemName)
        {
        }

        /// <summary>
        /// Chains straight to the base by name; the same fields are then set as in the push-button
        /// constructor.
        /// </summary>
        public EasyToolbarDropDownButton(string itemName, System.Drawing.Image image, string text, string toolTip, ToolbarItemDisplayStyle defaultDisplayStyle)
            : base(itemName)
        {
            this.myImage = (image != null) ? image.Clone() as System.Drawing.Image : null;
            this.myText = text;
            this.myToolTip = toolTip;
            this.myDefaultDisplayStyle = defaultDisplayStyle;
        }

        #region IEasyToolbarItem Members

        public LorleZo.IToolbarItemController EasyGetController()
        {
            return new ToolbarDropDownButtonController(this.Name);
        }

        /// <summary>
        /// Both of the two nulls passed here go to the ToolbarDropDownButton constructor; the rest
        /// of the arguments match the push-button case.
        /// </summary>
        public LorleZo.IToolbarItem EasyGetToolbarItem()
        {
            System.Drawing.Image image = (this.myImage != null) ? this.myImage.Clone() as System.Drawing.Image : null;
            return new ToolbarDropDownButton(image, this.myText, this.myToolTip, null, null, this.myDefaultDisplayStyle);
        }

        public DalleZo.Avalanche.Toolbars.ControlledToolbarItem EasyGetControlledToolbarItem()
        {
            return new ControlledToolbarItem(this.EasyGetToolbarItem());
        }

        public string EasyGetItemName()
        {
            return this.Name;
        }

        public string EasyGetItemDescription()
        {
            return EasyToolbarHelper.FirstNotEmpty(this.myToolTip, this.myText, this.Name);
        }

        public DalleZo.Avalanche.Toolbars.ToolbarItemInfo EasyGetItemInfo()
        {
            return new ToolbarItemInfo(this.Name, this.EasyGetItemDescription(), this.myImage);
        }

        #endregion
    }

    /// <summary>
    /// Text-box descriptor: it stores an optional label and tooltip, and creates its text box and,
    /// when a label is set, a caption beside it.
    /// </summary>
    public class EasyToolbarTextBox : LorleZo.ToolbarTextBoxProxy, IEasyToolbarItem
    {
        private string myLabel;
        private string myToolTip;

        public EasyToolbarTextBox(string itemName)
            : base(itemName)
        {
        }

        public EasyToolbarTextBox(string itemName, string label, string toolTip)
            : base(itemName)
        {
            this.myLabel = label;
            this.myToolTip = toolTip;
        }

        #region IEasyToolbarItem Members

        public LorleZo.IToolbarItemController EasyGetController()
        {
            return new ToolbarTextBoxController(this.Name);
        }

        /// <summary>
        /// The label and tooltip are not applied to the text box itself; they only reach the host
        /// through EasyGetControlledToolbarItem and the description.
        /// </summary>
        public LorleZo.IToolbarItem EasyGetToolbarItem()
        {
            return new ToolbarTextBox();
        }

        /// <summary>
        /// Only a null label skips the caption; an empty string still produces a ToolbarLabel, with
        /// empty text.
        /// </summary>
        public DalleZo.Avalanche.Toolbars.ControlledToolbarItem EasyGetControlledToolbarItem()
        {
            if (this.myLabel == null)
                return new ControlledToolbarItem(this.EasyGetToolbarItem());
            // The label string fills both text arguments, and the tooltip is reused as the
            // caption's tooltip; TextOnly means the caption shows no image.
            ToolbarLabel label = new ToolbarLabel(null, this.myLabel, this.myLabel, this.myToolTip, ToolbarItemDisplayStyle.TextOnly);
            return new ControlledToolbarItem(label, this.EasyGetToolbarItem());
        }

        public string EasyGetItemName()
        {
            return this.Name;
        }

        public string EasyGetItemDescription()
        {
            // Passes the tooltip, then the label, then the name to FirstNotEmpty; a name-only text
            // box therefore passes null, null and the name.
            return EasyToolbarHelper.FirstNotEmpty(this.myToolTip, this.myLabel, this.Name);
        }

        /// <summary>
        /// Uses the editor's fixed text-box icon, because this descriptor has no image of its own.
        /// </summary>
        public DalleZo.Avalanche.Toolbars.ToolbarItemInfo EasyGetItemInfo()
        {
            return new ToolbarItemInfo(this.Name, this.EasyGetItemDescription(), AvalancheImages.ToolbarEditor.TextBox);
        }

        #endregion
    }

    /// <summary>
    /// Same label and caption logic as EasyToolbarTextBox, but it creates the variable-width text
    /// box control.
    /// </summary>
    public class EasyToolbarVariableWidthTextBox : LorleZo.ToolbarTextBoxProxy, IEasyToolbarItem
    {
        private string myLabel;
        private string myToolTip;

        public EasyToolbarVariableWidthTextBox(string itemName)
            : base(itemName)
        {
        }

        public EasyToolbarVariableWidthTextBox(string itemName, string label, string toolTip)
            : base(itemName)
        {
            this.myLabel = label;
            this.myToolTip = toolTip;
        }

        #region IEasyToolbarItem Members

        public LorleZo.IToolbarItemController EasyGetController()
        {
            return new ToolbarTextBoxController(this.Name);
        }

        public LorleZo.IToolbarItem EasyGetToolbarItem()
        {
            // The only difference from EasyToolbarTextBox is this concrete control type; the
            // controller and info icon are the same.
            return new ToolbarVariableWidthTextBox();
        }

        public DalleZo.Avalanche.Toolbars.ControlledToolbarItem EasyGetControlledToolbarItem()
        {
            if (this.myLabel == null)
                return new ControlledToolbarItem(this.EasyGetToolbarItem());
            ToolbarLabel label = new ToolbarLabel(null, this.myLabel, this.myLabel, this.myToolTip, ToolbarItemDisplayStyle.TextOnly);
            return new ControlledToolbarItem(label, this.EasyGetToolbarItem());
        }

        public string EasyGetItemName()
        {
            return this.Name;
        }

        public string EasyGetItemDescription()
        {
            return EasyToolbarHelper.FirstNotEmpty(this.myToolTip, this.myLabel, this.Name);
        }

        public DalleZo.Avalanche.Toolbars.ToolbarItemInfo EasyGetItemInfo()
        {
            return new ToolbarItemInfo(this.Name, this.EasyGetItemDescription(), AvalancheImages.ToolbarEditor.TextBox);
        }

        #endregion
    }

    /// <summary>
    /// Numeric up-down descriptor: it holds the range and optional label, and has no name-only
    /// constructor.
    /// </summary>
    public class EasyToolbarNumericUpDown : ToolbarUpDownProxy, IEasyToolbarItem
    {
        private int myMinValue;
        private int myMaxValue;

        private string myLabel;
        private string myToolTip;

        /// <summary>
        /// For example, a minimum of 1 and a maximum of 10 are kept here and given to each
        /// ToolbarNumericUpDown created later.
        /// </summary>
        public EasyToolbarNumericUpDown(string itemName, string label, string toolTip, int minValue, int maxValue)
            : base(itemName)
        {
            this.myLabel = label;
            this.myToolTip = toolTip;
            this.myMinValue = minValue;
            this.myMaxValue = maxValue;
        }

        #region IEasyToolbarItem Members

        public LorleZo.IToolbarItemController EasyGetController()
        {
            return new ToolbarUpDownController(this.Name);
        }

        /// <summary>
        /// Each call builds a new control from the stored bounds, so all copies share the same
        /// range.
        /// </summary>
        public LorleZo.IToolbarItem EasyGetToolbarItem()
        {
            return new ToolbarNumericUpDown(this.myMinValue, this.myMaxValue);
        }

        /// <summary>
        /// Same pattern as the text boxes: a caption is added only when the label is not null.
        /// </summary>
        public DalleZo.Avalanche.Toolbars.ControlledToolbarItem EasyGetControlledToolbarItem()
        {
            if (this.myLabel == null)
                return new ControlledToolbarItem(this.EasyGetToolbarItem());
            ToolbarLabel label = new ToolbarLabel(null, this.myLabel, this.myLabel, this.myToolTip, ToolbarItemDisplayStyle.TextOnly);
            return new ControlledToolbarItem(label, this.EasyGetToolbarItem());
        }

        public string EasyGetItemName()
        {
            return this.Name;
        }

        public string EasyGetItemDescription()
        {
            return EasyToolbarHelper.FirstNotEmpty(this.myToolTip, this.myLabel, this.Name);
        }

        public DalleZo.Avalanche.Toolbars.ToolbarItemInfo EasyGetItemInfo()
        {
            return new ToolbarItemInfo(this.Name, this.EasyGetItemDescription(), AvalancheImages.ToolbarEditor.UpDown);
        }

        #endregion
    }
    /// <summary>
    /// Fixed-width combo descriptor; the symbol combo below derives from it and only fixes the
    /// name.
    /// </summary>
    public class EasyToolbarTextComboBox : ToolbarTextComboBoxProxy, IEasyToolbarItem
    {
        private string myLabel;
        private string myToolTip;

        public EasyToolbarTextComboBox(string itemName)
            : base(itemName)
        {
        }

        public EasyToolbarTextComboBox(string itemName, string label, string toolTip)
            : base(itemName)
        {
            this.myLabel = label;
            this.myToolTip = toolTip;
        }

        #region IEasyToolbarItem Members

        public LorleZo.IToolbarItemController EasyGetController()
        {
            return new ToolbarTextComboBoxController(this.Name);
        }

        public LorleZo.IToolbarItem EasyGetToolbarItem()
        {
            return new ToolbarTextComboBox();
        }

        /// <summary>
        /// As with the text box, a null label yields only the combo, and any other label value puts
        /// a caption before it.
        /// </summary>
        public DalleZo.Avalanche.Toolbars.ControlledToolbarItem EasyGetControlledToolbarItem()
        {
            if (this.myLabel == null)
                return new ControlledToolbarItem(this.EasyGetToolbarItem());
            ToolbarLabel label = new ToolbarLabel(null, this.myLabel, this.myLabel, this.myToolTip, ToolbarItemDisplayStyle.TextOnly);
            return new ControlledToolbarItem(label, this.EasyGetToolbarItem());
        }

        public string EasyGetItemName()
        {
            return this.Name;
        }

        public string EasyGetItemDescription()
        {
            return EasyToolbarHelper.FirstNotEmpty(this.myToolTip, this.myLabel, this.Name);
        }

        public DalleZo.Avalanche.Toolbars.ToolbarItemInfo EasyGetItemInfo()
        {
            return new ToolbarItemInfo(this.Name, this.EasyGetItemDescription(), AvalancheImages.ToolbarEditor.TextComboBox);
        }

        #endregion
    }

    /// <summary>
    /// Variable-width combo descriptor; it shares the text-combo controller and editor icon with
    /// EasyToolbarTextComboBox.
    /// </summary>
    public class EasyToolbarVariableWidthTextComboBox : ToolbarTextComboBoxProxy, IEasyToolbarItem
    {
        private string myLabel;
        private string myToolTip;

        public EasyToolbarVariableWidthTextComboBox(string itemName)
            : base(itemName)
        {
        }

        public EasyToolbarVariableWidthTextComboBox(string itemName, string label, string toolTip)
            : base(itemName)
        {
            this.myLabel = label;
            this.myToolTip = toolTip;
        }

        #region IEasyToolbarItem Members

        public LorleZo.IToolbarItemController EasyGetController()
        {
            return new ToolbarTextComboBoxController(this.Name);
        }

        /// <summary>
        /// The concrete control type is the only difference from the fixed-width combo.
        /// </summary>
        public LorleZo.IToolbarItem EasyGetToolbarItem()
        {
            return new ToolbarVariableWidthTextComboBox();
        }

        public DalleZo.Avalanche.Toolbars.ControlledToolbarItem EasyGetControlledToolbarItem()
        {
            if (this.myLabel == null)
                return new ControlledToolbarItem(this.EasyGetToolbarItem());
            ToolbarLabel label = new ToolbarLabel(null, this.myLabel, this.myLabel, this.myToolTip, ToolbarItemDisplayStyle.TextOnly);
            return new ControlledToolbarItem(label, this.EasyGetToolbarItem());
        }

        public string EasyGetItemName()
        {
            return this.Name;
        }

        public string EasyGetItemDescription()
        {
            return EasyToolbarHelper.FirstNotEmpty(this.myToolTip, this.myLabel, this.Name);
        }

        public DalleZo.Avalanche.Toolbars.ToolbarItemInfo EasyGetItemInfo()
        {
            return new ToolbarItemInfo(this.Name, this.EasyGetItemDescription(), AvalancheImages.ToolbarEditor.TextComboBox);
        }

        #endregion
    }

    /// <summary>
    /// Uses the name-only base constructor, so no caption is attached and the description passes
    /// null, null, then this fixed name.
    /// </summary>
    public class EasyToolbarSymbolComboBox : EasyToolbarTextComboBox
    {
        public EasyToolbarSymbolComboBox() : base("SymbolEntryComboBox") { }
    }

    public class EasyToolbarSymbolTextBox : EasyToolbarTextBox
    {
        public EasyToolbarSymbolTextBox() : base("SymbolEntryTextBox") { }
    }

    /// <summary>
    /// With no image or text stored, each push button it creates receives a null image and null
    /// text.
    /// </summary>
    public class EasyToolbarPickSymbolButton : EasyToolbarPushButton
    {
        public EasyToolbarPickSymbolButton() : base("PickSymbolButton") { }
    }

    /// <summary>
    /// Date-picker descriptor: the label and tooltip it stores are used only to build the
    /// description.
    /// </summary>
    public class EasyToolbarDatePicker : ToolbarDatePickerProxy, IEasyToolbarItem
    {
        private string myLabel;
        private string myToolTip;

        public EasyToolbarDatePicker(string name) : base(name)
        {
        }

        public EasyToolbarDatePicker(string name, string label, string toolTip) : base(name)
        {
            this.myLabel = label;
            this.myToolTip = toolTip;
        }

        #region IEasyToolbarItem Members

        public IToolbarItemController EasyGetController()
        {
            return new ToolbarDatePickerController(this.Name);
        }

        /// <summary>
        /// Each call creates a new date picker; neither label nor tooltip is given to it.
        /// </summary>
        public IToolbarItem EasyGetToolbarItem()
        {
            return new ToolbarDatePicker();
        }

        /// <summary>
        /// Unlike the other labelled descriptors, this never adds a caption, even when a label was
        /// supplied.
        /// </summary>
        public ControlledToolbarItem EasyGetControlledToolbarItem()
        {
            return new ControlledToolbarItem(this.EasyGetToolbarItem());
        }

        public string EasyGetItemName()
        {
            return this.Name;
        }

        public string EasyGetItemDescription()
        {
            return EasyToolbarHelper.FirstNotEmpty(this.myToolTip, this.myLabel, this.Name);
        }

        public ToolbarItemInfo EasyGetItemInfo()
        {
            return new ToolbarItemInfo(this.Name, this.EasyGetItemDescription(), AvalancheImages.ToolbarEditor.Unknown);
        }

        #endregion
    }

    /// <summary>
    /// This base class makes it easier to program toolbars by providing the basic
    /// interface for IEasyToolbar and allowing you to create and register toolbars by
    /// creating classes that inherit from this base class. 
    /// </summary>
    /// <remarks>
    /// This class defines a guide-line for how you should implement your class members
    /// in your derived classes.
    /// </remarks>
    public class EasyToolbar : IEasyToolbar
    {
        /// <summary>
        /// Shared separator returned by EasyToolbarBuilder.StdSeparator; as a static readonly field
        /// it is created once and shared by all toolbars.
        /// </summary>
        public static readonly IEasyToolbarItem SEPARATOR = new EasyToolbarSeparator();

        /// <summary>
        /// The slot, name and context flag are fixed at construction and have no setters in this
        /// class.
        /// </summary>
        private string mySlotName;
        private string myToolbarName;
        private bool myIsContextSensitive;
        /// <summary>
        /// The order of this list sets the order of names, proxies and infos reported to the host,
        /// and the first match wins in name lookups.
        /// </summary>
        private List<IEasyToolbarItem> myItems = new List<IEasyToolbarItem>();

        public EasyToolbar(string slotName, string toolbarName, bool isContextSensitive)
        {
            this.mySlotName = slotName;
            this.myToolbarName = toolbarName;
            this.myIsContextSensitive = isContextSensitive;
        }

        /// <summary>
        /// The params form allows calls such as Add(StdSeparator(), StdBestFitButton()); null
        /// elements are stored as given.
        /// </summary>
        protected void Add(params IEasyToolbarItem[] easyItems)
        {
            this.myItems.AddRange(easyItems);
        }

        /// <summary>
        /// Same effect as Add, but takes an existing array instead of a params list.
        /// </summary>
        protected void AddRange(IEasyToolbarItem[] easyItems)
        {
            this.myItems.AddRange(easyItems);
        }

        #region IEasyToolbar Members

        public string EasyGetSlotName()
        {
            return this.mySlotName;
        }

        public string EasyGetToolbarName()
        {
            return this.myToolbarName;
        }

        /// <summary>
        /// Builds a new array on each call, keeping list order and skipping any item that is not an
        /// IToolbarItemProxy, such as EasyToolbarSeparator.
        /// </summary>
        public IToolbarItemProxy[] EasyGetToolbarItemProxies()
        {
            List<IToolbarItemProxy> proxies = new List<IToolbarItemProxy>();
            foreach (IEasyToolbarItem item in this.myItems)
            {
                // The type test stops the cast below from ever yielding null for a stored item.
                if (item is IToolbarItemProxy)
                {
                    proxies.Add(item as IToolbarItemProxy);
                }
            }
            return proxies.ToArray();
        }

        /// <summary>
        /// The name list includes separators and duplicates, so three items where two are
        /// separators give three names, "Separator" appearing twice.
        /// </summary>
        public ToolbarInfo EasyGetToolbarInfo()
        {
            return new ToolbarInfo(this.myToolbarName, this.myIsContextSensitive, this.EasyGetItemNames());
        }

        /// <summary>
        /// Linear search with ordinal string equality; for example, with items named Separator,
        /// PickSymbolButton and Separator, asking for "Separator" builds from the first one.
        /// </summary>
        public ControlledToolbarItem CreateToolbarItem(string itemName)
        {
            foreach (IEasyToolbarItem item in this.myItems)
            {
                // Matches are case-sensitive, so "bestfitbutton" will not find "BestFitButton".
                if (item.EasyGetItemName() == itemName)
                {
                    return item.EasyGetControlledToolbarItem();
                }
            }
            // An unknown name yields the shared EMPTY value rather than null.
            return ControlledToolbarItem.EMPTY;
        }

        /// <summary>
        /// The same first-match search as CreateToolbarItem, but it asks the item for its
        /// controller instead.
        /// </summary>
        public IToolbarItemController CreateToolbarItemController(string itemName)
        {
            foreach (IEasyToolbarItem item in this.myItems)
            {
                if (item.EasyGetItemName() == itemName)
                {
                    return item.EasyGetController();
                }
            }
            // Null is returned both for an unknown name and for a matched separator, so callers
            // cannot tell the two apart from the result.
            return null;
        }

        public int EasyGetToolbarItemCount()
        {
            return this.myItems.Count;
        }

        /// <summary>
        /// Valid indexes run from 0 to EasyGetToolbarItemCount() - 1; anything else makes the List
        /// indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public IEasyToolbarItem EasyGetToolbarItemAt(int index)
        {
            return this.myItems[index];
        }

        /// <summary>
        /// Names come out in insertion order, one per item, with no de-duplication.
        /// </summary>
        public string[] EasyGetItemNames()
        {
            List<string> names = new List<string>();
            foreach (IEasyToolbarItem item in this.myItems)
            {
                names.Add(item.EasyGetItemName());
            }
            return names.ToArray();
        }

        /// <summary>
        /// The four On* hooks run no logic of their own beyond forwarding to EasyActivate and
        /// EasyDeactivate; subclasses that override them should call the base so those methods
        /// still run.
        /// </summary>
        public virtual void OnEasyActivating()
        {
        }

        /// <summary>
        /// EasyActivate runs only from this "activated" step, not from OnEasyActivating.
        /// </summary>
        public virtual void OnEasyActivated()
        {
            this.EasyActivate();
        }

        /// <summary>
        /// EasyDeactivate runs during the "deactivating" step, before OnEasyDeactivated.
        /// </summary>
        public virtual void OnEasyDeactivating()
        {
            this.EasyDeactivate();
        }

        public virtual void OnEasyDeactivated()
        {
        }

        /// <summary>
        /// Asks the shared common-item definer by item name only, so any item whose name the
        /// definer knows is treated as common.
        /// </summary>
        private bool isCommonItem(IEasyToolbarItem item)
        {
            return EasyCommonToolbarItemDefiner.Instance.IsCommonItem(item.EasyGetItemName());
        }

        /// <summary>
        /// For a common item, the definer's info replaces the item's own, so a custom icon or
        /// description on such an item is not used here.
        /// </summary>
        private ToolbarItemInfo GetToolbarItemInfo(IEasyToolbarItem item)
        {
            if (this.isCommonItem(item))
                return EasyCommonToolbarItemDefiner.Instance.GetToolbarItemInfo(item.EasyGetItemName());
            return item.EasyGetItemInfo();
        }

        /// <summary>
        /// Passing false leaves out common items; passing true keeps every item, using the
        /// definer's info for the common ones.
        /// </summary>
        public ToolbarItemInfo[] EasyGetToolbarItemInfos(bool includeCommonItems)
        {
            List<ToolbarItemInfo> infos = new List<ToolbarItemInfo>();
            foreach (IEasyToolbarItem item in this.myItems)
            {
                // The short-circuit skips the definer lookup entirely when includeCommonItems is
                // true.
                if (includeCommonItems || !this.isCommonItem(item))
                {
                    infos.Add(this.GetToolbarItemInfo(item));
                }
            }
            return infos.ToArray();
        }

        /// <summary>
        /// The toolbar name fills both name arguments, and common items are always excluded from
        /// the group.
        /// </summary>
        public ToolbarItemGroupInfo EasyGetToolbarGroupInfo()
        {
            return new ToolbarItemGroupInfo(
                this.myToolbarName,
                this.myToolbarName,
                this.myIsContextSensitive,
                this.EasyGetToolbarItemInfos(false));
        }

        #endregion

        /// <summary>
        /// Reads the static AvalancheFormBase.ActiveAvalancheForm on each access; nothing is cached
        /// here.
        /// </summary>
        protected AvalancheForm ActiveAvalancheForm
        {
            get
            {
                return AvalancheFormBase.ActiveAvalancheForm;
            }
        }

        /// <summary>
        /// Empty by default; overrides run when the host calls OnEasyActivated.
        /// </summary>
        public virtual void EasyActivate()
        {
        }

        public virtual void EasyDeactivate()
        {
        }
    }

    /// <summary>
    /// Places a toolbar in the "Active Plug-in" slot and always marks it as context-sensitive.
    /// </summary>
    public class EasyCommonPlugInToolbar : EasyToolbar
    {
        public EasyCommonPlugInToolbar(string toolbarName)
            : base("Active Plug-in", toolbarName, true)
        {
        }
    }

    /// <summary>
    /// Places a toolbar in the "Drawing Tools" slot and always marks it as context-sensitive.
    /// </summary>
    public class EasyDrawingToolsToolbar : EasyToolbar
    {
        public EasyDrawingToolsToolbar(string toolbarName)
            : base("Drawing Tools", toolbarName, true)
        {
        }
    }
}
