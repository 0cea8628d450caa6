/*
 * Event handlers for a theme settings dialog. The four apply-to menu handlers check the dialog
 * data, apply the settings at their scope, and close the dialog only while the OK button has
 * focus. Control change handlers all go through OnAnythingChanged, which marks the theme as
 * modified once and refreshes the combo mark and the button states. Execute builds the dialog,
 * opens the requested tab and shows it modally, and replaces the caller's theme only on OK.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using DalleZo.Avalanche;

namespace DalleZo.Avalanche.OptionSource
{
	public partial class OSPropertyDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Each entry gets its handler through the MenuItem constructor, which runs it on click;
		/// the four entries go from the current tab up to every window.
		/// </summary>
		MenuItem[] GetApplyToMenuItems()
		{
			return new MenuItem[]
			{
				new MenuItem("Apply settings to this tab page", cmenuApplyToActiveGrid),
				new MenuItem("Apply settings to all tabs on current OptionSource window", cmenuApplyToActiveForm),
				new MenuItem("Apply settings to all OptionSource windows on this page", cmenuApplyToActiveWorkspace),
				new MenuItem("Apply settings to all OptionSource windows", cmenuApplyToAll)
			};
		}

		private void cmenuApplyToActiveGrid(object sender, EventArgs e)
		{
			// If the check fails, DialogResult is reset to None so the form stays open, and
			// nothing is applied.
			if(false == VerifyDialogData())
			{
				DialogResult = DialogResult.None;
				return;
			}
			actionApplyToCurrentGrid();
			// The dialog closes only when OK has focus, so any other way of opening this menu
			// applies the settings and leaves the dialog open.
			if(btnOK.Focused)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void cmenuApplyToActiveForm(object sender, EventArgs e)
		{
			if(false == VerifyDialogData())
				return;
			actionApplyToCurrentForm();
			if(btnOK.Focused)
				Close();
		}

		private void cmenuApplyToActiveWorkspace(object sender, EventArgs e)
		{
			if(false == VerifyDialogData())
				return;
			actionApplyToCurrentWorkspace();
			if(btnOK.Focused)
				Close();
		}

		private void cmenuApplyToAll(object sender, EventArgs e)
		{
			if(false == VerifyDialogData())
				return;
			actionApplyToAllGrids();
			if(btnOK.Focused)
				Close();
		}

		private void btnThemeDelete_Click(object sender, System.EventArgs e)
		{
			actionDelete();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
		}
		private void btnSetAsDefault_Click(object sender, System.EventArgs e)
		{
			actionSetDefaultTheme();
		}

		/// <summary>
		/// A target that matches none of the four pages keeps the tab control's current tab. The
		/// dialog is disposed whether or not OK was chosen.
		/// </summary>
		public static bool Execute(System.Windows.Forms.Control activeControl, System.Windows.Forms.Form parentForm, ref ThemeRecord theme, EOSPropertiesPage target)
		{
			OSPropertyDialog instance = new OSPropertyDialog();
			instance.myActiveContol = activeControl;
			instance.myActiveControlsParent = parentForm;
			instance.SetTheme(theme);
			if (target == EOSPropertiesPage.PriceSensitivity)
				instance.tabControl.SelectedTab = instance.tabPositionPage;
			else if (target == EOSPropertiesPage.SimulationGrid)
				instance.tabControl.SelectedTab = instance.tabSimulationGrid;
			else if (target == EOSPropertiesPage.SimulationChart)
				instance.tabControl.SelectedTab = instance.tabSimulationChart;
			else if (target == EOSPropertiesPage.CalculationProperies)
				instance.tabControl.SelectedTab = instance.tabSimulationProperties;

			bool ret = (instance.ShowDialog(parentForm) == DialogResult.OK);
			if (ret)
			{
				// The old record is disposed before the ref is overwritten, because after that the
				// caller has no reference left to it.
				theme.Dispose();
				theme = instance.GetTheme();
			}
			instance.Dispose();
			return ret;
		}

		/// <summary>
		/// IsPrivate is derived from an empty BaseName. Its setter clears BaseName whatever value
		/// is assigned, so setting it to false still makes the theme private.
		/// </summary>
		private struct SThemeInfo
		{
			public string BaseName;
			public bool IsDefault;
			public bool IsModified;
			public bool IsPrivate
			{
				get			{				return BaseName.Length==0;				}
				set			{				BaseName = "";							}
			}
		}

		private void OnColorChanged(object sender, Color c)
		{
			OnAnythingChanged();
		}
		
		private void OnSelectedFontChanged(object sender, FontPickerControl.SelectedFontChangedArgs args)
		{
			OnAnythingChanged();
		}

		private void OnNumericUpDownChanged(object sender, EventArgs e)
		{
			OnAnythingChanged();
		}
		private void OnCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			OnAnythingChanged();
		}

		private void OnRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			// This one handler serves two controls: chkGridAlternateEvery turns
			// spnGridAlternateRows on or off. Any other sender turns numericUpDownAlternateEvery
			// on or off from radioButtonAlternateEvery.
			if(sender == this.chkGridAlternateEvery)
				this.spnGridAlternateRows.Enabled = this.chkGridAlternateEvery.Checked;
			else
				this.numericUpDownAlternateEvery.Enabled = this.radioButtonAlternateEvery.Checked;
			
			OnAnythingChanged();
		}
		private void numericUpDownAlternateEvery_ValueChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}

		private void OnSelectedValueChanged(object sender, EventArgs e)
		{
			OnAnythingChanged();
		}

		/// <summary>
		/// Changes are ignored while myCatchDialogChanges is false. Once myIsDirty is set, later
		/// calls return early, so the combo mark and the buttons are refreshed only on the first
		/// change.
		/// </summary>
		private void OnAnythingChanged()
		{
			if(	false == myCatchDialogChanges)
				return;
			if(this.myIsDirty)
				return;

			this.myIsDirty = true;
			SetModifiedMarkInCombo(SelectedThemeBaseName);
			SetButtonsState();
		}
		private void SetButtonsState()
		{
			// Example: a named default theme that is unmodified has Set as Default and Delete
			// turned off and Save hidden. After an edit it becomes modified, so Save is shown and
			// Delete stays off.
			SThemeInfo info = GetThemeInfo(SelectedThemeDisplayName);
			this.btnSetAsDefault.Enabled = (false == info.IsDefault && false == info.IsPrivate && false == info.IsModified);
			this.btnThemeSave.Visible = (false == info.IsPrivate && info.IsModified);
			if (this.btnThemeSave.Visible)
				this.btnThemeSave.BringToFront();
			this.btnThemeSaveAs.Enabled = true;
			this.btnThemeDelete.Enabled = ( false == info.IsPrivate && false == info.IsModified && false == info.IsDefault);
		}

		private bool VerifyDialogData()
		{
			SOSPropertyDialogData data = this.getData();
			// Passing colors are accepted at once. Otherwise the user's answer to the warning
			// prompt decides the result.
			if(data.CheckColors())
				return true;
			string query = data.WarningText;
			query += "\nDo you want to keep the changes to the theme?";
			return DalleZo.Utility.InputBox.Confirm(query, "");
		}

		private void chkValueDisplayFormat_CheckedChanged(object sender, System.EventArgs e)
		{
			// Each checkbox disables its paired field while checked and enables it again when
			// cleared.
			if(sender == this.chkValueDisplayFormat)
				this.cbValueDisplayFormat.Enabled = !this.chkValueDisplayFormat.Checked;
			else if(sender == this.chkGreekDisplayFormat)
				this.cbGreekDisplayFormat.Enabled = !this.chkGreekDisplayFormat.Checked;
			else if(sender == this.chkInterestRate)
				this.txtInterestRate.Enabled = !this.chkInterestRate.Checked;
			else if(sender == this.chkDividendRate)
				this.txtDividendRate.Enabled = !this.chkDividendRate.Checked;
			OnAnythingChanged();
		}

		private void spnHistVolPeriod_SelectedItemChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}

		private void chkHistVolCentered_CheckedChanged(object sender, System.EventArgs e)
		{
			OnAnythingChanged();
		}
	}
}
