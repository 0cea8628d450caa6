/*
 * Builds an auto-laid-out settings dialog from two parallel arrays, one of captions and one of
 * controls. Values move between a theme and the controls only through
 * SFlashFlashQuotesPropertyDialogData. Execute imports the theme into that data object and SetData
 * loads the controls; after OK, GetData reads the controls back and the data object exports into a
 * clone of the theme. OnClosing checks the same data before the window may close, so a rejected
 * warning keeps the dialog open with the user's edits. The combo boxes accept free text, and
 * cellName turns a blank entry into the (none) item.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Utility.DynamicPropertyDialogs;
using UtilityLibrary.Old;

namespace DalleZo.Avalanche.FlashQuotes
{
	/// <summary>
	/// Edits the part of a flash quotes theme that SFlashFlashQuotesPropertyDialogData exposes:
	/// cell and title colours and fonts, the direction colours and the cells they paint, and the
	/// grid lines. Colour clashes found by CheckColors are reported before the dialog closes.
	/// </summary>
	public class FlashQuotesPropertyDialog : AutoLayoutDialog
	{
		/// <summary>
		/// These strings are the item texts of the combos. NONE is also what cellName returns for
		/// an empty entry, so a blank box reads back as (none).
		/// </summary>
		private const string NONE = "(none)";
		private const string ALL_CELLS = "All cells";
		private const string HIGH_LOW = "High/Low";

		private TextBox txtName;
		private EnhancedColorPicker cpCellBg1, cpCellBg2, cpTotalBg, cpSelectionBg, cpCellText, cpLessBidAsk, cpTotalText;
		private EnhancedColorPicker cpUp, cpDown, cpZero, cpHigh, cpLow, cpGridLines;
		private NumericUpDown udAltCount, udGridLinesWidth;
		private FontPickerControl fpCell, fpTotal;
		private ComboBox cbPaintCell, cbFlashCell, cbNewHLCell;
		private CheckBox chkHGridLines, chkVGridLines;

		public FlashQuotesPropertyDialog()
		{
			Caption = "Flash Quotes Display Settings";
			// Captions and controls are matched by position, so both arrays must keep the same
			// length and order (27 each). A null control stands at each caption that has no input
			// of its own: Cells, Titles, Direction and Grid lines.
			SetControls(
				new string[] { "Theme name", "Cells", "Background", "Alternate background", "Alternate every (rows)", "Selection background",
					"Text color", "Text below bid/ask color", "Font", "Titles", "Background", "Text color", "Font",
					"Direction", "Paint cells", "Flash cells", "New high/low cells", "Up", "Down", "Unchanged", "New high", "New low",
					"Grid lines", "Horizontal", "Vertical", "Color", "Width" },
				new Control[] { txtName = new TextBox(), null, cpCellBg1 = new EnhancedColorPicker(), cpCellBg2 = new EnhancedColorPicker(),
					udAltCount = newUpDown(0, 100), cpSelectionBg = new EnhancedColorPicker(), cpCellText = new EnhancedColorPicker(),
					cpLessBidAsk = new EnhancedColorPicker(), fpCell = new FontPickerControl(), null,
					cpTotalBg = new EnhancedColorPicker(), cpTotalText = new EnhancedColorPicker(), fpTotal = new FontPickerControl(), null,
					cbPaintCell = newCellCombo(), cbFlashCell = newCellCombo(), cbNewHLCell = newCellCombo(HIGH_LOW),
					cpUp = new EnhancedColorPicker(), cpDown = new EnhancedColorPicker(), cpZero = new EnhancedColorPicker(),
					cpHigh = new EnhancedColorPicker(), cpLow = new EnhancedColorPicker(), null,
					chkHGridLines = new CheckBox(), chkVGridLines = new CheckBox(), cpGridLines = new EnhancedColorPicker(),
					udGridLinesWidth = newUpDown(1, 10) });
		}

		/// <summary>
		/// Shows the dialog for theme; on OK theme is replaced by an edited copy and true returned.
		/// </summary>
		public static bool Execute(Control activeControl, Form parentForm, ref ThemeRecord theme)
		{
			using (FlashQuotesPropertyDialog dlg = new FlashQuotesPropertyDialog())
			{
				// The data object is the only route between the theme and the controls; the dialog
				// never reads or writes ThemeRecord fields itself.
				SFlashFlashQuotesPropertyDialogData data = new SFlashFlashQuotesPropertyDialogData();
				data.Import(theme);
				dlg.SetData(data);
				if (dlg.ShowDialog(parentForm) != DialogResult.OK)
					return false;
				// Export writes into a clone, and theme is replaced only after Export returns. On
				// Cancel, or if Export throws, the caller's record is left untouched.
				ThemeRecord result = theme.Clone();
				dlg.GetData().Export(ref result);
				theme = result;
				// Focus returns to the caller's control only on OK, since the Cancel path has
				// already returned.
				if (activeControl != null)
					activeControl.Focus();
				return true;
			}
		}

		public void SetData(SFlashFlashQuotesPropertyDialogData data)
		{
			txtName.Text = data.Name;
			cpCellBg1.Color = data.CellBgColor1;
			cpCellBg2.Color = data.CellBgColor2;
			// The stored count is clamped to the control's range of 0 to 100, because assigning an
			// out-of-range Value to a NumericUpDown throws. A stored 250, for example, shows as
			// 100 and is saved back as 100 on OK.
			udAltCount.Value = Math.Max(udAltCount.Minimum, Math.Min(udAltCount.Maximum, data.CellBgColorAltCnt));
			cpTotalBg.Color = data.TotalBgColor;
			cpSelectionBg.Color = data.SelectionBgColor;
			fpCell.SelectedFont = data.CellFont;
			cpCellText.Color = data.CellTextColor;
			cpLessBidAsk.Color = data.LessCurrentBidAskTextColor;
			fpTotal.SelectedFont = data.TotalFont;
			cpTotalText.Color = data.TotalTextColor;
			// Setting Text rather than SelectedItem lets a name that is not in the item list still
			// appear in the box.
			cbPaintCell.Text = data.DirectionPaintCellName;
			cbFlashCell.Text = data.DirectionFlashCellName;
			cbNewHLCell.Text = data.DirectionNewHLCellName;
			cpUp.Color = data.DirectionUpColor;
			cpDown.Color = data.DirectionDownColor;
			cpZero.Color = data.DirectionZeroColor;
			cpHigh.Color = data.DirectionHighColor;
			cpLow.Color = data.DirectionLowColor;
			chkHGridLines.Checked = data.HGridLines;
			chkVGridLines.Checked = data.VGridLines;
			cpGridLines.Color = data.GridLinesColor;
			// The same clamp applies to the width, whose range is 1 to 10: a stored 0 shows as 1
			// and is saved back as 1.
			udGridLinesWidth.Value = Math.Max(udGridLinesWidth.Minimum, Math.Min(udGridLinesWidth.Maximum, data.GridLinesWidth));
		}

		public SFlashFlashQuotesPropertyDialogData GetData()
		{
			SFlashFlashQuotesPropertyDialogData data = new SFlashFlashQuotesPropertyDialogData();
			data.Name = txtName.Text;
			data.CellBgColor1 = cpCellBg1.Color;
			data.CellBgColor2 = cpCellBg2.Color;
			data.CellBgColorAltCnt = (int)udAltCount.Value;
			data.TotalBgColor = cpTotalBg.Color;
			data.SelectionBgColor = cpSelectionBg.Color;
			data.CellFont = fpCell.SelectedFont;
			data.CellTextColor = cpCellText.Color;
			data.LessCurrentBidAskTextColor = cpLessBidAsk.Color;
			data.TotalFont = fpTotal.SelectedFont;
			data.TotalTextColor = cpTotalText.Color;
			data.DirectionPaintCellName = cellName(cbPaintCell);
			data.DirectionFlashCellName = cellName(cbFlashCell);
			data.DirectionNewHLCellName = cellName(cbNewHLCell);
			data.DirectionUpColor = cpUp.Color;
			data.DirectionDownColor = cpDown.Color;
			data.DirectionZeroColor = cpZero.Color;
			data.DirectionHighColor = cpHigh.Color;
			data.DirectionLowColor = cpLow.Color;
			data.HGridLines = chkHGridLines.Checked;
			data.VGridLines = chkVGridLines.Checked;
			data.GridLinesColor = cpGridLines.Color;
			data.GridLinesWidth = (int)udGridLinesWidth.Value;
			return data;
		}

		/// <summary>
		/// A colour clash asks whether to keep the settings anyway before the dialog closes.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Only an OK close is checked; Cancel and the window's close box close without any
			// check.
			if (DialogResult == DialogResult.OK)
			{
				SFlashFlashQuotesPropertyDialogData data = GetData();
				// GetData builds a fresh data object from the controls. If CheckColors fails and
				// the user answers anything but Yes, the close is cancelled and the dialog stays
				// open for the colours to be changed.
				if (!data.CheckColors()
					&& MessageBox.Show(this, data.WarningText + " Keep these settings?", Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
					e.Cancel = true;
			}
			base.OnClosing(e);
		}

		private static string cellName(ComboBox combo)
		{
			// The text is trimmed so that whitespace-only input also counts as empty; for example,
			// "  " gives (none).
			string name = combo.Text.Trim();
			return name.Length == 0 ? NONE : name;
		}

		private static ComboBox newCellCombo(params string[] extraItems)
		{
			ComboBox combo = new ComboBox();
			combo.Items.Add(NONE);
			combo.Items.Add(ALL_CELLS);
			// Only the new high/low combo receives HIGH_LOW as an extra item. The other two offer
			// only (none) and All cells.
			combo.Items.AddRange(extraItems);
			return combo;
		}

		private static NumericUpDown newUpDown(int min, int max)
		{
			NumericUpDown upDown = new NumericUpDown();
			upDown.Minimum = min;
			upDown.Maximum = max;
			return upDown;
		}
	}
}
