/*
 * Shows a modal editor for a quotes grid's theme and hands the edited theme back to the caller.
 * Execute clones the incoming theme into myTheme. SetData then loads the controls through an
 * SQuotesPropertyDialogData import. GetTheme rebuilds a theme by importing myTheme, overwriting
 * every edited field from the controls and exporting into a fresh clone. The fourteen colour
 * pickers are tied to theme fields only by array position, so ColorNames, the colors array in
 * SetData and the index assignments in GetTheme must keep the same order. The constructor takes a
 * reference on the shared ThemeRecordCollection, and Dispose releases it once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UtilityLibrary.Old;

namespace DalleZo.Avalanche.QuotesPlugIn
{
	/// <summary>
	/// Edits the fonts and colours of a quotes grid's theme through SQuotesPropertyDialogData. OK
	/// hands the edited theme back to the grid; "Apply To" sends it through the theme collection to
	/// every grid of the window or to all quotes grids.
	/// </summary>
	public class QuotesPropertyDialog : Form
	{
		/// <summary>
		/// The order of these labels fixes each picker's index: index 0 is cell background and
		/// index 13 is splitter, and SetData and GetTheme use the same positions.
		/// </summary>
		private static readonly string[] ColorNames = new string[] {
			"Cell background", "Alternate background", "Title background", "Selection background",
			"Cell text", "Title text", "Less current bid/ask", "Direction up", "Direction down",
			"Direction unchanged", "New high", "New low", "Grid lines", "Splitter" };

		/// <summary>
		/// Form whose grids receive the theme when "All Grids of This Window" is chosen.
		/// </summary>
		private Form myActiveControlsParent;
		/// <summary>
		/// The dialog's own clone of the theme passed to Execute. It supplies every theme field the
		/// dialog has no control for whenever GetTheme builds a result.
		/// </summary>
		private ThemeRecord myTheme;
		/// <summary>
		/// Shared collection reference taken in the constructor. It is set to null in Dispose so
		/// the reference is released only once.
		/// </summary>
		private ThemeRecordCollection myThemes;

		private FontPickerControl myCellFont;
		private FontPickerControl myTitleFont;
		/// <summary>
		/// Sized from ColorNames, so there is exactly one picker per label.
		/// </summary>
		private EnhancedColorPicker[] myColors = new EnhancedColorPicker[ColorNames.Length];
		private NumericUpDown myAltCount;
		private ComboBox myPaintCell;
		private ComboBox myFlashCell;
		private ComboBox myNewHLCell;
		private CheckBox myHGridLines;
		private CheckBox myVGridLines;
		private NumericUpDown myGridLinesWidth;
		private NumericUpDown mySplitterWidth;
		private PopupButton myApplyTo;

		private QuotesPropertyDialog()
		{
			InitializeComponent();
			myThemes = ThemeRecordCollection.GetInstance();
		}

		protected override void Dispose(bool disposing)
		{
			// The null check makes a repeated Dispose call skip ReleaseInstance, keeping each
			// GetInstance paired with one ReleaseInstance.
			if (disposing && myThemes != null)
			{
				ThemeRecordCollection.ReleaseInstance();
				myThemes = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Shows the dialog for the theme of a grid (activeControl) in parentForm. On OK the theme
		/// is replaced by the edited one, and true is returned.
		/// </summary>
		public static bool Execute(Control activeControl, Form parentForm, ref ThemeRecord theme)
		{
			using (QuotesPropertyDialog dialog = new QuotesPropertyDialog())
			{
				dialog.myActiveControlsParent = parentForm;
				// The dialog edits its own clone, so Cancel leaves the caller's theme as it was.
				dialog.myTheme = theme.Clone();
				dialog.SetData(theme);
				if (dialog.ShowDialog(parentForm) != DialogResult.OK)
					return false;
				// On OK the ref parameter is replaced by a newly exported record, and the caller's
				// previous record is not disposed here.
				theme = dialog.GetTheme();
				return true;
			}
		}

		#region Layout
		/// <summary>
		/// Colours are laid out two per row, the left column at x 8 and the right at x 224, and y
		/// advances by 26 after each odd index. With 14 colours y goes from 112 to 112 + 7 × 26 =
		/// 294, then to 302 before the next rows, and the client height ends 32 below the button
		/// row.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			Text = "Display Settings";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			AddLabel("Cell font:", 8, 8);
			myCellFont = new FontPickerControl();
			myCellFont.Location = new Point(96, 4);
			myCellFont.Size = new Size(336, 48);
			Controls.Add(myCellFont);
			AddLabel("Title font:", 8, 60);
			myTitleFont = new FontPickerControl();
			myTitleFont.Location = new Point(96, 56);
			myTitleFont.Size = new Size(336, 48);
			Controls.Add(myTitleFont);

			int y = 112;
			for (int i = 0; i < ColorNames.Length; i++)
			{
				int x = (i % 2 == 0) ? 8 : 224;
				AddLabel(ColorNames[i] + ":", x, y + 3);
				myColors[i] = new EnhancedColorPicker();
				myColors[i].Location = new Point(x + 140, y);
				myColors[i].Size = new Size(60, 20);
				Controls.Add(myColors[i]);
				if (i % 2 == 1)
					y += 26;
			}
			y += 8;

			AddLabel("Alternate every (rows, 0 = off):", 8, y + 3);
			myAltCount = AddUpDown(224, y, 0, 100);
			y += 28;
			myPaintCell = AddComboBox("Paint direction color on:", y, "(none)", "All cells", "Symbol");
			y += 26;
			myFlashCell = AddComboBox("Flash direction color on:", y, "(none)", "All cells", "Symbol");
			y += 26;
			myNewHLCell = AddComboBox("Show new high/low on:", y, "(none)", "All cells", "High/Low");
			y += 30;

			myHGridLines = new CheckBox();
			myHGridLines.Text = "Horizontal grid lines";
			myHGridLines.Location = new Point(8, y);
			myHGridLines.Size = new Size(150, 20);
			Controls.Add(myHGridLines);
			myVGridLines = new CheckBox();
			myVGridLines.Text = "Vertical grid lines";
			myVGridLines.Location = new Point(160, y);
			myVGridLines.Size = new Size(140, 20);
			Controls.Add(myVGridLines);
			AddLabel("Width:", 304, y + 3);
			myGridLinesWidth = AddUpDown(360, y, 1, 10);
			y += 28;
			AddLabel("Splitter width:", 8, y + 3);
			mySplitterWidth = AddUpDown(224, y, 1, 20);
			y += 36;

			myApplyTo = new PopupButton();
			myApplyTo.Text = "Apply To";
			myApplyTo.Location = new Point(8, y);
			myApplyTo.PopupItems = new MenuItem[] {
				new MenuItem("All Grids of This Window", new EventHandler(OnApplyToWindow)),
				new MenuItem("All Quotes Windows", new EventHandler(OnApplyToAll)) };
			Controls.Add(myApplyTo);
			Button ok = new Button();
			ok.Text = "OK";
			ok.Location = new Point(272, y);
			ok.DialogResult = DialogResult.OK;
			Controls.Add(ok);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.Location = new Point(356, y);
			cancel.DialogResult = DialogResult.Cancel;
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;

			ClientSize = new Size(440, y + 32);
			ResumeLayout(false);
		}

		private void AddLabel(string text, int x, int y)
		{
			Label label = new Label();
			label.Text = text;
			label.Location = new Point(x, y);
			label.AutoSize = true;
			Controls.Add(label);
		}

		/// <summary>
		/// Only the range is set here. Callers clamp any value before assigning it, because
		/// NumericUpDown throws on values outside Minimum to Maximum.
		/// </summary>
		private NumericUpDown AddUpDown(int x, int y, int min, int max)
		{
			NumericUpDown upDown = new NumericUpDown();
			upDown.Minimum = min;
			upDown.Maximum = max;
			upDown.Location = new Point(x, y);
			upDown.Size = new Size(60, 20);
			Controls.Add(upDown);
			return upDown;
		}

		/// <summary>
		/// Besides the listed choices a column's field name can be typed in.
		/// </summary>
		private ComboBox AddComboBox(string text, int y, params string[] items)
		{
			AddLabel(text, 8, y + 3);
			// The default DropDown style is kept, which is what allows free text besides the
			// listed items.
			ComboBox box = new ComboBox();
			box.Items.AddRange(items);
			box.Location = new Point(224, y);
			box.Size = new Size(160, 21);
			Controls.Add(box);
			return box;
		}
		#endregion

		#region Data
		private void SetData(ThemeRecord theme)
		{
			SQuotesPropertyDialogData data = new SQuotesPropertyDialogData();
			data.Import(theme);
			myCellFont.SelectedFont = data.CellFont;
			myTitleFont.SelectedFont = data.TitleFont;
			Color[] colors = new Color[] {
				data.CellBgColor1, data.CellBgColor2, data.TitleBgColor, data.SelectionBgColor,
				data.CellTextColor, data.TitleTextColor, data.LessCurrentBidAskTextColor,
				data.DirectionUpColor, data.DirectionDownColor, data.DirectionZeroColor,
				data.DirectionHighColor, data.DirectionLowColor, data.GridLinesColor, data.SplitterColor };
			for (int i = 0; i < colors.Length; i++)
				myColors[i].Color = colors[i];
			// Theme values are clamped to the up-down ranges before assignment so they cannot
			// throw. For example, an alternate count of -1 shows as 0 and a splitter width of 0
			// shows as 1.
			myAltCount.Value = Math.Max(0, Math.Min(100, data.CellBgColorAltCnt));
			// Text is set rather than SelectedItem, so a name outside the three listed choices
			// still appears.
			myPaintCell.Text = data.DirectionPaintCellName;
			myFlashCell.Text = data.DirectionFlashCellName;
			myNewHLCell.Text = data.DirectionNewHLCellName;
			myHGridLines.Checked = data.HGridLines;
			myVGridLines.Checked = data.VGridLines;
			myGridLinesWidth.Value = Math.Max(1, Math.Min(10, data.GridLinesWidth));
			mySplitterWidth.Value = Math.Max(1, Math.Min(20, data.SplitterWidth));
		}

		/// <summary>
		/// The edited theme no longer matches a saved one, so it goes out without a name, as a
		/// theme of its own.
		/// </summary>
		private ThemeRecord GetTheme()
		{
			// Importing myTheme first keeps the fields the dialog does not edit. Every edited
			// field is then overwritten from the controls.
			SQuotesPropertyDialogData data = new SQuotesPropertyDialogData();
			data.Import(myTheme);
			data.Name = "";
			data.CellFont = myCellFont.SelectedFont;
			data.TitleFont = myTitleFont.SelectedFont;
			data.CellBgColor1 = myColors[0].Color;
			data.CellBgColor2 = myColors[1].Color;
			data.TitleBgColor = myColors[2].Color;
			data.SelectionBgColor = myColors[3].Color;
			data.CellTextColor = myColors[4].Color;
			data.TitleTextColor = myColors[5].Color;
			data.LessCurrentBidAskTextColor = myColors[6].Color;
			data.DirectionUpColor = myColors[7].Color;
			data.DirectionDownColor = myColors[8].Color;
			data.DirectionZeroColor = myColors[9].Color;
			data.DirectionHighColor = myColors[10].Color;
			data.DirectionLowColor = myColors[11].Color;
			data.GridLinesColor = myColors[12].Color;
			data.SplitterColor = myColors[13].Color;
			// The clamped up-down value is written back, so a theme loaded with an out-of-range
			// count comes back within 0 to 100.
			data.CellBgColorAltCnt = (int)myAltCount.Value;
			data.DirectionPaintCellName = myPaintCell.Text;
			data.DirectionFlashCellName = myFlashCell.Text;
			data.DirectionNewHLCellName = myNewHLCell.Text;
			data.HGridLines = myHGridLines.Checked;
			data.VGridLines = myVGridLines.Checked;
			data.GridLinesWidth = (int)myGridLinesWidth.Value;
			data.SplitterWidth = (int)mySplitterWidth.Value;

			// Export writes into a new clone, so myTheme stays unchanged and GetTheme can build a
			// fresh record for each Apply To.
			ThemeRecord theme = myTheme.Clone();
			data.Export(ref theme);
			return theme;
		}

		private void OnApplyToWindow(object sender, EventArgs e)
		{
			// The record built here serves only this call and is disposed right after the
			// collection has applied it.
			ThemeRecord theme = GetTheme();
			myThemes.ApplyThemeToForm(theme, myActiveControlsParent);
			theme.Dispose();
		}

		private void OnApplyToAll(object sender, EventArgs e)
		{
			// Same pattern as OnApplyToWindow, but the collection applies the theme to every
			// quotes grid.
			ThemeRecord theme = GetTheme();
			myThemes.ApplyThemeToAll(theme);
			theme.Dispose();
		}
		#endregion
	}
}
