/*
 * Registers the Spread Matrix window as a plug-in, supplying its menu and button text and icon,
 * creating and serializing SpreadMatrixForm, and describing one toolbar. The toolbar item names
 * are string constants used in four places: the toolbar layout, the item group, the item factory
 * and the controller factory. An item needs an entry in each to have both a control and a
 * controller. Deserialization takes the Kit from the formatter's context dictionary, keyed by
 * typeof(Kit).
 */
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Windows.Forms.Utility;
using LorleZo;
using AvalancheResources;

namespace DalleZo.Avalanche.SpreadMatrix
{
	[OrderAttribute(30, 5)]
	public class SpreadMatrixTemplate : FormTemplate
	{
		/// <summary>
		/// The same string serves as menu text, button text, toolbar name and item group name.
		/// </summary>
		private const string SPREAD_MATRIX_TOOLBAR = "Spread Matrix";

		public const string ROOT_ENTRY_TEXT_BOX = "SM:RootEntryTextBox";
		public const string MATRIX_DIMENSION_LIMIT_UP_DOWN = "SM:MatrixMaxDimUpDown";
		public const string MATRIX_IS_CALCULATED_CHECK_BOX = "SM:MatrixIsCalculatedCheckBox";
		public const string MIN_FIT_COLUMNS_BUTTON = "SM:MinFitColumnsButton";
		public const string SHORT_HEADERS = "SM:ShortHeaders";

		#region PlugIn Template Members

		public override string MenuItemText
		{
			get { return SPREAD_MATRIX_TOOLBAR; }
		}

		public override string ButtonText
		{
			get { return SPREAD_MATRIX_TOOLBAR; }
		}

		public override Icon Icon
		{
			get { return AvalancheIcons.PlugInIcons.Quotes; }
		}

		public override Shortcut MenuItemDefaultShortcut
		{
			get { return Shortcut.None; }
		}

		public override AvalancheForm NewForm(Kit kit)
		{
			SpreadMatrixForm form = new SpreadMatrixForm(kit, this);
			form.Icon = Icon;
			return form;
		}

		public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
		{
			// The caller must put an IDictionary holding the Kit under typeof(Kit) into
			// formatter.Context.Context, or this cast fails.
			Kit kit = (Kit) ((IDictionary)formatter.Context.Context)[typeof(Kit)];
			SpreadMatrixForm form = new SpreadMatrixForm(kit, this, formatter, stream);
			form.Icon = Icon;
			return form;
		}

		public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form)
		{
			((SpreadMatrixForm) form).Serialize(formatter, stream);
		}

		public override ToolbarInfo[] DefinedToolbars()
		{
			ToolbarInfo[] toolbars = new ToolbarInfo[1];

			// BestFitButton and FitColumnsButton are not among this template's constants, so for
			// them CreateToolbarItem here returns EMPTY and CreateToolbarItemController returns
			// null.
			toolbars[0] = new ToolbarInfo(SPREAD_MATRIX_TOOLBAR, true, new string[] {
				SpreadMatrixTemplate.ROOT_ENTRY_TEXT_BOX,
				SpreadMatrixTemplate.MATRIX_DIMENSION_LIMIT_UP_DOWN,
				SpreadMatrixTemplate.MATRIX_IS_CALCULATED_CHECK_BOX,
				SpreadMatrixTemplate.MIN_FIT_COLUMNS_BUTTON,
				"BestFitButton", 
				"FitColumnsButton", 
				SHORT_HEADERS
			});

			return toolbars;
		}

		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			ToolbarItemGroupInfo[] groups = new ToolbarItemGroupInfo[1];

			// Five items are offered in the editor group, including the calculated check box,
			// which gets no control from CreateToolbarItem.
			groups[0] = new ToolbarItemGroupInfo(SPREAD_MATRIX_TOOLBAR, "Spread matrix toolbar items", true, new ToolbarItemInfo[]
			{
				new ToolbarItemInfo(SpreadMatrixTemplate.ROOT_ENTRY_TEXT_BOX, "Root entry", AvalancheImages.ToolbarEditor.TextComboBox),
				new ToolbarItemInfo(SpreadMatrixTemplate.MATRIX_DIMENSION_LIMIT_UP_DOWN, "Matrix Size Limit", AvalancheImages.ToolbarEditor.UpDown),
				new ToolbarItemInfo(SpreadMatrixTemplate.MATRIX_IS_CALCULATED_CHECK_BOX, "Is Calculated", AvalancheImages.ToolbarEditor.Button),
				new ToolbarItemInfo(SpreadMatrixTemplate.MIN_FIT_COLUMNS_BUTTON, "Minimal Fit", AvalancheImages.QuotesToolbar.BestFit),
				new ToolbarItemInfo(SpreadMatrixTemplate.SHORT_HEADERS, "Short Headers", AvalancheImages.ToolbarEditor.Button)
			});

			return groups;
		}

		public override ControlledToolbarItem CreateToolbarItem(string name)
		{
			switch (name)
			{
				case SpreadMatrixTemplate.ROOT_ENTRY_TEXT_BOX:
					ToolbarTextBox textBox = ToolbarBuilder.CreateTextBox();
					// Root entries are forced to upper case as they are typed.
					textBox.TextBox.CharacterCasing = CharacterCasing.Upper;
					textBox.Size = new Size(184, 20);

					return new ControlledToolbarItem(textBox);
				case SpreadMatrixTemplate.MATRIX_DIMENSION_LIMIT_UP_DOWN:
					ToolbarLabel label = new ToolbarLabel(null, "Size Limit:", "Size Limit:", "Matrix size limit", ToolbarItemDisplayStyle.TextImagePreferablyText);

					// upDown has no standard border, so need to place it inside a panel
					// but then panel will have no border too, so need to work around it
					// setting toolbarPanel-s label just to break into two separare toolbar items
					return new ControlledToolbarItem(label, ToolbarBuilder.CreateNumericUpDown(1, 36));
				case SpreadMatrixTemplate.MATRIX_IS_CALCULATED_CHECK_BOX:
					// No control is built for this item, although CreateToolbarItemController
					// still returns a button controller for it.
					return ControlledToolbarItem.EMPTY;
				case SpreadMatrixTemplate.MIN_FIT_COLUMNS_BUTTON:
					ToolbarPushButton minFitButton = ToolbarBuilder.CreatePushButton(AvalancheResources.AvalancheImages.QuotesToolbar.BestFit, "Minimal Fit", "Minimal Fit", null, ToolbarItemDisplayStyle.ImagePreferably);

					return new ControlledToolbarItem(minFitButton);
				case SpreadMatrixTemplate.SHORT_HEADERS:
					// A check button, so the header style toggles rather than firing once.
					ToolbarCheckButton shortHeadersButton = ToolbarBuilder.CreateCheckButton(null, 
						"Short Headers", "Use Month-Year instead of full symbol name in grid headers", null, ToolbarItemDisplayStyle.TextImagePreferablyText);
					
					return new ControlledToolbarItem(shortHeadersButton);
			}

			// Unknown names get the empty item rather than null.
			return ControlledToolbarItem.EMPTY;
		}

		// each controller class should have specific constructor accepting toolbar item name (profidingItemName)
		// rare exception: this is a place (spot) to store item's providing name in the controller object 
		// (which serves as that item's action holder)
		public override IToolbarItemController CreateToolbarItemController(string name)
		{
			// Each controller receives the item's name. Unknown names return null, unlike
			// CreateToolbarItem, which returns EMPTY.
			switch (name)
			{
				case SpreadMatrixTemplate.ROOT_ENTRY_TEXT_BOX:
					return new ToolbarTextBoxController(name);
				case SpreadMatrixTemplate.MATRIX_DIMENSION_LIMIT_UP_DOWN:
					return new ToolbarUpDownController(name);
				case SpreadMatrixTemplate.MATRIX_IS_CALCULATED_CHECK_BOX:
					return new ToolbarButtonController(name);
				case SpreadMatrixTemplate.MIN_FIT_COLUMNS_BUTTON:
					return new ToolbarButtonController(name);
				case SpreadMatrixTemplate.SHORT_HEADERS:
					return new ToolbarButtonController(name);
			}

			return null;
		}
		#endregion
	}
}
