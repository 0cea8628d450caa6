/*
 * Builds a settings form from the parts of an RssTheme and writes the edited values back on OK.
 * Each add helper creates a picker loaded from one theme record and appends a prompt and control
 * to parallel lists. It also queues a delegate in myApply that copies the picker's value into that
 * same record. Execute runs the queued delegates only after OK, on a clone of the control's theme,
 * and then assigns the clone, so Cancel leaves the control's theme unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DalleZo.Utility.DynamicPropertyDialogs;
using UtilityLibrary.Old;

namespace DalleZo.Avalanche.RssReader
{
	/// <summary>
	/// Edits the look of an RSS window: fonts and colours of the category tree, the item list and
	/// the item preview. The window gets the edited theme on OK.
	/// </summary>
	public class RssDisplaySettingsDialog : AutoLayoutDialog
	{
		/// <summary>
		/// myPrompts and myControls stay in step, index for index, and go to SetControls together.
		/// </summary>
		private List<string> myPrompts = new List<string>();
		private List<Control> myControls = new List<Control>();
		/// <summary>
		/// Each delegate writes one picker's value into the theme record it was loaded from.
		/// </summary>
		private List<Action> myApply = new List<Action>();

		private RssDisplaySettingsDialog(RssTheme theme)
		{
			Caption = "RSS Display Settings";
			addSection("Categories and channels");
			addFont("Font", theme.CategoryTree.Font);
			addColorPair("Category", theme.CategoryTree.CategoryItem);
			addColorPair("Channel", theme.CategoryTree.FeedItem);
			addSection("Items");
			addFont("Font", theme.ItemList.Font);
			addColorPair("Unread item", theme.ItemList.UnreadItem);
			addColorPair("Read item", theme.ItemList.ReadItem);
			addColorPair("Flagged item", theme.ItemList.FlaggedItem);
			addSection("Preview");
			addTextStyle("Title", theme.ItemPreview.ItemTitle);
			addTextStyle("Date", theme.ItemPreview.ItemDate);
			addTextStyle("Description", theme.ItemPreview.ItemDescription);
			addColor("Link", theme.ItemPreview.Link);
			addColorPair("Link under mouse", theme.ItemPreview.MouseOverLink);
			// Called last, once every prompt and control has been added.
			SetControls(myPrompts.ToArray(), myControls.ToArray());
		}

		/// <summary>
		/// Shows the settings of control; on OK the control takes the edited theme.
		/// </summary>
		public static bool Execute(Form parent, RssControl control)
		{
			// The dialog edits records inside this clone, never the control's current theme.
			RssTheme theme = control.Theme.Clone();
			using (RssDisplaySettingsDialog dlg = new RssDisplaySettingsDialog(theme))
			{
				if (dlg.ShowDialog(parent) != DialogResult.OK)
					return false;
				// The delegates run inside the using block, before the dialog and its pickers are
				// disposed.
				foreach (Action apply in dlg.myApply)
					apply();
			}
			// The control gets the edited clone only on OK.
			control.Theme = theme;
			return true;
		}

		private void add(string prompt, Control control)
		{
			myPrompts.Add(prompt);
			myControls.Add(control);
		}

		private void addSection(string title)
		{
			// A section heading is a prompt paired with a null control.
			add(title, null);
		}

		private void addFont(string prompt, RssFontRecord font)
		{
			FontPickerControl picker = new FontPickerControl();
			picker.SelectedFont = font.CreateFont();
			add(prompt, picker);
			// A null font from the picker leaves the record's font unchanged.
			myApply.Add(delegate { if (picker.SelectedFont != null) font.Assign(picker.SelectedFont); });
		}

		private void addColor(string prompt, RssColorRecord color)
		{
			EnhancedColorPicker picker = new EnhancedColorPicker();
			picker.Color = color.Color;
			add(prompt, picker);
			// The delegate captures both picker and record, so it copies the colour picked at OK
			// time.
			myApply.Add(delegate { color.Color = picker.Color; });
		}

		private void addColorPair(string prompt, RssColorPairRecord pair)
		{
			EnhancedColorPicker fg = new EnhancedColorPicker();
			EnhancedColorPicker bg = new EnhancedColorPicker();
			fg.Color = pair.Fg;
			bg.Color = pair.Bg;
			add(prompt + " text", fg);
			add(prompt + " background", bg);
			// One delegate updates both the foreground and the background of the pair.
			myApply.Add(delegate { pair.Fg = fg.Color; pair.Bg = bg.Color; });
		}

		private void addTextStyle(string prompt, RssTextStyleRecord style)
		{
			// A text style adds three rows: the font, then the text colour and the background
			// colour.
			addFont(prompt + " font", style.Font);
			addColorPair(prompt, style.ColorPair);
		}
	}
}
