/*
 * Edits one MarketProfileData in a settings dialog: setData clones the incoming settings into
 * myData and loads every control from them, and getData writes the controls back into that clone
 * and returns it. The Apply button's popup gets one entry per environment level, found by walking
 * ParentEnvironment up from the form's own environment, and myMenuToEnvMap ties each entry to its
 * level. Picking an entry, or clicking the button, which uses the first entry, sends a fresh clone
 * of the edited settings and the default check box state to ApplyTo. setData has to run before
 * getData or Apply, since it creates myData.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Utility.DynamicPropertyDialogs;
using UtilityLibrary.Old;

namespace DalleZo.Avalanche.MarketProfile
{
	/// <summary>
	/// The market profile display settings dialog. setData hands in the settings to edit and
	/// getData gives them back edited, in a copy. "Apply to" sends the edited settings,
	/// through ApplyTo, to every market profile window of the chosen level (tab, page, ...), and
	/// the default check box also makes them the settings of new windows.
	/// </summary>
	public class MarketProfileProperties : AutoLayoutDialog
	{
		/// <summary>
		/// Signature used by ApplyTo: env is the chosen level, newData a copy of the edited
		/// settings, and the flag mirrors the default check box.
		/// </summary>
		public delegate void ApplyToHandler(AvalancheEnvironmentForms env, MarketProfileData newData, bool isChangeDefaultChecked);

		/// <summary>
		/// Called by "Apply to" with the chosen level; set by the window that opens the dialog.
		/// </summary>
		public ApplyToHandler ApplyTo;

		/// <summary>
		/// Created by setData and filled in place by getData, which returns this same object on
		/// every call; ApplyTo receives a further clone so later edits do not reach it.
		/// </summary>
		private MarketProfileData myData;
		/// <summary>
		/// Maps each popup MenuItem to the AvalancheEnvironmentForms level it stands for; OnApplyTo
		/// looks the sender up here.
		/// </summary>
		private Hashtable myMenuToEnvMap = new Hashtable();

		private FontPickerControl fpText, fpSnapshot;
		private EnhancedColorPicker cpText, cpBackground, cpGrid, cpOpen, cpLast, cpMiddle, cpInitialBalance, cpVolume;
		private EnhancedColorPicker cpValueArea, cpPointOfControl, cpCursorBackground, cpCursorForeground, cpSnapshotBackground, cpSnapshotForeground;
		private CheckBox chkHorizontalAxis, chkVerticalAxis, chkVolume, chkCursor, chkTPO, chkSnapshotWindow, chkSnapshotHorizontal;
		private NumericUpDown udIBBars;
		private PopupButton btnApplyTo;

		public MarketProfileProperties(MarketProfileForm form)
		{
			Caption = "Market Profile Display Settings";
			UseDefaultCheckbox("Use these settings for new windows");
			btnApplyTo = new PopupButton();
			btnApplyTo.Text = "Apply";
			btnApplyTo.PopupItems = getApplyToMenuItems(form);
			// With a null form, or one whose environment is not an AvalancheEnvironmentForms, no
			// levels are found and the button stays disabled.
			btnApplyTo.Enabled = btnApplyTo.PopupItems.Length > 0;
			btnApplyTo.Click += new EventHandler(OnApply);
			udIBBars = new NumericUpDown();
			udIBBars.Minimum = 1;
			udIBBars.Maximum = 100;
			// Labels and controls are matched by position, so each label needs its control, or
			// null, at the same index; the nulls sit at "Profile", "Cursor" and "Snapshot window".
			SetControls(
				new string[] { "Profile", "Font", "Text", "Background", "Grid", "Open", "Last", "Middle", "Initial balance",
					"Initial balance (bars)", "Volume", "Value area", "Point of control", "Show horizontal axis", "Show vertical axis",
					"Display volume", "Display TPO", "Cursor", "Display cursor", "Background", "Text",
					"Snapshot window", "Show snapshot window", "Horizontal", "Font", "Background", "Text", "Apply to" },
				new Control[] { null, fpText = new FontPickerControl(), cpText = new EnhancedColorPicker(), cpBackground = new EnhancedColorPicker(),
					cpGrid = new EnhancedColorPicker(), cpOpen = new EnhancedColorPicker(), cpLast = new EnhancedColorPicker(),
					cpMiddle = new EnhancedColorPicker(), cpInitialBalance = new EnhancedColorPicker(), udIBBars,
					cpVolume = new EnhancedColorPicker(), cpValueArea = new EnhancedColorPicker(), cpPointOfControl = new EnhancedColorPicker(),
					chkHorizontalAxis = new CheckBox(), chkVerticalAxis = new CheckBox(), chkVolume = new CheckBox(), chkTPO = new CheckBox(),
					null, chkCursor = new CheckBox(), cpCursorBackground = new EnhancedColorPicker(), cpCursorForeground = new EnhancedColorPicker(),
					null, chkSnapshotWindow = new CheckBox(), chkSnapshotHorizontal = new CheckBox(), fpSnapshot = new FontPickerControl(),
					cpSnapshotBackground = new EnhancedColorPicker(), cpSnapshotForeground = new EnhancedColorPicker(), btnApplyTo });
		}

		public bool IsChangeDefaultChecked
		{
			get { return DefaultChecked; }
		}

		public void setData(MarketProfileData data)
		{
			myData = data.Clone();
			fpText.SelectedFont = data.TextFont;
			cpText.Color = data.TextColor;
			cpBackground.Color = data.BackgroundColor;
			cpGrid.Color = data.GridColor;
			cpOpen.Color = data.OpenColor;
			cpLast.Color = data.LastColor;
			cpMiddle.Color = data.MiddleColor;
			cpInitialBalance.Color = data.InitialBalanceColor;
			// Setting Value outside Minimum..Maximum throws, so the stored bar count is clamped
			// first: 0 shows as 1 and 250 as 100, and getData then writes the clamped value back.
			udIBBars.Value = Math.Max(udIBBars.Minimum, Math.Min(udIBBars.Maximum, data.IBBars));
			cpVolume.Color = data.VolumeColor;
			cpValueArea.Color = data.ValueAreaColor;
			cpPointOfControl.Color = data.PointOfControlColor;
			chkHorizontalAxis.Checked = data.ShowHorizontalAxis;
			chkVerticalAxis.Checked = data.ShowVerticalAxis;
			chkVolume.Checked = data.DisplayVolume;
			chkTPO.Checked = data.DisplayTPO;
			chkCursor.Checked = data.DisplayCursor;
			cpCursorBackground.Color = data.CursorBackgroundColor;
			cpCursorForeground.Color = data.CursorForegroundColor;
			chkSnapshotWindow.Checked = data.ShowSnapshotWindow;
			chkSnapshotHorizontal.Checked = data.SnapshotHorizontal;
			fpSnapshot.SelectedFont = data.SnapshotFont;
			cpSnapshotBackground.Color = data.SnapshotBackgroundColor;
			cpSnapshotForeground.Color = data.SnapshotForegroundColor;
		}

		public MarketProfileData getData()
		{
			// A null font from the picker keeps the font that came in through setData.
			if (fpText.SelectedFont != null)
				myData.TextFont = fpText.SelectedFont;
			myData.TextColor = cpText.Color;
			myData.BackgroundColor = cpBackground.Color;
			myData.GridColor = cpGrid.Color;
			myData.OpenColor = cpOpen.Color;
			myData.LastColor = cpLast.Color;
			myData.MiddleColor = cpMiddle.Color;
			myData.InitialBalanceColor = cpInitialBalance.Color;
			myData.IBBars = (int)udIBBars.Value;
			myData.VolumeColor = cpVolume.Color;
			myData.ValueAreaColor = cpValueArea.Color;
			myData.PointOfControlColor = cpPointOfControl.Color;
			myData.ShowHorizontalAxis = chkHorizontalAxis.Checked;
			myData.ShowVerticalAxis = chkVerticalAxis.Checked;
			myData.DisplayVolume = chkVolume.Checked;
			myData.DisplayTPO = chkTPO.Checked;
			myData.DisplayCursor = chkCursor.Checked;
			myData.CursorBackgroundColor = cpCursorBackground.Color;
			myData.CursorForegroundColor = cpCursorForeground.Color;
			myData.ShowSnapshotWindow = chkSnapshotWindow.Checked;
			myData.SnapshotHorizontal = chkSnapshotHorizontal.Checked;
			if (fpSnapshot.SelectedFont != null)
				myData.SnapshotFont = fpSnapshot.SelectedFont;
			myData.SnapshotBackgroundColor = cpSnapshotBackground.Color;
			myData.SnapshotForegroundColor = cpSnapshotForeground.Color;
			return myData;
		}

		/// <summary>
		/// One "Apply Settings To ..." entry for each level the window belongs to, innermost first.
		/// </summary>
		private MenuItem[] getApplyToMenuItems(MarketProfileForm form)
		{
			// Levels are listed innermost first, so item 0 is the form's own environment; the loop
			// ends at the first null ParentEnvironment.
			ArrayList items = new ArrayList();
			AvalancheEnvironmentForms env = form == null ? null : form.AvalancheEnvironment as AvalancheEnvironmentForms;
			for (; env != null; env = env.ParentEnvironment)
			{
				MenuItem item = new MenuItem("Apply Settings To " + env.AvalancheEnvironmentName, new EventHandler(OnApplyTo));
				myMenuToEnvMap.Add(item, env);
				items.Add(item);
			}
			return (MenuItem[])items.ToArray(typeof(MenuItem));
		}

		/// <summary>
		/// A plain click on the button applies to the first, innermost level; the other levels are
		/// reached through the popup.
		/// </summary>
		private void OnApply(object sender, EventArgs e)
		{
			MenuItem[] items = btnApplyTo.PopupItems;
			if (items.Length > 0)
				OnApplyTo(items[0], e);
		}

		private void OnApplyTo(object sender, EventArgs e)
		{
			// A sender not found in the map gives null, and then nothing is applied; a null
			// ApplyTo also means nothing happens.
			AvalancheEnvironmentForms env = (AvalancheEnvironmentForms)myMenuToEnvMap[sender];
			if (env != null && ApplyTo != null)
				ApplyTo(env, getData().Clone(), IsChangeDefaultChecked);
		}
	}
}
