/*
 * Moves theme settings between a settings record and the dialog controls, and keeps a combo box of
 * theme names in step with the theme store myThemes. SetActiveTheme clones a ThemeRecord into
 * myBaseTheme, imports it into a SOSPropertyDialogData and passes it to setData, which fills the
 * controls. GetTheme goes the other way: getData reads the controls and exports the result into
 * myBaseTheme. Combo entries are display strings, a base name plus optional modified and default
 * suffixes, so every lookup parses an entry back to its base name before comparing. The save,
 * delete and default actions change myThemes first, then update the combo, then call
 * SetButtonsState; the apply actions wrap their work in an undo-buffer action.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.OptionSourceAnalytics;

namespace DalleZo.Avalanche.OptionSource
{
	public partial class OSPropertyDialog : System.Windows.Forms.Form
	{

		#region Dialog data management

		/// <summary>
		/// Builds a new record from the current control values on every call. The interest and
		/// dividend boxes go through Double.Parse, so they must hold numbers before this runs. The
		/// gamma, theta and volatility fields fall back to defaults instead.
		/// </summary>
		private SOSPropertyDialogData getData()
		{
			SOSPropertyDialogData Data = new SOSPropertyDialogData();

			// A private or modified theme gets an empty name, so the record only carries a name
			// when it matches an unedited stored theme.
			if ( IsSelectedThemePrivate || IsSelectedThemeModified )
			{
				Data.Name = "";
			}
			else
			{
				Data.Name = SelectedThemeInfo.BaseName;
			}

			Data.CellBgColor1 = colorPickerBg1.Color;
			Data.CellBgColor2 = colorPickerBg2.Color;

			// -1 stands for the "use for empty rows" option; setData picks that radio button again
			// for any negative count.
			if ( radioButtonAlternateEvery.Checked )
			{
				Data.CellBgColorAltCnt = (int)numericUpDownAlternateEvery.Value;
			}
			else
			{
				Data.CellBgColorAltCnt = -1;
			}

			Data.TitleBgColor = colorPickerBgTitle.Color;
			Data.SelectionBgColor = colorPickerBgSelection.Color;
			Data.EditableCellBgColor = colorPickerEditableCell.Color;

			Data.UseEditableCellBgColor = checkBoxUseEditableCellColor.Checked;

			Data.CellFont = fontPickerCellFont.SelectedFont;
			Data.CellTextColor = colorPickerCellTextColor.Color;

			Data.TitleFont = fontPickerTitleFont.SelectedFont;
			Data.TitleTextColor = colorPickerTitleTextColor.Color;

			Data.DirectionPaintCellName = (string)comboBoxDirectionPaintColumnName.SelectedItem;
			Data.DirectionFlashCellName = (string)comboBoxDirectionFlashColumnName.SelectedItem;
			Data.DirectionNewHLCellName = (string)comboBoxDirectionNewHLColumnName.SelectedItem;

			Data.DirectionUpColor = colorPickerDirectionUp.Color;
			Data.DirectionDownColor = colorPickerDirectionDown.Color;
			Data.DirectionZeroColor = colorPickerDirectionZero.Color;

			Data.DirectionHighColor = colorPickerDirectionHigh.Color;
			Data.DirectionLowColor = colorPickerDirectionLow.Color;

			Data.HGridLines = checkBoxHGridLines.Checked;
			Data.VGridLines = checkBoxVGridLines.Checked;

			Data.GridLinesColor = colorPickerGridLinesColor.Color;
			Data.GridLinesWidth = (int)numericUpDownGridLinesWidth.Value;

			Data.SimulationGrid = new GridProperties();
			Data.SimulationGrid.BackgroundColor = cpGridBackground1.Color;
			Data.SimulationGrid.AltBackgroundColor = cpGridBackground2.Color;
			// 0 means no alternation. When the box is checked the count is at least 1, so a
			// spinner left at 0 still yields 1; setData turns 0 back into an unchecked box.
			Data.SimulationGrid.AlternateEveryRow = chkGridAlternateEvery.Checked ? Math.Max(1, (int) spnGridAlternateRows.Value) : 0;
			Data.SimulationGrid.ForegroundColor = cpGridForeground.Color;
			Data.SimulationGrid.TextFont = fpGridFont.SelectedFont;
			Data.SimulationGrid.ShowHGridLines = chkGridShowHGridlines.Checked;
			Data.SimulationGrid.ShowVGridLines = chkGridShowVGridlines.Checked;
			Data.SimulationGrid.GridColor = cpGridGridlines.Color;
			// The width is clamped to at least 1, so a spinner value of 0 is stored as 1.
			Data.SimulationGrid.GridLinesWidth = Math.Max(1, (int) spnGridGridlinesWidth.Value);

			Data.SimulationChart = new ChartProperties();
			Data.SimulationChart.ForegroundColor = cpForeground.Color;
			Data.SimulationChart.BackgroundColor = cpBackground.Color;
			Data.SimulationChart.AlternateBackgroundColor = cpAlternateBackground.Color;
			Data.SimulationChart.SelectedPanelHighlightColor = cpSelectedPanel.Color;
			Data.SimulationChart.SelectedObjectHighlightColor = cpSelectedObject.Color;
			Data.SimulationChart.ComponentDividerColor = cpComponentDivider.Color;
			Data.SimulationChart.MarkerColor = cpMarker.Color;
			Data.SimulationChart.DrawSelectionRectangles = chkDrawSelectionRectangles.Checked;
			Data.SimulationChart.GridColor = cpGrid.Color;
			Data.SimulationChart.GridStyle = cbGridStyle.SelectedStyle;
			// The selected index is cast straight to the enum, so the combo's item order has to
			// match the enum order; setData casts back the same way.
			Data.SimulationChart.GridLineStyle = (EChartGridStyle ) cbGridLines.SelectedIndex;
			Data.SimulationChart.TextFont = fontPickerFont.SelectedFont;
			Data.SimulationChart.DataViewFont = fontPickerDataViewFont.SelectedFont;
			Data.SimulationChart.CrosshairsColor = this.cpCrosshairsColor.Color;
			// Exactly eight auto-assign colors are read from colorPickers, and setData writes the
			// same eight back, so both rely on that array having at least eight pickers.
			Color[] colors = new Color[ 8 ];
			for (int i = 0; i < 8; i++)
				colors[ i ] = colorPickers[ i ].Color;
			Data.SimulationChart.AutoAssignColors = colors;
			Data.SimulationChart.TitleBackgroundColor = cpTitleBackground.Color;
			Data.SimulationChart.TitleForegroundColor = cpTitleForeground.Color;
			Data.SimulationChart.TitleFont = fpChartTitleFont.SelectedFont;
			// Same index-to-enum cast as the grid line style, so the item order of cbTitleLayout
			// must follow EAxisTitlesStyle.
			Data.SimulationChart.AxisTitleStyle = ( EAxisTitlesStyle ) cbTitleLayout.SelectedIndex;

			Data.OSOptions = new OSOptions();
			Data.OSOptions.MYColumnFormat = (OSMYColumnFormat) this.cbMyColumnFormat.SelectedItem;
			Data.OSOptions.TotalPriceFormat = (OSTotalPriceFormat) this.cbTotalPriceFormat.SelectedItem;
			// The display and greek format combos are also cast by index.
			Data.OSOptions.UserDefinedValueDisplayFormat = (ValueDisplayFormat) this.cbValueDisplayFormat.SelectedIndex;
			Data.OSOptions.UseDefaultValueDisplayFormat = this.chkValueDisplayFormat.Checked;
			Data.OSOptions.UserDefinedGreekDisplayFormat = (EGreekDisplayFormat) this.cbGreekDisplayFormat.SelectedIndex;
			Data.OSOptions.UseDefaultGreekDisplayFormat = this.chkGreekDisplayFormat.Checked;
			// Double.Parse throws on empty or non-numeric text, so this line needs the box to hold
			// a valid number.
			Data.OSOptions.UserDefinedInterestRate = Double.Parse( this.txtInterestRate.Text.Trim() );
			Data.OSOptions.UseDefaultInterestRate = this.chkInterestRate.Checked;
			Data.OSOptions.UserDefinedDividendRate = Double.Parse( this.txtDividendRate.Text.Trim() );
			Data.OSOptions.UseDefaultDividendRate = this.chkDividendRate.Checked;
			
			// A selected list item wins over typed text. Text that won't parse, such as "abc",
			// gives a multiplier of 1.0.
			string strGammaMultiplier = ( this.spnGammaMultiplier.SelectedItem != null ) ? (string) this.spnGammaMultiplier.SelectedItem : this.spnGammaMultiplier.Text;
			try
			{
				Data.OSOptions.GammaMultiplier = Double.Parse( strGammaMultiplier );
			}
			catch
			{
				Data.OSOptions.GammaMultiplier = 1.0;
			}

			// Only the typed text is used, and it must be an integer: "2.5" fails Int32.Parse and
			// gives 1.
			string strThetaMultiplier = this.spnThetaMultiplier.Text;
			try
			{
				Data.OSOptions.ThetaMultiplier = Int32.Parse( strThetaMultiplier );
			}
			catch
			{
				Data.OSOptions.ThetaMultiplier = 1;
			}
		
			Data.OSOptions.TheoreticalPriceMode = (OSTheoreticalPriceMode) cbTheoreticalPriceMode.SelectedItem;

			// Text that won't parse gives 20, and valid values are clamped to the range 3..999.
			// For example, "2" becomes 3, "1500" becomes 999 and "60" stays 60.
			int histVolPeriod;
			if ( !Int32.TryParse( spnHistVolPeriod.Text, out histVolPeriod ) )
				histVolPeriod = 20;
			else if ( histVolPeriod < 3 )
				histVolPeriod = 3;
			else if ( histVolPeriod > 999 )
				histVolPeriod = 999;
Data.OSOptions.HistVolDays = histVolPeriod;

			Data.OSOptions.HistVolCentered = chkHistVolCentered.Checked;
Data.OSOptions.HistVolIncludeIncomplete = chkHistVolIncludeIncomplete.Checked;

Data.ZeroLine = chkZeroLine.Checked;


			return Data;
		}

		#endregion Dialog data management

		#region Theme name string functions

		#region Theme decoration

		/// <summary>
		/// A display name is the base name plus these suffixes. IsThemeBaseNameValid rejects base
		/// names that contain any of them, so stripping the suffixes gets back the base name.
		/// </summary>
		private string DefaultThemeMark
		{
			get { return " (default)"; }
		}

		private string ModifiedThemeMark
		{
			get { return "*"; }
		}

		private string PrivateThemeName
		{
			get { return "(No Name)"; }
		}

		#endregion Theme decoration

		/// <summary>
		/// Builds the combo text by putting the modified mark before the default mark. For example,
		/// ("Blue", true, true) gives "Blue* (default)", and ("", false, true) gives "(No Name)*".
		/// </summary>
		private string CreateThemeDisplayName(string baseThemeName, bool isDefault, bool isModified)
		{
			bool isPrivate = baseThemeName.Length == 0;
			string newThemeName = isPrivate ? PrivateThemeName : baseThemeName;
			
			if ( isModified ) newThemeName += ModifiedThemeMark;
			if ( isDefault ) newThemeName += DefaultThemeMark;
			
		return newThemeName;
		}

		/// <summary>
		/// Strips the suffixes in the reverse order CreateThemeDisplayName adds them, default first
		/// and then modified, so "Blue* (default)" becomes base "Blue". A bare "(No Name)" becomes
		/// the empty base name. The return value is the validity check on the base name that is
		/// left.
		/// </summary>
		private bool AnalyzeThemeDisplayName(string themeDisplayName, out string themeBaseName, out bool isPrivate, out bool isDefault, out bool isModified)
		{
			isDefault = themeDisplayName.EndsWith(DefaultThemeMark);
			if ( isDefault )
				themeDisplayName = themeDisplayName.Substring(0, themeDisplayName.Length - DefaultThemeMark.Length);

			isModified = themeDisplayName.EndsWith(ModifiedThemeMark);
			if ( isModified )
				themeDisplayName = themeDisplayName.Substring(0, themeDisplayName.Length - ModifiedThemeMark.Length);

			isPrivate = themeDisplayName == PrivateThemeName;
			if ( isPrivate )
				themeDisplayName = "";

			themeBaseName = themeDisplayName;

		return IsThemeBaseNameValid(themeBaseName);
		}
		
		private string CreateThemeDisplayName(SThemeInfo thInfo)
		{
			return CreateThemeDisplayName(thInfo.BaseName, thInfo.IsDefault, thInfo.IsModified);
		}

		/// <summary>
		/// Fills only the base name and the default and modified flags from the parsed display
		/// name; the validity result is not used here.
		/// </summary>
		private SThemeInfo GetThemeInfo(string themeDisplayName)
		{
			SThemeInfo decoInfo = new SThemeInfo();
			bool isPrivate;
			
			AnalyzeThemeDisplayName(themeDisplayName, out decoInfo.BaseName, out isPrivate, out decoInfo.IsDefault, out decoInfo.IsModified);
			
		return decoInfo;
		}

		private string GetThemeBaseName(string themeDisplayName)
		{
		return GetThemeInfo(themeDisplayName).BaseName;
		}

		/// <summary>
		/// Linear search that compares base names, so "Blue" finds an entry shown as "Blue*
		/// (default)". It returns the first match, or null if no entry matches.
		/// </summary>
		private string FindThemeDisplayName(string themeBaseName)
		{
			foreach (Object iobj in comboBoxTheme.Items)
			{
				string themeDisplayName = (string) iobj;
				string baseThemeName = GetThemeBaseName(themeDisplayName);
				
				if ( themeBaseName == baseThemeName )
					return themeDisplayName;
			}

		return null;
		}

		/// <summary>
		/// Same match as FindThemeDisplayName, but returns the position, or -1 when the name isn't
		/// in the combo.
		/// </summary>
		private int FindThemeIndex(string themeBaseName)
		{
			for (int i = 0; i < comboBoxTheme.Items.Count; i++)
			{
				string themeDisplayName = (string) comboBoxTheme.Items[i];
				string baseThemeName = GetThemeBaseName(themeDisplayName);
				
				if ( themeBaseName == baseThemeName )
					return i;
			}

		return -1;
		}

		private bool IsPrivateThemeDisplayName(string themeDisplayName)
		{
		return GetThemeInfo(themeDisplayName).IsPrivate;
		}

		private bool IsDefaultThemeDisplayName(string themeDisplayName)
		{
		return GetThemeInfo(themeDisplayName).IsDefault;
		}

		private bool IsModifiedThemeDisplayName(string themeDisplayName)
		{
		return GetThemeInfo(themeDisplayName).IsModified;
		}

		/// <summary>
		/// A name fails the check if LoadSaveSerializer rejects it or if any decoration string
		/// appears anywhere in it, for example "A*B" or "X (No Name)".
		/// </summary>
		private bool IsThemeBaseNameValid(string themeBaseName)
		{
			if ( !LoadSaveSerializer.IsNameValid(themeBaseName) )
				return false;

			if ( themeBaseName.IndexOf(DefaultThemeMark) >= 0 )
				return false;
			
			if ( themeBaseName.IndexOf(ModifiedThemeMark) >= 0 )
				return false;
			
			if ( themeBaseName.IndexOf(PrivateThemeName) >= 0 )
				return false;

		return true;
		}

		#endregion Theme name string functions

		#region Theme combo management

		/// <summary>
		/// Leaves the current selection unchanged and returns false when no entry has that base
		/// name. Setting SelectedItem does not run OnSelectedThemeChanged, so callers load the
		/// theme themselves when needed.
		/// </summary>
		private bool SelectThemeInCombo(string themeBaseName)
		{
			string themeDisplayName = FindThemeDisplayName(themeBaseName);
			if ( themeDisplayName == null )
				return false;

			comboBoxTheme.SelectedItem = themeDisplayName;
		return true;
		}
		
		/// <summary>
		/// New entries are undecorated, and a base name already present is not added twice.
		/// </summary>
		private bool AddThemeToCombo(string themeBaseName)
		{
			if ( FindThemeDisplayName(themeBaseName) != null )
				return false;

			comboBoxTheme.Items.Add(CreateThemeDisplayName(themeBaseName, false, false));
		return true;
		}

		/// <summary>
		/// Removing an unselected entry just drops it. When the selected entry goes, the entry at
		/// the same index is selected and loaded, or the new last entry if that index no longer
		/// exists. For example, with 3 items and index 2 selected, index 1 is selected afterwards;
		/// with a single item, nothing is reselected.
		/// </summary>
		private bool RemoveThemeFromCombo(string themeBaseName)
		{
			string themeDisplayName = FindThemeDisplayName(themeBaseName);
			if ( themeDisplayName == null )
				return false;
				
			if ( themeDisplayName != SelectedThemeDisplayName )
			{
				comboBoxTheme.Items.Remove(themeDisplayName);
				return true;
			}
			
			int originalIndex = comboBoxTheme.SelectedIndex;
			int minValidIndex = Math.Min( originalIndex, comboBoxTheme.Items.Count - 2);

			comboBoxTheme.Items.Remove(themeDisplayName);

			if ( minValidIndex >= 0 )
			{
				comboBoxTheme.SelectedIndex = Math.Min(originalIndex, comboBoxTheme.Items.Count - 1);
				OnSelectedThemeChanged(SelectedThemeDisplayName);
			}

		return true;
		}

		/// <summary>
		/// Each of these four helpers changes one flag while keeping the other, by parsing the
		/// display string and rebuilding it.
		/// </summary>
		private string SetDefaultMark(string themeDisplayName)
		{
			string baseThemeName; bool isPrivate, isDefault, isModified;
			AnalyzeThemeDisplayName(themeDisplayName, out baseThemeName, out isPrivate, out isDefault, out isModified);
			return CreateThemeDisplayName(baseThemeName, true, isModified);
		}

		private string ClearDefaultMark(string themeDisplayName)
		{
			string baseThemeName; bool isPrivate, isDefault, isModified;
			AnalyzeThemeDisplayName(themeDisplayName, out baseThemeName, out isPrivate, out isDefault, out isModified);
			return CreateThemeDisplayName(baseThemeName, false, isModified);
		}

		private string SetModifiedMark(string themeDisplayName)
		{
			string baseThemeName; bool isPrivate, isDefault, isModified;
			AnalyzeThemeDisplayName(themeDisplayName, out baseThemeName, out isPrivate, out isDefault, out isModified);
			return CreateThemeDisplayName(baseThemeName, isDefault, true);
		}
		private string ClearModifiedMark(string themeDisplayName)
		{
			string baseThemeName; bool isPrivate, isDefault, isModified;
			AnalyzeThemeDisplayName(themeDisplayName, out baseThemeName, out isPrivate, out isDefault, out isModified);
			return CreateThemeDisplayName(baseThemeName, isDefault, false);
		}

		/// <summary>
		/// Replaces each item string in place, so the list order and the selected index stay the
		/// same.
		/// </summary>
		private void ClearDefaultMarks()
		{
			for (int i = 0; i < comboBoxTheme.Items.Count; i++)
			{
				comboBoxTheme.Items[i] = ClearDefaultMark((string) comboBoxTheme.Items[i]);
			}
		}

		private void ClearModifiedMarks()
		{
			for (int i = 0; i < comboBoxTheme.Items.Count; i++)
			{
				comboBoxTheme.Items[i] = ClearModifiedMark((string) comboBoxTheme.Items[i]);
			}
		}

		/// <summary>
		/// Keeps at most one default mark in the list by clearing every entry before marking the
		/// match. An unknown name returns early and leaves the existing marks untouched.
		/// </summary>
		private void SetDefaultMarkInCombo(string themeBaseName)
		{
			int idx = FindThemeIndex(themeBaseName);
			if ( idx < 0 ) return;

			ClearDefaultMarks();
			comboBoxTheme.Items[idx] = SetDefaultMark((string) comboBoxTheme.Items[idx]);
		}

		/// <summary>
		/// Same single-mark rule for the modified marker.
		/// </summary>
		private void SetModifiedMarkInCombo(string themeBaseName)
		{
			int idx = FindThemeIndex(themeBaseName);
			if ( idx < 0 ) return;

			ClearModifiedMarks();
			comboBoxTheme.Items[idx] = SetModifiedMark((string) comboBoxTheme.Items[idx]);
		}

		/// <summary>
		/// Rebuilds the list from myThemes, adds the default mark to the store's default name, and
		/// puts the private entry last. An empty selected name selects the private entry if one was
		/// added.
		/// </summary>
		private void FillThemesCombo(bool hasPrivateTheme, string selectedThemeBaseName)
		{
			comboBoxTheme.Items.Clear();
			
			string[] themeNames = myThemes.GetAllNames();
			
			foreach (string themeName in themeNames)
			{
				bool isDefault = themeName == myThemes.DefaultThemeName;
				comboBoxTheme.Items.Add(CreateThemeDisplayName(themeName, isDefault, false));
			}

			// private theme is appended at the end of list
			if ( hasPrivateTheme )
				comboBoxTheme.Items.Add(CreateThemeDisplayName("", false, false));

			SelectThemeInCombo(selectedThemeBaseName);
		}

		/// <summary>
		/// Uses myBaseTheme.Name as the selection, so myBaseTheme must already be set;
		/// SetActiveTheme assigns it before calling setData.
		/// </summary>
		private void FillThemesCombo()
		{
			string selectedThemeBaseName = myBaseTheme.Name;
			bool hasPrivateTheme = myPrivateTheme != null;
			FillThemesCombo(hasPrivateTheme, selectedThemeBaseName);
		}

		#endregion Theme combo management

		#region Dialog control

		/// <summary>
		/// Rebuilds the theme combo first, then copies every value from data into the controls, in
		/// the same groups getData reads them.
		/// </summary>
		private void setData(SOSPropertyDialogData data)
		{
			FillThemesCombo();

			colorPickerBg1.Color = data.CellBgColor1;
			colorPickerBg2.Color = data.CellBgColor2;
			
			// A count of zero or more selects "alternate every"; a negative count selects the
			// empty-rows option and resets the spinner to 0.
			if ( data.CellBgColorAltCnt >= 0 )
			{
				numericUpDownAlternateEvery.Value = data.CellBgColorAltCnt;
				radioButtonAlternateEvery.Checked = true;
			}
			else
			{
				numericUpDownAlternateEvery.Value = 0;
				radioButtonUseForEmptyRows.Checked = true;
			}

			colorPickerBgTitle.Color = data.TitleBgColor;
			colorPickerBgSelection.Color = data.SelectionBgColor; 
			colorPickerEditableCell.Color = data.EditableCellBgColor; 

			checkBoxUseEditableCellColor.Checked = data.UseEditableCellBgColor;

			fontPickerCellFont.SelectedFont = data.CellFont;
			colorPickerCellTextColor.Color = data.CellTextColor;

			fontPickerTitleFont.SelectedFont = data.TitleFont;
			colorPickerTitleTextColor.Color = data.TitleTextColor;

			this.comboBoxDirectionPaintColumnName.SelectedItem = data.DirectionPaintCellName;
			this.comboBoxDirectionFlashColumnName.SelectedItem = data.DirectionFlashCellName;
			this.comboBoxDirectionNewHLColumnName.SelectedItem = data.DirectionNewHLCellName;

			colorPickerDirectionUp.Color = data.DirectionUpColor;
			colorPickerDirectionDown.Color = data.DirectionDownColor;
			colorPickerDirectionZero.Color = data.DirectionZeroColor;

			colorPickerDirectionHigh.Color = data.DirectionHighColor;
			colorPickerDirectionLow.Color = data.DirectionLowColor;

			checkBoxHGridLines.Checked = data.HGridLines;
			checkBoxVGridLines.Checked = data.VGridLines;

			colorPickerGridLinesColor.Color = data.GridLinesColor;
			numericUpDownGridLinesWidth.Value = data.GridLinesWidth;

			this.cpGridBackground1.Color = data.SimulationGrid.BackgroundColor;
			this.cpGridBackground2.Color = data.SimulationGrid.AltBackgroundColor;
			this.chkGridAlternateEvery.Checked = data.SimulationGrid.AlternateEveryRow > 0;
			// An unchecked box leaves the spinner at 1, so checking it later starts with a usable
			// value.
			this.spnGridAlternateRows.Value = chkGridAlternateEvery.Checked ? data.SimulationGrid.AlternateEveryRow : 1;
			this.cpGridForeground.Color = data.SimulationGrid.ForegroundColor;
			this.fpGridFont.SelectedFont = data.SimulationGrid.TextFont;
			this.chkGridShowHGridlines.Checked = data.SimulationGrid.ShowHGridLines;
			this.chkGridShowVGridlines.Checked = data.SimulationGrid.ShowVGridLines;
			this.cpGridGridlines.Color = data.SimulationGrid.GridColor;
			this.spnGridGridlinesWidth.Value = data.SimulationGrid.GridLinesWidth;

			this.cpForeground.Color = data.SimulationChart.ForegroundColor;
			this.cpBackground.Color = data.SimulationChart.BackgroundColor;
			this.cpAlternateBackground.Color = data.SimulationChart.AlternateBackgroundColor;
			this.cpSelectedPanel.Color = data.SimulationChart.SelectedPanelHighlightColor;
			this.cpSelectedObject.Color = data.SimulationChart.SelectedObjectHighlightColor;
			this.cpComponentDivider.Color = data.SimulationChart.ComponentDividerColor;
			this.cpMarker.Color = data.SimulationChart.MarkerColor;
			this.chkDrawSelectionRectangles.Checked = data.SimulationChart.DrawSelectionRectangles;
			this.cpGrid.Color = data.SimulationChart.GridColor;
			this.cbGridStyle.SelectedStyle = data.SimulationChart.GridStyle;
			this.cbGridLines.SelectedIndex = ( int ) data.SimulationChart.GridLineStyle;
			this.fontPickerFont.SelectedFont = data.SimulationChart.TextFont;
			this.fontPickerDataViewFont.SelectedFont = data.SimulationChart.DataViewFont;
			this.cpCrosshairsColor.Color = data.SimulationChart.CrosshairsColor;
			for (int i = 0; i < 8; i++)
				colorPickers[ i ].Color = data.SimulationChart.AutoAssignColors[ i ];
			this.cpTitleBackground.Color = data.SimulationChart.TitleBackgroundColor;
			this.cpTitleForeground.Color = data.SimulationChart.TitleForegroundColor;
			this.fpChartTitleFont.SelectedFont = data.SimulationChart.TitleFont;
			this.cbTitleLayout.SelectedIndex = (int) data.SimulationChart.AxisTitleStyle;

			// Items are matched by Name, not by reference. The selection is cleared first so the
			// loop stops at the first match and stays empty if nothing matches.
			this.cbMyColumnFormat.SelectedItem = null;
			for (int i = 0; i < this.cbMyColumnFormat.Items.Count && this.cbMyColumnFormat.SelectedItem == null; i++ )
				if ( ((OSMYColumnFormat)this.cbMyColumnFormat.Items[i]).Name == data.OSOptions.MYColumnFormat.Name )
					this.cbMyColumnFormat.SelectedItem = (OSMYColumnFormat)this.cbMyColumnFormat.Items[i];

			this.cbTotalPriceFormat.SelectedItem = null;
			for (int i = 0; i < this.cbTotalPriceFormat.Items.Count && this.cbTotalPriceFormat.SelectedItem == null; i++ )
				if ( ((OSTotalPriceFormat)this.cbTotalPriceFormat.Items[i]).Name == data.OSOptions.TotalPriceFormat.Name )
					this.cbTotalPriceFormat.SelectedItem = (OSTotalPriceFormat)this.cbTotalPriceFormat.Items[i];

			this.cbValueDisplayFormat.SelectedIndex = (int) data.OSOptions.ValueDisplayFormat;
			this.chkValueDisplayFormat.Checked = data.OSOptions.UseDefaultValueDisplayFormat;
			this.cbGreekDisplayFormat.SelectedIndex = (int) data.OSOptions.GreekDisplayFormat;
			this.chkGreekDisplayFormat.Checked = data.OSOptions.UseDefaultGreekDisplayFormat;
			
			TextFromDouble(this.txtInterestRate, data.OSOptions.InterestRate);
			this.chkInterestRate.Checked = data.OSOptions.UseDefaultInterestRate;
			
			TextFromDouble(this.txtDividendRate, data.OSOptions.DividendRate);
			this.chkDividendRate.Checked = data.OSOptions.UseDefaultDividendRate;
			
			this.spnGammaMultiplier.SelectedItem = data.OSOptions.GammaMultiplier.ToString();
			this.spnThetaMultiplier.SelectedItem = data.OSOptions.ThetaMultiplier.ToString();
			
			// Same match-or-leave-empty loop, this time comparing Id.
			this.cbTheoreticalPriceMode.SelectedItem = null;
			for (int i = 0; i < this.cbTheoreticalPriceMode.Items.Count && this.cbTheoreticalPriceMode.SelectedItem == null; i++ )
				if ( ((OSTheoreticalPriceMode)this.cbTheoreticalPriceMode.Items[i]).Id == data.OSOptions.TheoreticalPriceMode.Id )
					this.cbTheoreticalPriceMode.SelectedItem = (OSTheoreticalPriceMode)this.cbTheoreticalPriceMode.Items[i];

// Each override control is enabled only while its "use default" box is unchecked.
cbValueDisplayFormat.Enabled = !chkValueDisplayFormat.Checked;
cbGreekDisplayFormat.Enabled = !chkGreekDisplayFormat.Checked;
txtInterestRate.Enabled = !chkInterestRate.Checked;
txtDividendRate.Enabled = !chkDividendRate.Checked;

// A period missing from the list is added and the list is rebuilt in descending numeric order. For
// example, items 50, 20, 10 with a value of 30 become 50, 30, 20, 10. Every existing item must be
// an integer string for int.Parse.
string sel = data.OSOptions.HistVolDays.ToString();
if ( !spnHistVolPeriod.Items.Contains(sel) )
{
	int count = spnHistVolPeriod.Items.Count;
	int[] allItems = new int[count + 1];
	for (int i = 0; i < count; i++)
		allItems[i] = int.Parse(spnHistVolPeriod.Items[i] as string);
	allItems[count] = data.OSOptions.HistVolDays;
	Array.Sort(allItems);
	Array.Reverse(allItems);
	spnHistVolPeriod.Items.Clear();
	foreach (int item in allItems)
		spnHistVolPeriod.Items.Add(item.ToString());
}
spnHistVolPeriod.SelectedItem = data.OSOptions.HistVolDays.ToString();
chkHistVolCentered.Checked = data.OSOptions.HistVolCentered;
chkHistVolIncludeIncomplete.Checked = data.OSOptions.HistVolIncludeIncomplete;
chkZeroLine.Checked = data.ZeroLine;
		}


		/// <summary>
		/// Zero and NaN show as "0"; anything else shows four decimals, so 0.05 becomes "0.0500".
		/// </summary>
		private void TextFromDouble(TextBox tb, double d)
		{
			if ( d == 0.0 )
			{
				tb.Text = "0";
				return;
			}
			if ( double.IsNaN(d) )
			{
				tb.Text = "0";
				return;
			}
			tb.Text = d.ToString("#########0.0000");
		}


		/// <summary>
		/// A theme with an empty name is kept as myPrivateTheme, so the combo can list it and
		/// OnSelectedThemeChanged can load it again later.
		/// </summary>
		public void SetTheme(ThemeRecord theme)
		{
			if ( theme.Name.Length == 0 )
				myPrivateTheme = theme.Clone();
			SetActiveTheme(theme);

			return;
		}

		/// <summary>
		/// The private entry loads myPrivateTheme; any other entry is looked up in myThemes by its
		/// base name.
		/// </summary>
		private void OnSelectedThemeChanged(string themeDisplayName)
		{
			SThemeInfo themeInfo = GetThemeInfo(themeDisplayName);

			ThemeRecord newTheme = themeInfo.IsPrivate ? myPrivateTheme : myThemes[themeInfo.BaseName];
			SetActiveTheme(newTheme);

			return;
		}


		/// <summary>
		/// The theme is cloned into myBaseTheme before setData runs, because FillThemesCombo reads
		/// its name. myCatchDialogChanges is false only while the controls are filled, and
		/// myIsDirty is cleared after, so a newly loaded theme starts as not dirty.
		/// </summary>
		private void SetActiveTheme(ThemeRecord theme)
		{
			SOSPropertyDialogData Data = new SOSPropertyDialogData();

			myBaseTheme = theme.Clone();
			Data.Import(myBaseTheme);

			myCatchDialogChanges = false;
			setData(Data);
			SetButtonsState();
			myIsDirty = false;
			myCatchDialogChanges = true;
			
		return;
		}

		/// <summary>
		/// Returns myBaseTheme itself after writing the control values into it, so callers that
		/// change the name clone it first.
		/// </summary>
		public ThemeRecord GetTheme()
		{
			getData().Export(ref myBaseTheme);
			
		return myBaseTheme;
		}

		private string SelectedThemeDisplayName
		{
			get { return (string) comboBoxTheme.SelectedItem; }
		}

		private string SelectedThemeBaseName
		{
			get { return GetThemeBaseName(SelectedThemeDisplayName); }
		}

		private SThemeInfo SelectedThemeInfo
		{
			get { return GetThemeInfo(SelectedThemeDisplayName); }
		}

		/// <summary>
		/// Clears every modified mark before storing under the given name. myIsDirty is reset
		/// whether or not UpdateTheme succeeds.
		/// </summary>
		private bool SaveExistingTheme(string themeName)
		{
			ThemeRecord newTheme = GetTheme().Clone();
			newTheme.Name = themeName;

			ClearModifiedMarks();
			bool success = myThemes.UpdateTheme(themeName, newTheme);

			myIsDirty = false;

		return success;
		}

		/// <summary>
		/// Stores a clone under the new name, then adds an undecorated combo entry and selects it.
		/// Selecting it does not reload the theme, because the controls already hold its values.
		/// </summary>
		private bool SaveNewTheme(string themeName)
		{
			ThemeRecord newTheme = GetTheme().Clone();
			newTheme.Name = themeName;
			bool success = myThemes.AddNewTheme(themeName, newTheme);

			ClearModifiedMarks();
			AddThemeToCombo(themeName);
			SelectThemeInCombo(themeName);
			
			myIsDirty = false;
			
		return success;
		}

		/// <summary>
		/// Deletes from the store first, then from the combo. If the deleted theme was selected,
		/// RemoveThemeFromCombo selects and loads a neighbouring entry.
		/// </summary>
		private bool DeleteTheme(string themeName)
		{
			bool success = myThemes.DeleteTheme(themeName);
			RemoveThemeFromCombo(themeName);

		return success;
		}

		private bool ThemeExists(string themeName)
		{
		return FindThemeDisplayName(themeName) != null;
		}

		/// <summary>
		/// Returns the first unused name from "User Theme 1" up to "User Theme 9999", checked
		/// against myThemes.
		/// </summary>
		private string NewThemeName()
		{
			string themePrefix = "User Theme ";
			
			for (int i = 1; i < 10000; i++)
			{
				string themeName = themePrefix + (i).ToString();
				if ( !myThemes.Contains(themeName) )
					return themeName;
			}

		return "User Theme ???";
		}

		private bool IsSelectedThemeDefault
		{
			get { return IsDefaultThemeDisplayName(SelectedThemeDisplayName); }
		}

		private bool IsSelectedThemeModified
		{
			get { return IsModifiedThemeDisplayName(SelectedThemeDisplayName); }
		}

		private bool IsSelectedThemePrivate
		{
			get { return IsPrivateThemeDisplayName(SelectedThemeDisplayName); }
		}


		#endregion Dialog Control

		#region Dialog actions

		/// <summary>
		/// Suggests a free name, lets the user pick or type one, and validates it. An existing name
		/// is overwritten only after confirmation and then selected; a new name is saved and
		/// selected. Cancelling the input box returns before SetButtonsState.
		/// </summary>
		private void actionSaveAs()
		{
			string themeName = NewThemeName();

			if ( !DalleZo.Utility.InputBox.ExecuteCombo("Save Theme As", "New theme name:", myThemes.GetAllNames(), ref themeName, this) )
				return;

			if ( !IsThemeBaseNameValid(themeName) )
			{
				MessageBox.Show( "Not a valid theme name" );
				return;
			}
			
			if ( ThemeExists(themeName) )
			{
				if ( DalleZo.Utility.InputBox.Confirm("Overwrite theme '" + themeName + "'?", "Theme already exists") )
				{
					SaveExistingTheme(themeName);
					SelectThemeInCombo(themeName);
				}
			}
			else
			{
				SaveNewTheme(themeName);
			}

			SetButtonsState();
		return;
		}

		/// <summary>
		/// Saves under the selected base name after a confirmation. An invalid name, such as the
		/// private entry's, stops with a message.
		/// </summary>
		private void actionSave()
		{
			string themeName = SelectedThemeBaseName;

			if ( !IsThemeBaseNameValid(themeName) )
			{
				MessageBox.Show( "Not a valid theme name" );
				return;
			}

			if ( ThemeExists(themeName) )
			{
				if ( DalleZo.Utility.InputBox.Confirm("Save changes to theme " + themeName + "?", "") )
					SaveExistingTheme(themeName);
			}
			else if ( DalleZo.Utility.InputBox.Confirm("Create new theme " + themeName + "?", "") )
			{
				SaveNewTheme(themeName);
			}

			SetButtonsState();
		return;
		}

		/// <summary>
		/// Like actionSave, but an existing theme is overwritten without asking; only creating a
		/// new theme needs confirmation.
		/// </summary>
		private void actionApplyChanges()
		{
			string themeName = SelectedThemeBaseName;

			if ( !IsThemeBaseNameValid(themeName) )
			{
				MessageBox.Show( "Not a valid theme name" );
				return;
			}

			if ( ThemeExists(themeName) )
			{
				SaveExistingTheme(themeName);
			}
			else if ( DalleZo.Utility.InputBox.Confirm("Create new theme " + themeName + "?", "") )
			{
				SaveNewTheme(themeName);
			}

			SetButtonsState();
		return;
		}

		/// <summary>
		/// Refuses unknown names and the store's default theme before asking for confirmation.
		/// </summary>
		private void actionDelete()
		{
			string themeName = SelectedThemeBaseName;

			if ( !ThemeExists(themeName) )
			{
				MessageBox.Show( "Theme does not exist" );
				return;
			}

			if ( themeName == myThemes.DefaultThemeName )
			{
				MessageBox.Show( "Cannot delete default theme" );
				return;
			}

			if ( DalleZo.Utility.InputBox.Confirm("Delete theme " + themeName + "?", "") )
				DeleteTheme(themeName);

			SetButtonsState();
		return;
		}


		/// <summary>
		/// Applies to all grids.
		/// </summary>
		private void actionApplyTo()
		{
			actionApplyToAllGrids();

		return;
		}

		/// <summary>
		/// Wraps the change in a composite undo action so it can be undone as one step.
		/// </summary>
		private void actionApplyToCurrentGrid()
		{
			UndoBuffer.Get.BeginCompositeAction("apply fonts and colors to the current grid");
			myThemes.ApplyThemeToControl(GetTheme(), myActiveContol);
			UndoBuffer.Get.EndCompositeAction();
			
		return;
		}

		private void actionApplyToCurrentForm()
		{
			UndoBuffer.Get.BeginCompositeAction("apply fonts and colors to the current form");
			myThemes.ApplyThemeToForm(GetTheme(), myActiveControlsParent);
			UndoBuffer.Get.EndCompositeAction();
			
		return;
		}

		/// <summary>
		/// Collects OSForm instances found through FormHierarchyUtility, starting from the active
		/// control's parent cast to AvalancheForm.
		/// </summary>
		private OSForm[] GetSiblingForms()
		{
			System.Type t = typeof(OSForm);
			return (OSForm[]) FormHierarchyUtility.GetFormsOfType(myActiveControlsParent as AvalancheForm, 1, t);
		}

		/// <summary>
		/// GetTheme is called again for each form, so every form gets the current control values,
		/// all under one composite undo action.
		/// </summary>
		private void actionApplyToCurrentWorkspace()
		{
			OSForm[] allDescendants = GetSiblingForms();
			
			UndoBuffer.Get.BeginCompositeAction("apply fonts and colors to the current form");
			foreach (OSForm child in allDescendants)
				myThemes.ApplyThemeToForm(GetTheme(), child);
			UndoBuffer.Get.EndCompositeAction();
			
		return;
		}


		/// <summary>
		/// Uses a global undo action, not a composite one, because the change reaches every grid.
		/// </summary>
		private void actionApplyToAllGrids()
		{
			UndoBuffer.Get.BeginGlobalAction("apply fonts and colors to all grids");
			myThemes.ApplyThemeToAll(GetTheme());
			UndoBuffer.Get.EndGlobalAction();
			
		return;
		}


		/// <summary>
		/// Updates the store's default name first, then moves the single default mark in the combo
		/// to this theme.
		/// </summary>
		private void actionSetDefaultTheme()
		{
			string themeName = SelectedThemeBaseName;

			if ( !IsThemeBaseNameValid(themeName) )
			{
				MessageBox.Show( "Not a valid theme name" );
				return;
			}

			if ( !ThemeExists(themeName) )
			{
				MessageBox.Show( "Theme does not exist" );
				return;
			}

			myThemes.DefaultThemeName = themeName;
			SetDefaultMarkInCombo(themeName);

			SetButtonsState();
		return;
		}

		#endregion Dialog actions

		#region Dialog events

		/// <summary>
		/// Switching themes drops every modified mark, then loads the chosen theme into the
		/// controls and refreshes the buttons.
		/// </summary>
		private void comboBoxTheme_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			ClearModifiedMarks();
			OnSelectedThemeChanged(SelectedThemeDisplayName);
			SetButtonsState();
		}

		/// <summary>
		/// Nothing is saved unless VerifyDialogData returns true.
		/// </summary>
		private void btnThemeSave_Click(object sender, System.EventArgs e)
		{
			if ( !VerifyDialogData() ) return;
			
			actionSave();
		}

		/// <summary>
		/// Same VerifyDialogData gate as Save before the save-as prompt.
		/// </summary>
		private void btnThemeSaveAs_Click(object sender, System.EventArgs e)
		{
			if ( !VerifyDialogData() ) return;
			
			actionSaveAs();
		}

		/// <summary>
		/// Calls the context-menu handler for the active grid with null sender and arguments.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			cmenuApplyToActiveGrid(null, null);
		}

		/// <summary>
		/// Calls the context-menu handler for the active form with null sender and arguments.
		/// </summary>
		private void btnApplyTo_Click(object sender, EventArgs e)
		{
			cmenuApplyToActiveForm(null, null);
		}


		/// <summary>
		/// Builds a new ContextMenu from GetApplyToMenuItems on every call.
		/// </summary>
		private ContextMenu GetApplyToContextMenu()
		{
			// we need another instance because the same command is shown in 2 different context menu
		return new ContextMenu(GetApplyToMenuItems());
		}
		#endregion Dialog events

	}

}
