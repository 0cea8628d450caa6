/*
 * Serves as the news plug-in template: it opens news windows, saves and restores the template's
 * settings, offers startup options and defines the News toolbar. Setting NewsFilterList subscribes
 * to the list's change event and rebuilds the startup options, then raises
 * StartupOptionsChangedEvent. SetStartupOption records the chosen option, and NewForm reads it
 * later. A DJ NewsPlus or market-insight option posts creation of that window to the GUI queue.
 * Any other option opens a NewsWindow filtered by the named filter. The toolbar methods map each
 * item name to a control and to a controller.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Serialization;

using UtilityLibrary.WinControls;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility.News;

using LorleZo;

using AvalancheResources;

namespace Avalanche.Application.News
{
	[DalleZo.Avalanche.PlugIn.Order(50)]
	public class NewsTemplate : FormTemplate, IStartupOptionSource
	{
		/// <summary>
		/// Shared instance; CreateToolbarItem reads KeywordHistory from this instance rather than
		/// from the template it is called on.
		/// </summary>
		public static readonly NewsTemplate Instance = new NewsTemplate();

		/// <summary>
		/// These service texts are both the startup option labels and the exact, case-sensitive
		/// keys that NewForm compares against, so a label change must keep both uses in step.
		/// </summary>
		const string CATDJNEWSPLUS = "DJ NewsPlus";
		const string CATDJNEWSPLUSGLOBAL = "DJ NewsPlus Global";
		const string CATDJNEWSPLUSENERGY = "DJ NewsPlus Energy";
        /// <summary>
        /// Market-insight service labels; recreateStartupOptions adds them only as a group of
        /// three.
        /// </summary>
        const string CATFRNEWSENERGY = "Energy Market Insight";
        const string CATFRNEWSAGRICULTURAL = "Agriculture Market Insight";
        const string CATFRNEWSMETALS = "Metals Market Insight";
		const string NEWS_TOOLBAR = "News";
		public const string KEYWORD_COMBO_BOX = "KeywordComboBox";
		public const string KEYWORD_GO_BUTTON = "KeywordGoButton";
		public const string NEWS_SERVICE_COMBO_BOX = "NewsServiceComboBox";
		/// <summary>
		/// The string value, not the member name, is the item key shared by DefinedToolbars,
		/// DefinedToolbarItemGroups, CreateToolbarItem and CreateToolbarItemController.
		/// </summary>
		public const string STORY_NUMBER_TEXT_BOX = "StoryNumberComboBox";
		public const string STORY_NUMBER_GO_BUTTON = "StoryNumberGoButton";
		public const string CUSTOM_SEARCH_BUTTON = "CustomSearchButton";
		public const string CLEAR_SEARCH_BUTTON = "ClearSearchButton";
		public const string CATEGORY_COMBO_BOX = "CategoryComboBox";
		public const string CATEGORY_GO_BUTTON = "CategoryGoButton";

		// Filter control.
		private NewsFilterList myNewsFilterList = null;

        // News Services
		// News Filters
        private SimpleStartupOption[] myStartupOptions;
		/// <summary>
		/// Null until SetStartupOption is called; while null, NewForm opens a plain NewsWindow and
		/// GetInitialOptionFilter uses the default option.
		/// </summary>
		private IStartupOption myCurrentStartupOption;
		/// <summary>
		/// Same object on every rebuild, placed between the service entries and the filter entries;
		/// its text only selects a filter if a user filter is named "(Default)" in any letter case.
		/// </summary>
		private SimpleStartupOption myDefaultStartupOption = new SimpleStartupOption("(Default)", Shortcut.F4);

		// Keyword History
		public readonly StringHistory KeywordHistory = new StringHistory();

		/// <summary>
		/// Runs when Instance is first created.
		/// </summary>
		public NewsTemplate()
		{
			// Assigned through the property, not the field, so the change handler is subscribed
			// and myStartupOptions is built at once; otherwise GetStartupOptions would return null
			// until a list is set.
			NewsFilterList = new NewsFilterList();
		}

        /// <summary>
        /// Adds nothing to the base cleanup; the filter-list subscription is left in place.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
        
        #region MenuItemProperty
		public override string MenuItemText
		{
			get
			{
				return NEWS_TOOLBAR;
			}
		}

		public override Shortcut MenuItemDefaultShortcut
		{
			get
			{
				return Shortcut.None;
			}
		}

        public override System.Drawing.Icon Icon
        {
            get
            {
                return AvalancheResources.AvalancheIcons.PlugInIcons.News;
            }
        }

		#endregion

		/// <summary>
		/// Either hands window creation to another template and returns null, or returns a new
		/// NewsWindow. With no option chosen, only the NewsWindow path is taken.
		/// </summary>
		public override AvalancheForm NewForm(Kit kit)
		{
			if (myCurrentStartupOption != null)
			{
				EDJNewsType iNewsType;
				iNewsType = EDJNewsType.EDJNTNone;
				// The three tests are independent, but the labels differ, so at most one matches.
				if (myCurrentStartupOption.Text == CATDJNEWSPLUS)
				{
					iNewsType = EDJNewsType.EDJNTPlus;
				}
				if (myCurrentStartupOption.Text == CATDJNEWSPLUSGLOBAL)
				{
					iNewsType = EDJNewsType.EDJNTPlusGlobal;
				}
				if (myCurrentStartupOption.Text == CATDJNEWSPLUSENERGY)
				{
					iNewsType = EDJNewsType.EDJNTPlusEnergy;
				}

				// Posting defers creation to the message queue thread. Returning null tells the
				// caller no form was made here.
				if (iNewsType != EDJNewsType.EDJNTNone)
				{
					// Do this on the GUI thread.
					VoidFunctionInt dCreateWindow = new VoidFunctionInt(this.CreateNewDJPlusWindow);
					// The enum is cast to int because the delegate takes an int;
					// CreateNewDJPlusWindow casts it back.
					MessageQueuePoster.Post(dCreateWindow, (int)iNewsType);
				

					// The function has done the task, so don't return a form here.
					return null;
				}

                // Reached only when the option matched no DJ NewsPlus service.
                EFRNewsType eFRNewsType;
                eFRNewsType = EFRNewsType.EFRNTNone;
                if (myCurrentStartupOption.Text == CATFRNEWSENERGY)
                {
                    eFRNewsType = EFRNewsType.EFRNTEnergy;
                }
                if (myCurrentStartupOption.Text == CATFRNEWSAGRICULTURAL)
                {
                    eFRNewsType = EFRNewsType.EFRNTAgricultural;
                }
                if (myCurrentStartupOption.Text == CATFRNEWSMETALS)
                {
                    eFRNewsType = EFRNewsType.EFRNTMetals;
                }

                if (eFRNewsType != EFRNewsType.EFRNTNone)
                {
                    // Do this on the GUI thread.
                    VoidFunctionInt dCreateWindow = new VoidFunctionInt(this.CreateNewFRWindow);
                    MessageQueuePoster.Post(dCreateWindow, (int)eFRNewsType);


                    // The function has done the task, so don't return a form here.
                    return null;
                }
			}

			// Fallback for the default option, a filter name, or any unmatched text.
			// GetInitialOptionFilter returns null unless a filter name matches.
			NewsWindow oNewsWindow = new NewsWindow(kit, this, this.GetInitialOptionFilter());
			oNewsWindow.Icon = this.Icon;
			return oNewsWindow;
		}

        // This should be run on the same thread as NewsWindow to avoid any possible thread
        // locking conflicts.
        private void CreateNewDJPlusWindow(int iNewsType)
        {
            // Restores the enum value that NewForm cast to int for posting.
            EDJNewsType eNewsType = (EDJNewsType)iNewsType;

            DJNewsPlusTemplate.Instance.CreateNewFormFromType(eNewsType);
        }

        // This should be run on the same thread as NewsWindow to avoid any possible thread
        // locking conflicts.
        private void CreateNewFRWindow(int iNewsType)
        {
            // Same round trip as the DJ path, but for the market-insight enum.
            EFRNewsType eNewsType = (EFRNewsType)iNewsType;

            FRNewsTemplate.Instance.CreateNewFormFromType(eNewsType);
        }
        
        #region Aggregation

        /// <summary>
        /// The cast throws InvalidCastException if the stream holds a form of another type.
        /// </summary>
        public override AvalancheForm DeserializeForm(IFormatter formatter, System.IO.Stream stream)
		{
			// Template and Icon are assigned after deserializing so the restored window points at
			// this template and its icon.
			NewsWindow oForm = (NewsWindow)formatter.Deserialize(stream);
			oForm.Template = this;
			oForm.Icon = this.Icon;
			return oForm;
		}

		public override void SerializeForm(IFormatter formatter, System.IO.Stream stream, AvalancheForm form)
		{
			// Writes the form object as given, with no wrapper; DeserializeForm reads it back
			// directly.
			formatter.Serialize(stream, form);
		}

		/// <summary>
		/// Displays a news story in its own window. Mainly intended for use from the command line.
		/// </summary>
		/// <param name="story"></param>
		public void DisplayNewsStory(NewsStory story)
		{
			// Opens a body window with fresh default properties and an empty string array.
			NewsBodyWindow.DisplayNewsBodyFor(null, story, new NewsPropertiesExt(), new string[0]);
		}

		#endregion

		#region Template Data

		/// <summary>
		/// Writes one NamedValues bag; DeserializeTemplateData reads back the same three keys.
		/// </summary>
		public override void SerializeTemplateData(IFormatter formatter, System.IO.Stream stream)
		{  
            NamedValues oData = new NamedValues("NewsTemplateData");

            oData["FilterList"] = NewsFilterList;
            oData["SearchByStoryNumberParams"] = SearchByStoryNumberDialog.GetSearchParams();
            // Saves the full history array, so it can be restored exactly.
            oData["KeywordHistory"] = KeywordHistory.CompleteHistory;

			formatter.Serialize(stream, oData);
		}

		public override void DeserializeTemplateData(IFormatter formatter, System.IO.Stream stream)
		{
			// Accepts two stored shapes: a bare NewsFilterList or a NamedValues bag. Any other
			// object changes nothing.
			object oTemplateData = formatter.Deserialize(stream);

			#region Old Format
			// Bare list format: keyword history is left as it is, and story-number search
			// parameters go back to their defaults.
			if (oTemplateData is NewsFilterList)
			{
				NewsFilterList = oTemplateData as NewsFilterList;

				// These changes should be propagated...
				SearchByStoryNumberDialog.SetDefaultSearchParams();
			}
			#endregion
			#region Version 3 Format
			else if (oTemplateData is NamedValues)
			{
			    NamedValues oData = (NamedValues)oTemplateData;
			    // Assigning through the property rebuilds the startup options and raises
			    // StartupOptionsChangedEvent.
			    NewsFilterList = (NewsFilterList)oData["FilterList"];
			                        
			    // The "as" cast passes null to SetSearchParams when the entry is not a
			    // NamedValues.
			    NamedValues oSearchParams = oData["SearchByStoryNumberParams"] as NamedValues;
			    SearchByStoryNumberDialog.SetSearchParams(oSearchParams);

			    // SafeGet is given an empty array as the fallback value for the history.
			    KeywordHistory.CompleteHistory = (string[])oData.SafeGet("KeywordHistory", new string[0]);
			}
			#endregion
		}

		/// <summary>
		/// Reset the template data, as used when resetting the UI to its factory default.
		/// </summary>
		public override void ResetTemplateData()
		{
			// Replacing the list through the property rebuilds the options and notifies listeners;
			// KeywordHistory is not cleared here.
			NewsFilterList = new NewsFilterList();

			// These changes should be propagated...
			SearchByStoryNumberDialog.SetDefaultSearchParams();
		}

		#endregion

		#region News Filter Changes

		/// <summary>
		/// The single entry point for swapping filter lists, used by the constructor,
		/// deserialization and reset.
		/// </summary>
		public NewsFilterList NewsFilterList
		{
			get { return myNewsFilterList; }
			set 
			{
				// Unsubscribes from the old list so its later edits no longer trigger rebuilds on
				// this template.
				if (myNewsFilterList != null)
				{
					myNewsFilterList.NewsFilterListChangedEvent -= new NewsFilterListChanged(this.OnNewsFilterListChanged);
				}
				myNewsFilterList = value;
				if (myNewsFilterList != null)
				{
					myNewsFilterList.NewsFilterListChangedEvent += new NewsFilterListChanged(this.OnNewsFilterListChanged);
				}

				// Called directly so the options are rebuilt and listeners notified on every
				// assignment, including a null list.
				this.OnNewsFilterListChanged(myNewsFilterList);
			}
		}

		/// <summary>
		/// Builds the array in this order: enabled DJ services, "-", market-insight services, "-",
		/// the default option, then filter names. For example, two DJ services, market insight and
		/// three filters give eleven entries: DJ1, DJ2, -, Energy, Agriculture, Metals, -,
		/// (Default), F1, F2, F3.
		/// </summary>
		private void recreateStartupOptions()
		{
			#region startup options creation

			// Add the main categories (different news services).
			ArrayList arMain = new ArrayList();
			// Enablement flags are read on every rebuild, so the options show the enablement state
			// at the time of the last filter list change.
			if (EnablementsHandler.Instance.AllowDJNewsPlus)
			{
				arMain.Add(CATDJNEWSPLUS);
			}

			if (EnablementsHandler.Instance.AllowDJNewsPlusGlobal)
			{
				arMain.Add(CATDJNEWSPLUSGLOBAL);
			}

			if (EnablementsHandler.Instance.AllowDJNewsPlusEnergy)
			{
				arMain.Add(CATDJNEWSPLUSENERGY);
			}

            ArrayList arFR = new ArrayList();
            if (EnablementsHandler.Instance.AllowFRNews)
            {
                arFR.AddRange(new string[] { CATFRNEWSENERGY, CATFRNEWSAGRICULTURAL, CATFRNEWSMETALS });
            }

			// A null list or a null Filters array adds no filter entries.
			NewsFilterInfo[] filters = (NewsFilterList == null) ? null : NewsFilterList.Filters;
			ArrayList arFilterNames = new ArrayList();
			if (filters != null)
			{
				foreach (NewsFilterInfo filter in filters)
				{
					arFilterNames.Add(filter.Name);
				}
			}

			// Now add the option categories in order.
			int iMainCount = arMain.Count;
			int iFRCount = arFR.Count;
			// Each separator is counted only when its group is non-empty, and the final +1 is the
			// default option. With nothing enabled and no filters, the array holds just the
			// default option.
			myStartupOptions = new SimpleStartupOption[arMain.Count + ((iMainCount > 0)?(1):(0)) + arFR.Count + ((iFRCount > 0) ? (1) : (0)) + arFilterNames.Count + 1];
			for (int iMainIndex = 0; iMainIndex < arMain.Count; ++iMainIndex)
			{
				myStartupOptions[iMainIndex] = new SimpleStartupOption((string)arMain[iMainIndex]);
			}

			// Despite its name, iSeparatorIndex tracks the next free slot from here on.
			int iSeparatorIndex = iMainCount;
			if (iMainCount > 0)
			{
				myStartupOptions[iSeparatorIndex++] = new SimpleStartupOption("-");
			}

			for (int iFRIndex = 0; iFRIndex < arFR.Count; ++iFRIndex)
			{
				myStartupOptions[iSeparatorIndex + iFRIndex] = new SimpleStartupOption((string)arFR[iFRIndex]);
			}

			// Skips past the market-insight entries just written; it stays unchanged when there
			// are none.
			iSeparatorIndex = iSeparatorIndex + iFRCount;

			if (iFRCount > 0)
			{
				myStartupOptions[iSeparatorIndex++] = new SimpleStartupOption("-");
			}

			// Moves the index past the default option, so filters start right after it.
			myStartupOptions[iSeparatorIndex++] = myDefaultStartupOption;

			// Finally, add the filters.
			for (int iFilterIndex = 0; iFilterIndex < arFilterNames.Count; ++iFilterIndex)
			{
				// Filter order follows the order of NewsFilterList.Filters.
				myStartupOptions[iFilterIndex + iSeparatorIndex] = new SimpleStartupOption((string)arFilterNames[iFilterIndex]);
			}
		#endregion
		}

		#endregion

		#region IStartupOptionSource Members

		public IStartupOption GetDefaultStartupOption()
		{
			return myDefaultStartupOption;
		}

		/// <summary>
		/// Returns the stored array itself; each rebuild assigns a new array, leaving earlier
		/// returned arrays unchanged.
		/// </summary>
		public IStartupOption[] GetStartupOptions()
		{
			return myStartupOptions;
		}

		public event System.EventHandler StartupOptionsChangedEvent;

		/// <summary>
		/// Only records the choice; it takes effect the next time NewForm runs, and it is not
		/// validated against myStartupOptions.
		/// </summary>
		public void SetStartupOption(IStartupOption startupOption)
		{
			myCurrentStartupOption = startupOption;
		}

		/// <summary>
		/// Runs for list edits and for every NewsFilterList assignment.
		/// </summary>
		private void OnNewsFilterListChanged(NewsFilterList source)
		{
			this.recreateStartupOptions();

			// Notify anyone that cares.
			if (StartupOptionsChangedEvent != null)
			{
				// Raised with null event arguments.
				StartupOptionsChangedEvent(this, null);
			}
		}

		/// <summary>
		/// Returns the first filter whose name matches, ignoring case, so duplicate names resolve
		/// to the earlier entry. A null name or a missing list gives null.
		/// </summary>
		private NewsFilter GetFilterByName(string filterName)
		{
			if (filterName == null)
			{
				return null;
			}
			NewsFilterInfo[] filters = (NewsFilterList == null) ? null : NewsFilterList.Filters;
			if (filters != null)
			{
				foreach (NewsFilterInfo filter in filters)
				{
					// Name comparison should be case insensitive.
					if (filter.Name.ToUpper() == filterName.ToUpper())
					{
						return filter.Filter;
					}
				}
			}
			return null;
		}

		private NewsFilter GetInitialOptionFilter()
		{
			// Prefers the option from SetStartupOption and falls back to the default option.
			IStartupOption option = (myCurrentStartupOption != null)?(myCurrentStartupOption):(myDefaultStartupOption);
			if (option == null)
			{
				return null;
			}
			// Choosing filter "oil" matches a filter named "Oil" and returns it; "(Default)" gives
			// null unless some filter has that name.
			return this.GetFilterByName(option.Text);
		}
		#endregion

		#region Toolbar Implemenation

		/// <summary>
		/// Declares the News toolbar layout by item key; "Separator" entries stand between groups
		/// and have no CreateToolbarItem case.
		/// </summary>
		public override ToolbarInfo[] DefinedToolbars()
		{
			return new ToolbarInfo[]
				{ 
					new ToolbarInfo(NEWS_TOOLBAR, true, new string[] {
                        KEYWORD_COMBO_BOX,
                        KEYWORD_GO_BUTTON,
                        "Separator",
                        NEWS_SERVICE_COMBO_BOX,
                        STORY_NUMBER_TEXT_BOX,
                        STORY_NUMBER_GO_BUTTON,
                        "Separator",
                        CATEGORY_COMBO_BOX,
                        CATEGORY_GO_BUTTON,
                        "Separator",
                        CUSTOM_SEARCH_BUTTON,
                        CLEAR_SEARCH_BUTTON
                    })
				};
		}

		/// <summary>
		/// Lists every key used in DefinedToolbars except "Separator", with the display name and
		/// image for each.
		/// </summary>
		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			return new ToolbarItemGroupInfo[] 
				{
					new ToolbarItemGroupInfo(NEWS_TOOLBAR, "News toolbar items", true, new ToolbarItemInfo[]
						{
							new ToolbarItemInfo(KEYWORD_COMBO_BOX, "Keyword", AvalancheImages.ToolbarEditor.TextComboBox),
							new ToolbarItemInfo(KEYWORD_GO_BUTTON, "Keyword go button", AvalancheImages.NewsToolbar.Go),
							new ToolbarItemInfo(NEWS_SERVICE_COMBO_BOX, "News service", AvalancheImages.NewsToolbar.Service),
							new ToolbarItemInfo(STORY_NUMBER_TEXT_BOX, "Story number", AvalancheImages.NewsToolbar.Number),
							new ToolbarItemInfo(STORY_NUMBER_GO_BUTTON, "Story number go button", AvalancheImages.NewsToolbar.Go),
							new ToolbarItemInfo(CATEGORY_COMBO_BOX, "Category", AvalancheImages.NewsToolbar.Category),
							new ToolbarItemInfo(CATEGORY_GO_BUTTON, "Category go button", AvalancheImages.NewsToolbar.Go),
							new ToolbarItemInfo(CUSTOM_SEARCH_BUTTON, "Custom search", AvalancheImages.NewsToolbar.CustomSearch),
                            new ToolbarItemInfo(CLEAR_SEARCH_BUTTON, "Clear search", AvalancheImages.Delete)
						})
				};
		}

		/// <summary>
		/// Creates an instance of the toolbar item with the specified name.
		/// </summary>
		/// <remarks>
		/// This method simply creates an instance of the specified toolbar item, and 
		/// returns it. It does not perform any additional operations such as setting
		/// state, adding event handlers and so on.
		/// </remarks>
		/// <returns>The toolbar item (or table) created, which may be EMPTY if the specified name
		/// is not valid.</returns>
		public override ControlledToolbarItem CreateToolbarItem(string name)
		{
			// Any unknown name, including "Separator", returns ControlledToolbarItem.EMPTY rather
			// than null.
			switch (name)
			{
				case KEYWORD_COMBO_BOX:
				{	
					ToolbarTextComboBox keywordComboBox = ToolbarBuilder.CreateTextComboBox();

					// Attaches the shared keyword history to the combo box.
					keywordComboBox.StringHistory = NewsTemplate.Instance.KeywordHistory;
					// Typed keywords are forced to upper case.
					keywordComboBox.CharacterCasing = CharacterCasing.Upper;					
					keywordComboBox.Width = 160;
					keywordComboBox.DropDownStyle = ComboBoxStyle.DropDown;
					keywordComboBox.Sorted = false;
					keywordComboBox.Text = "<KEYWORD>";

					return new ControlledToolbarItem(keywordComboBox);
				}
				case KEYWORD_GO_BUTTON:
				{
					return ToolbarBuilder.CreateControlledPushButton
						(AvalancheImages.NewsToolbar.Go, null, "Search By Keyword(s)", 
							ToolbarItemDisplayStyle.ImageOnly);
				}
				case NEWS_SERVICE_COMBO_BOX:
				{
					ToolbarLabel serviceLabel = ToolbarBuilder.CreateLabel
						(AvalancheImages.NewsToolbar.Service, "Service:", "Service:", null, ToolbarItemDisplayStyle.ImageOnly);
	
					ToolbarTextComboBox serviceComboBox = ToolbarBuilder.CreateTextComboBox();
					// DropDownList limits the service choice to listed entries; Sorted orders them
					// alphabetically.
					serviceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
					serviceComboBox.Sorted = true;

					return new ControlledToolbarItem(serviceLabel, serviceComboBox);
				}
				case STORY_NUMBER_TEXT_BOX:
				{
					ToolbarLabel storyNumberLabel = ToolbarBuilder.CreateLabel
						(AvalancheImages.NewsToolbar.Number, "Story No:", "Story No:", null, ToolbarItemDisplayStyle.ImageOnly);
	
					ToolbarTextBox storyNumberTextBox = ToolbarBuilder.CreateTextBox();
					// Limits story number entry to six characters.
					storyNumberTextBox.TextBox.MaxLength = 6;
					storyNumberTextBox.OptimalWidth = 70;
					storyNumberTextBox.Text = "<STORY ID>";

					return new ControlledToolbarItem(storyNumberLabel, storyNumberTextBox);
				}
				case STORY_NUMBER_GO_BUTTON:
				{
					return ToolbarBuilder.CreateControlledPushButton
						(AvalancheImages.NewsToolbar.Go, null, "Search By Service And Story Number", 
						ToolbarItemDisplayStyle.ImageOnly);
				}
				case CATEGORY_COMBO_BOX:
				{
					ToolbarLabel categoryLabel = ToolbarBuilder.CreateLabel
						(AvalancheImages.NewsToolbar.Category, "Category:", "Category:", null, ToolbarItemDisplayStyle.ImageOnly);
	
					ToolbarComboTree categoryComboTree = ToolbarBuilder.CreateComboTree();
					// Initial text shown in the category combo tree.
					categoryComboTree.Text = "<DJ CODE>";

					return new ControlledToolbarItem(categoryLabel, categoryComboTree);
				}
				case CATEGORY_GO_BUTTON:
				{
					return ToolbarBuilder.CreateControlledPushButton
						(AvalancheImages.NewsToolbar.Go, null, "Search By Category", ToolbarItemDisplayStyle.ImageOnly);
				}
				case CUSTOM_SEARCH_BUTTON:
				{	
				    return ToolbarBuilder.CreateControlledPushButton
				        (AvalancheImages.NewsToolbar.CustomSearch, "Custom Search", 
				                "Custom Search", ToolbarItemDisplayStyle.ImageAndText);
				}
				case CLEAR_SEARCH_BUTTON:
				{
					return ToolbarBuilder.CreateControlledPushButton
						(AvalancheImages.Delete, "Clear Search", "Clear Search", ToolbarItemDisplayStyle.ImageAndText);
				}
				default:
				{
					return ControlledToolbarItem.EMPTY;
				}
			}
		}
	
		/// <summary>
		/// Creates an item controller for the specified toolbar item.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override IToolbarItemController CreateToolbarItemController(string name)
		{
			// Matches each item key to a controller for its control kind; unknown names return
			// null, unlike CreateToolbarItem, which returns EMPTY.
			switch(name)
			{
				case KEYWORD_COMBO_BOX:
				case NEWS_SERVICE_COMBO_BOX:
					// Both combo box keys use the text combo box controller, matching the
					// ToolbarTextComboBox each one creates.
					return new ToolbarTextComboBoxController(name);
				case STORY_NUMBER_TEXT_BOX:
					return new ToolbarTextBoxController(name);
				case CATEGORY_COMBO_BOX:
					return new ToolbarComboTreeController(name);
				case KEYWORD_GO_BUTTON:
				case STORY_NUMBER_GO_BUTTON:
				case CATEGORY_GO_BUTTON:
				case CUSTOM_SEARCH_BUTTON:
				case CLEAR_SEARCH_BUTTON:
					// All five push buttons share one controller type, told apart by name.
					return new ToolbarButtonController(name);
				default:
					return null;
			}
		}
		#endregion
	}
}
