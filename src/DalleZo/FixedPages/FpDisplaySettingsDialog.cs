/*
 * Edits a fixed pages theme through font pickers, colour pickers and two check boxes. SetTheme
 * keeps a clone of the theme and fills the controls through SFpDisplaySettingsDialogData. GetTheme
 * imports that clone again, overwrites the shown fields from the controls and exports into a fresh
 * clone, so fields the dialog does not show keep their values. SetTheme must come before GetTheme,
 * an OK close or an Apply, since each of them clones the stored theme. Every result goes to the
 * ApplyTo callback with a target level and the state of the default checkbox.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Utility.DynamicPropertyDialogs;
using UtilityLibrary.Old;

namespace DalleZo.FixedPages
{
	/// <summary>
	/// The fixed pages display settings: fonts and colours of plain and formatted text, links,
	/// titles, headings and tables, scrollbars and flashing. OK applies them to the window it was
	/// opened from; "Apply to" applies them to every fixed pages window of a chosen level. Both go
	/// through ApplyTo.
	/// </summary>
	public class FpDisplaySettingsDialog : AutoLayoutDialog
	{
		/// <summary>
		/// newcp is the edited theme, and isChangeDefaultChecked is the state of the "Use these
		/// settings for new windows" box.
		/// </summary>
		public delegate void ApplyToHandler(AvalancheEnvironmentForms env, FpThemeRecord newcp, bool isChangeDefaultChecked);

		/// <summary>
		/// Called with the level to apply the edited theme to; set by the window.
		/// </summary>
		public ApplyToHandler ApplyTo;

		private FixedPagesForm myForm;
		private FpThemeRecord myTheme;
		/// <summary>
		/// Maps each "Apply Settings To" menu item to its level, so OnApplyTo can tell from the
		/// sender which level was picked.
		/// </summary>
		private Hashtable myMenuToEnvMap = new Hashtable();
		private PopupButton btnApplyTo = new PopupButton();

		private FontPickerControl fpPlainText = new FontPickerControl(), fpText = new FontPickerControl(), fpPageTitle = new FontPickerControl();
		private FontPickerControl fpHeading1 = new FontPickerControl(), fpHeading2 = new FontPickerControl();
		private EnhancedColorPicker cpPlainTextFg = new EnhancedColorPicker(), cpPlainTextBg = new EnhancedColorPicker();
		private EnhancedColorPicker cpTextFg = new EnhancedColorPicker(), cpTextBg = new EnhancedColorPicker();
		private EnhancedColorPicker cpLinkFg = new EnhancedColorPicker(), cpLinkBg = new EnhancedColorPicker();
		private EnhancedColorPicker cpMouseOverLinkFg = new EnhancedColorPicker(), cpMouseOverLinkBg = new EnhancedColorPicker();
		private EnhancedColorPicker cpPageTitleFg = new EnhancedColorPicker(), cpPageTitleBg = new EnhancedColorPicker();
		private EnhancedColorPicker cpHeading1Fg = new EnhancedColorPicker(), cpHeading1Bg = new EnhancedColorPicker();
		private EnhancedColorPicker cpHeading2Fg = new EnhancedColorPicker(), cpHeading2Bg = new EnhancedColorPicker();
		private EnhancedColorPicker cpTableHeaderFg = new EnhancedColorPicker(), cpTableHeaderBg = new EnhancedColorPicker();
		private EnhancedColorPicker cpOddRowBg = new EnhancedColorPicker(), cpEvenRowBg = new EnhancedColorPicker();
		private CheckBox chkScrollbars = new CheckBox(), chkFlash = new CheckBox();

		public FpDisplaySettingsDialog(FixedPagesForm form)
		{
			myForm = form;
			Caption = "Fixed Pages Display Settings";
			// Its state is read as DefaultChecked and passed to ApplyTo with every result.
			UseDefaultCheckbox("Use these settings for new windows");
			btnApplyTo.Text = "Apply";
			ArrayList items = new ArrayList();
			// Walks from the form's environment up through ParentEnvironment until it ends, adding
			// one menu item per level, lowest first.
			for (AvalancheEnvironmentForms env = form.AvalancheEnvironment as AvalancheEnvironmentForms; env != null; env = env.ParentEnvironment)
			{
				MenuItem item = new MenuItem("Apply Settings To " + env.AvalancheEnvironmentName, new EventHandler(OnApplyTo));
				myMenuToEnvMap.Add(item, env);
				items.Add(item);
			}
			btnApplyTo.PopupItems = (MenuItem[])items.ToArray(typeof(MenuItem));
			// With no level found, the button stays disabled.
			btnApplyTo.Enabled = items.Count > 0;
			btnApplyTo.Click += new EventHandler(OnApply);
			// The two arrays pair by position, so an entry added to one needs one at the same
			// place in the other; the null controls stand with group labels such as "Plain text"
			// and "Tables".
			SetControls(
				new string[] { "Plain text", "Font", "Text", "Background", "Formatted text", "Font", "Text", "Background",
					"Link text", "Link background", "Link under mouse text", "Link under mouse background",
					"Page title", "Font", "Text", "Background", "Heading 1", "Font", "Text", "Background",
					"Heading 2", "Font", "Text", "Background", "Tables", "Header text", "Header background",
					"Odd rows background", "Even rows background", "Window", "Show scrollbars", "Flash on update", "Apply to" },
				new Control[] { null, fpPlainText, cpPlainTextFg, cpPlainTextBg, null, fpText, cpTextFg, cpTextBg,
					cpLinkFg, cpLinkBg, cpMouseOverLinkFg, cpMouseOverLinkBg,
					null, fpPageTitle, cpPageTitleFg, cpPageTitleBg, null, fpHeading1, cpHeading1Fg, cpHeading1Bg,
					null, fpHeading2, cpHeading2Fg, cpHeading2Bg, null, cpTableHeaderFg, cpTableHeaderBg,
					cpOddRowBg, cpEvenRowBg, null, chkScrollbars, chkFlash, btnApplyTo });
		}

		/// <summary>
		/// Shows the settings of theme; the theme itself is not changed.
		/// </summary>
		public void SetTheme(FpThemeRecord theme)
		{
			myTheme = theme.Clone();
			SFpDisplaySettingsDialogData data = new SFpDisplaySettingsDialogData();
			// The theme's values go through SFpDisplaySettingsDialogData and are copied field by
			// field onto the pickers; GetTheme reads them back in the same order.
			data.Import(theme);
			fpPlainText.SelectedFont = data.PlainTextFont.CreateFont();
			cpPlainTextFg.Color = data.PlainTextFgColor;
			cpPlainTextBg.Color = data.PlainTextBgColor;
			fpText.SelectedFont = data.TextFont.CreateFont();
			cpTextFg.Color = data.TextFgColor;
			cpTextBg.Color = data.TextBgColor;
			cpLinkFg.Color = data.LinkFgColor;
			cpLinkBg.Color = data.LinkBgColor;
			cpMouseOverLinkFg.Color = data.MouseOverLinkFgColor;
			cpMouseOverLinkBg.Color = data.MouseOverLinkBgColor;
			fpPageTitle.SelectedFont = data.PageTitleFont.CreateFont();
			cpPageTitleFg.Color = data.PageTitleFgColor;
			cpPageTitleBg.Color = data.PageTitleBgColor;
			fpHeading1.SelectedFont = data.Heading1Font.CreateFont();
			cpHeading1Fg.Color = data.Heading1FgColor;
			cpHeading1Bg.Color = data.Heading1BgColor;
			fpHeading2.SelectedFont = data.Heading2Font.CreateFont();
			cpHeading2Fg.Color = data.Heading2FgColor;
			cpHeading2Bg.Color = data.Heading2BgColor;
			cpTableHeaderFg.Color = data.TblHeaderFgColor;
			cpTableHeaderBg.Color = data.TblHeaderBgColor;
			cpOddRowBg.Color = data.OddRowBgColor;
			cpEvenRowBg.Color = data.EvenRowBgColor;
			chkScrollbars.Checked = data.ShowScrollbars;
			chkFlash.Checked = data.FlashOnUpdate;
		}

		/// <summary>
		/// A copy of the theme handed in, with the dialog's settings.
		/// </summary>
		public FpThemeRecord GetTheme()
		{
			SFpDisplaySettingsDialogData data = new SFpDisplaySettingsDialogData();
			data.Import(myTheme);
			data.PlainTextFont = fontRecord(fpPlainText, data.PlainTextFont);
			data.PlainTextFgColor = cpPlainTextFg.Color;
			data.PlainTextBgColor = cpPlainTextBg.Color;
			data.TextFont = fontRecord(fpText, data.TextFont);
			data.TextFgColor = cpTextFg.Color;
			data.TextBgColor = cpTextBg.Color;
			data.LinkFgColor = cpLinkFg.Color;
			data.LinkBgColor = cpLinkBg.Color;
			data.MouseOverLinkFgColor = cpMouseOverLinkFg.Color;
			data.MouseOverLinkBgColor = cpMouseOverLinkBg.Color;
			data.PageTitleFont = fontRecord(fpPageTitle, data.PageTitleFont);
			data.PageTitleFgColor = cpPageTitleFg.Color;
			data.PageTitleBgColor = cpPageTitleBg.Color;
			data.Heading1Font = fontRecord(fpHeading1, data.Heading1Font);
			data.Heading1FgColor = cpHeading1Fg.Color;
			data.Heading1BgColor = cpHeading1Bg.Color;
			data.Heading2Font = fontRecord(fpHeading2, data.Heading2Font);
			data.Heading2FgColor = cpHeading2Fg.Color;
			data.Heading2BgColor = cpHeading2Bg.Color;
			data.TblHeaderFgColor = cpTableHeaderFg.Color;
			data.TblHeaderBgColor = cpTableHeaderBg.Color;
			data.OddRowBgColor = cpOddRowBg.Color;
			data.EvenRowBgColor = cpEvenRowBg.Color;
			data.ShowScrollbars = chkScrollbars.Checked;
			data.FlashOnUpdate = chkFlash.Checked;
			FpThemeRecord theme = myTheme.Clone();
			// Export writes the edited values into the clone passed by reference, and that is what
			// is returned; myTheme is not the target.
			data.Export(ref theme);
			return theme;
		}

		private static FpFontRecord fontRecord(FontPickerControl picker, FpFontRecord current)
		{
			// A picker with no font keeps the font record already in the theme rather than
			// clearing it.
			return picker.SelectedFont != null ? new FpFontRecord(picker.SelectedFont) : current;
		}

		protected override void OnClosed(EventArgs e)
		{
			// Only OK applies, and only to this window through a WindowEnvironment; any other
			// close applies nothing.
			if (DialogResult == DialogResult.OK && ApplyTo != null)
				ApplyTo(new WindowEnvironment(myForm), GetTheme(), DefaultChecked);
			base.OnClosed(e);
		}

		private void OnApply(object sender, EventArgs e)
		{
			// A plain click applies to the first item, which is the form's own environment and the
			// lowest level found.
			MenuItem[] items = btnApplyTo.PopupItems;
			if (items.Length > 0)
				OnApplyTo(items[0], e);
		}

		private void OnApplyTo(object sender, EventArgs e)
		{
			// A sender not in the map gives null, and nothing is applied.
			AvalancheEnvironmentForms env = (AvalancheEnvironmentForms)myMenuToEnvMap[sender];
			if (env != null && ApplyTo != null)
				ApplyTo(env, GetTheme(), DefaultChecked);
		}

		/// <summary>
		/// The window the dialog was opened from, as the lowest level settings apply to.
		/// </summary>
		private class WindowEnvironment : AvalancheEnvironmentForms
		{
			private AvalancheForm myForm;

			public WindowEnvironment(AvalancheForm form)
			{
				myForm = form;
			}

			public AvalancheEnvironmentForms ParentEnvironment
			{
				// Its parent is the form's own environment, so the levels above the window stay
				// reachable.
				get { return myForm.AvalancheEnvironment as AvalancheEnvironmentForms; }
			}

			public string AvalancheEnvironmentName
			{
				get { return "This Window"; }
			}

			public AvalancheForm[] FormSet
			{
				// A new one-element array on every call, holding only the dialog's form.
				get { return new AvalancheForm[] { myForm }; }
			}

			public AvalancheForm[] ActiveFormSet
			{
				// The active set is the same single form.
				get { return FormSet; }
			}
		}
	}
}
