/*
 * Lays out a fixed-size settings dialog in code and moves an SQuotesGridProperties in and out of
 * its controls through setData and getData. OK and Apply carry drop-down items built from the
 * parent window's chain of environments; each item is mapped to its environment, and choosing one
 * calls ApplyTo with that level, the current data and the default check box. Only OK items close
 * the dialog afterwards.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche.PlugIn;
using UtilityLibrary.Old;

namespace DalleZo.Avalanche.QuotesGrid
{
	/// <summary>
	/// Edits the display settings of a quotes grid. OK and Apply hand the settings to ApplyTo for
	/// the level chosen from their drop-down: this window, or each environment above it.
	/// </summary>
	public class QuotesGridPropertiesDialog : Form
	{
		/// <summary>
		/// level is where the settings go, newcp is the data from getData, and the flag mirrors
		/// chkChangeDefault.
		/// </summary>
		public delegate void ApplyToHandler(AvalancheEnvironmentForms level, SQuotesGridProperties newcp, bool isChangeDefaultChecked);
		/// <summary>
		/// A public field the owner sets; when it is null, choosing a level applies nothing, though
		/// an OK item still closes the dialog.
		/// </summary>
		public ApplyToHandler ApplyTo;

		/// <summary>
		/// The index of each name is the index of its picker in getData, setData and the layout, so
		/// the order of all of these must stay in step.
		/// </summary>
		private static readonly string[] ColorNames = new string[] {
			"Text", "Background", "Grid lines", "Selection border", "Selection anchor border",
			"Selection text", "Selection background", "Candlestick outline", "Candlestick up",
			"Candlestick down", "Moving up", "Moving unchanged", "Moving down" };

		private FontPickerControl myFontPicker;
		/// <summary>
		/// One picker per entry in ColorNames, created in InitializeComponent.
		/// </summary>
		private EnhancedColorPicker[] myColorPickers = new EnhancedColorPicker[ColorNames.Length];
		private CheckBox myChkCandlesticks;
		private CheckBox myChkScrollbars;
		private CheckBox myChkExpandedNames;
		private ComboBox myCbColorOnChange;
		private ComboBox myCbFlashOnChange;
		private ComboBox myCbNewHLOnChange;
		public CheckBox chkChangeDefault;
		private PopupButton btnOK;
		private PopupButton btnApply;
		private Button btnCancel;
		/// <summary>
		/// Keys are the MenuItem objects of both buttons and values are their environments;
		/// OnApplyTo looks up its sender here.
		/// </summary>
		private Hashtable myMenuToEnvMap = new Hashtable();

		public QuotesGridPropertiesDialog(Form parent)
		{
			InitializeComponent();
			// Each button gets its own set of items, which lets OnApplyTo tell OK items, which
			// close the dialog, from Apply items, which leave it open.
			btnOK.PopupItems = GetApplyToMenuItems(parent);
			btnApply.PopupItems = GetApplyToMenuItems(parent);
		}

		#region Layout
		/// <summary>
		/// Colour rows hold two pickers, even indexes on the left at x 8 and odd indexes on the
		/// right at x 224, and y moves down 26 after each odd index. With 13 colours, y goes from
		/// 64 to 220, and the last picker sits alone on the left; the next 34 pixels bring the
		/// check boxes to y 254. The client height is then taken from the final y.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			Text = "Quotes Grid Properties";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			myFontPicker = new FontPickerControl();
			myFontPicker.Location = new Point(8, 8);
			myFontPicker.Size = new Size(424, 48);
			Controls.Add(myFontPicker);

			int y = 64;
			for (int i = 0; i < ColorNames.Length; i++)
			{
				int x = (i % 2 == 0) ? 8 : 224;
				Label label = new Label();
				label.Text = ColorNames[i] + ":";
				label.Location = new Point(x, y + 3);
				label.Size = new Size(136, 16);
				Controls.Add(label);
				myColorPickers[i] = new EnhancedColorPicker();
				myColorPickers[i].Location = new Point(x + 140, y);
				myColorPickers[i].Size = new Size(60, 20);
				Controls.Add(myColorPickers[i]);
				if (i % 2 == 1)
					y += 26;
			}
			y += 34;

			myChkCandlesticks = AddCheckBox("Show candlesticks", 8, y);
			myChkScrollbars = AddCheckBox("Show scroll bars", 152, y);
			myChkExpandedNames = AddCheckBox("Expanded names", 296, y);
			y += 28;

			string[] colorChanges = new string[] { "(none)", "Whole cell", "Symbol", "Last" };
			myCbColorOnChange = AddComboBox("Paint direction color on:", colorChanges, y);
			y += 26;
			myCbFlashOnChange = AddComboBox("Flash direction color on:", colorChanges, y);
			y += 26;
			myCbNewHLOnChange = AddComboBox("Show new high/low on:", new string[] { "(none)", "Whole cell", "High/Low" }, y);
			y += 32;

			chkChangeDefault = AddCheckBox("Use these settings for new quotes grids", 8, y);
			chkChangeDefault.Width = 300;
			y += 32;

			btnOK = new PopupButton();
			btnOK.Text = "OK";
			btnOK.Location = new Point(184, y);
			btnOK.Click += new EventHandler(OnOKClick);
			Controls.Add(btnOK);
			btnApply = new PopupButton();
			btnApply.Text = "Apply";
			btnApply.Location = new Point(268, y);
			btnApply.Click += new EventHandler(OnApplyClick);
			Controls.Add(btnApply);
			btnCancel = new Button();
			btnCancel.Text = "Cancel";
			btnCancel.Location = new Point(352, y);
			btnCancel.DialogResult = DialogResult.Cancel;
			Controls.Add(btnCancel);
			CancelButton = btnCancel;

			ClientSize = new Size(440, y + 32);
			ResumeLayout(false);
		}

		/// <summary>
		/// Places a 140-by-20 check box at (x, y) and adds it to the form.
		/// </summary>
		private CheckBox AddCheckBox(string text, int x, int y)
		{
			CheckBox box = new CheckBox();
			box.Text = text;
			box.Location = new Point(x, y);
			box.Size = new Size(140, 20);
			Controls.Add(box);
			return box;
		}

		/// <summary>
		/// The label always sits at x 8 and the box at x 176. DropDownList lets the user pick only
		/// one of the given items, so SelectedIndex is an item index or -1.
		/// </summary>
		private ComboBox AddComboBox(string text, string[] items, int y)
		{
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(8, y + 3);
			label.Size = new Size(160, 16);
			Controls.Add(label);
			ComboBox box = new ComboBox();
			box.DropDownStyle = ComboBoxStyle.DropDownList;
			box.Items.AddRange(items);
			box.Location = new Point(176, y);
			box.Size = new Size(140, 21);
			Controls.Add(box);
			return box;
		}
		#endregion

		#region Data
		/// <summary>
		/// The colour pickers follow ColorNames; combo indexes are the enum values, so the items
		/// follow the enums' order.
		/// </summary>
		public SQuotesGridProperties getData()
		{
			SQuotesGridProperties data = new SQuotesGridProperties();
			data.TextFont = myFontPicker.SelectedFont;
			data.TextColor = myColorPickers[0].Color;
			data.BackgroundColor = myColorPickers[1].Color;
			data.GridLinesColor = myColorPickers[2].Color;
			data.SelectionBorderColor = myColorPickers[3].Color;
			data.SelectionAnchorBorderColor = myColorPickers[4].Color;
			data.SelectionTextColor = myColorPickers[5].Color;
			data.SelectionBackgroundColor = myColorPickers[6].Color;
			data.CandlestickOutlineColor = myColorPickers[7].Color;
			data.CandlestickPositiveColor = myColorPickers[8].Color;
			data.CandlestickNegativeColor = myColorPickers[9].Color;
			data.MovingUpColor = myColorPickers[10].Color;
			data.MovingZeroColor = myColorPickers[11].Color;
			data.MovingDownColor = myColorPickers[12].Color;
			data.ShowCandlesticks = myChkCandlesticks.Checked;
			data.ShowScrollbars = myChkScrollbars.Checked;
			data.ShowExpandedNames = myChkExpandedNames.Checked;
			// SelectedIndex is cast straight to the enum; for example, choosing "Symbol" (index 2)
			// gives EColorChange value 2.
			data.ColorOnChange = (EColorChange)myCbColorOnChange.SelectedIndex;
			data.FlashOnChange = (EColorChange)myCbFlashOnChange.SelectedIndex;
			data.NewHLOnChange = (EHighLowChange)myCbNewHLOnChange.SelectedIndex;
			return data;
		}

		public void setData(SQuotesGridProperties data)
		{
			myFontPicker.SelectedFont = data.TextFont;
			myColorPickers[0].Color = data.TextColor;
			myColorPickers[1].Color = data.BackgroundColor;
			myColorPickers[2].Color = data.GridLinesColor;
			myColorPickers[3].Color = data.SelectionBorderColor;
			myColorPickers[4].Color = data.SelectionAnchorBorderColor;
			myColorPickers[5].Color = data.SelectionTextColor;
			myColorPickers[6].Color = data.SelectionBackgroundColor;
			myColorPickers[7].Color = data.CandlestickOutlineColor;
			myColorPickers[8].Color = data.CandlestickPositiveColor;
			myColorPickers[9].Color = data.CandlestickNegativeColor;
			myColorPickers[10].Color = data.MovingUpColor;
			myColorPickers[11].Color = data.MovingZeroColor;
			myColorPickers[12].Color = data.MovingDownColor;
			myChkCandlesticks.Checked = data.ShowCandlesticks;
			myChkScrollbars.Checked = data.ShowScrollbars;
			myChkExpandedNames.Checked = data.ShowExpandedNames;
			// The enum value must fall within the combo's items (0 to 3 here, 0 to 2 for new
			// high/low); otherwise setting SelectedIndex throws ArgumentOutOfRangeException.
			myCbColorOnChange.SelectedIndex = (int)data.ColorOnChange;
			myCbFlashOnChange.SelectedIndex = (int)data.FlashOnChange;
			myCbNewHLOnChange.SelectedIndex = (int)data.NewHLOnChange;
		}
		#endregion

		#region Apply to
		/// <summary>
		/// One entry a level, from this window up through each parent environment; the first is
		/// what OK and Apply use when clicked.
		/// </summary>
		private MenuItem[] GetApplyToMenuItems(Form parent)
		{
			ArrayList itemList = new ArrayList();
			AvalancheForm parentForm = parent as AvalancheForm;
			// If the parent is not an AvalancheForm, there are no levels: OK then only closes, and
			// Apply does nothing.
			if (parentForm == null)
				return new MenuItem[0];
			// Walks up ParentEnvironment until it reaches null, so the first item is the window's
			// own environment and each later item is one level higher.
			for (AvalancheEnvironmentForms env = parentForm.AvalancheEnvironment as AvalancheEnvironmentForms; env != null; env = env.ParentEnvironment)
			{
				// The item text is "Apply Settings To " followed by the environment's name.
				MenuItem item = new MenuItem("Apply Settings To " + env.AvalancheEnvironmentName, new EventHandler(OnApplyTo));
				itemList.Add(item);
				myMenuToEnvMap.Add(item, env);
			}
			return (MenuItem[])itemList.ToArray(typeof(MenuItem));
		}

		private void OnApplyTo(object sender, EventArgs e)
		{
			// Sender is one of the mapped menu items, either one the user chose or the first item
			// passed in by OnOKClick or OnApplyClick.
			AvalancheEnvironmentForms env = (AvalancheEnvironmentForms)myMenuToEnvMap[sender];
			if (ApplyTo != null)
				ApplyTo(env, getData(), chkChangeDefault.Checked);
			// Membership in OK's item array decides whether to close; DialogResult is set to OK
			// before Close so the caller sees the dialog as accepted.
			if (btnOK.PopupItems != null && Array.IndexOf(btnOK.PopupItems, sender) >= 0)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void OnOKClick(object sender, EventArgs e)
		{
			// A plain click on OK applies to the first level, which is this window's environment.
			if (btnOK.PopupItems != null && btnOK.PopupItems.Length > 0)
				OnApplyTo(btnOK.PopupItems[0], EventArgs.Empty);
			else
				Close();
		}

		private void OnApplyClick(object sender, EventArgs e)
		{
			// A plain click on Apply applies to the first level and leaves the dialog open; with
			// no levels it does nothing.
			if (btnApply.PopupItems != null && btnApply.PopupItems.Length > 0)
				OnApplyTo(btnApply.PopupItems[0], EventArgs.Empty);
		}

		#endregion
	}
}
