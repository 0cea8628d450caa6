/*
 * Edits one tab's news display settings in a dialog laid out automatically from label and control
 * pairs. The constructor copies the headline list settings and the story window settings from the
 * given NewsPropertiesExt into the controls. getNewsProperties writes the controls back into that
 * same object and returns it, so nothing is copied. The caller reads UseAsDefaults to decide
 * whether the result also becomes the default for new tabs.
 */
using System;
using System.Windows.Forms;
using DalleZo.Utility.DynamicPropertyDialogs;
using DalleZo.Avalanche;
using UtilityLibrary.Old;

namespace Avalanche.Application.News
{
	/// <summary>
	/// The news display settings of one tab: headline list font, colours and highlighting, date
	/// and time formats, and the story window's look. The default check box also makes them the
	/// settings of the window's new tabs.
	/// </summary>
	public class ViewProperties : AutoLayoutDialog
	{
		/// <summary>
		/// The object the dialog both reads from and writes into.
		/// </summary>
		private NewsPropertiesExt myProperties;
		private FontPickerControl fpList = new FontPickerControl();
		private EnhancedColorPicker cpText = new EnhancedColorPicker(), cpBackground = new EnhancedColorPicker();
		private CheckBox chkHotNews = new CheckBox(), chkStandalone = new CheckBox(), chkLocalTime = new CheckBox(), chkReuse = new CheckBox();
		private EnhancedColorPicker cpHotText = new EnhancedColorPicker(), cpHotBackground = new EnhancedColorPicker();
		private EnhancedColorPicker cpStandaloneText = new EnhancedColorPicker(), cpStandaloneBackground = new EnhancedColorPicker();
		private TextBox txtDateFormat = new TextBox(), txtTimeFormat = new TextBox();
		private FontPickerControl fpHeadline = new FontPickerControl(), fpStory = new FontPickerControl();
		private EnhancedColorPicker cpHeadlineText = new EnhancedColorPicker(), cpHeadlineBackground = new EnhancedColorPicker();
		private EnhancedColorPicker cpStoryText = new EnhancedColorPicker(), cpStoryBackground = new EnhancedColorPicker();

		public ViewProperties(NewsPropertiesExt properties)
		{
			myProperties = properties;
			Caption = "News Display Settings";
			UseDefaultCheckbox("Use these settings for new tabs");

			NewsTableProperties2 table = properties.TableProperties;
			fpList.SelectedFont = table.Font;
			cpText.Color = table.Foreground;
			cpBackground.Color = table.Background;
			chkHotNews.Checked = table.HighlightHotNews;
			cpHotText.Color = table.HotNewsForeground;
			cpHotBackground.Color = table.HotNewsBackground;
			chkStandalone.Checked = table.HighlightStandaloneNews;
			cpStandaloneText.Color = table.StandaloneNewsForeground;
			cpStandaloneBackground.Color = table.StandaloneNewsBackground;
			txtDateFormat.Text = table.DateFormat;
			txtTimeFormat.Text = table.TimeFormat;
			chkLocalTime.Checked = table.IsLocalTime;

			NewsStoryWindowProperties story = properties.NewsStoryWindowProperties;
			fpHeadline.SelectedFont = story.HeadlineFont;
			cpHeadlineText.Color = story.HeadlineForeground;
			cpHeadlineBackground.Color = story.HeadlineBackground;
			fpStory.SelectedFont = story.StoryFont;
			cpStoryText.Color = story.StoryForeground;
			cpStoryBackground.Color = story.StoryBackground;
			chkReuse.Checked = story.ReuseNewsStoryWindow;

			// The two arrays are paired by position, 21 entries each, so their length and order
			// must change together. The null entries, "Headlines" and "Story window", have no
			// control.
			SetControls(
				new string[] { "Headlines", "Font", "Text", "Background", "Highlight hot news", "Hot news text", "Hot news background",
					"Highlight standalone news", "Standalone news text", "Standalone news background", "Date format", "Time format",
					"Show local time", "Story window", "Headline font", "Headline text", "Headline background", "Story font",
					"Story text", "Story background", "Reuse story window" },
				new Control[] { null, fpList, cpText, cpBackground, chkHotNews, cpHotText, cpHotBackground, chkStandalone,
					cpStandaloneText, cpStandaloneBackground, txtDateFormat, txtTimeFormat, chkLocalTime, null, fpHeadline,
					cpHeadlineText, cpHeadlineBackground, fpStory, cpStoryText, cpStoryBackground, chkReuse });
		}

		/// <summary>
		/// True when the settings are also to be used for new tabs.
		/// </summary>
		public bool UseAsDefaults
		{
			get { return DefaultChecked; }
		}

		/// <summary>
		/// The properties handed in, with the dialog's edits written into them.
		/// </summary>
		public NewsPropertiesExt getNewsProperties()
		{
			NewsTableProperties2 table = myProperties.TableProperties;
			if (fpList.SelectedFont != null)
				table.Font = fpList.SelectedFont;
			table.Foreground = cpText.Color;
			table.Background = cpBackground.Color;
			table.HighlightHotNews = chkHotNews.Checked;
			table.HotNewsForeground = cpHotText.Color;
			table.HotNewsBackground = cpHotBackground.Color;
			table.HighlightStandaloneNews = chkStandalone.Checked;
			table.StandaloneNewsForeground = cpStandaloneText.Color;
			table.StandaloneNewsBackground = cpStandaloneBackground.Color;
			table.DateFormat = txtDateFormat.Text;
			table.TimeFormat = txtTimeFormat.Text;
			table.IsLocalTime = chkLocalTime.Checked;

			NewsStoryWindowProperties story = myProperties.NewsStoryWindowProperties;
			if (fpHeadline.SelectedFont != null)
				story.HeadlineFont = fpHeadline.SelectedFont;
			story.HeadlineForeground = cpHeadlineText.Color;
			story.HeadlineBackground = cpHeadlineBackground.Color;
			if (fpStory.SelectedFont != null)
				story.StoryFont = fpStory.SelectedFont;
			story.StoryForeground = cpStoryText.Color;
			story.StoryBackground = cpStoryBackground.Color;
			story.ReuseNewsStoryWindow = chkReuse.Checked;
			return myProperties;
		}
	}
}
