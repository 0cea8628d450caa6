/*
 * Drives a news toolbar: a keyword combo, a service combo paired with a story-number box, and a
 * category combo tree, each with a go button, plus custom-search and clear buttons. The
 * constructor wraps each control in a proxy and wires its events. The handlers read the controls
 * through the Keyword, Service, StoryNumber and Category properties and pass the request to the
 * NewsPanel assigned through the NewsPanel property. The handlers call that panel without a null
 * check, so it must be set before the user acts. Empty fields show placeholder strings; the
 * properties turn a placeholder into "" and "" back into a placeholder. Setting NewsServerInfo
 * fills the service and category lists once.
 */
using System;
using System.Collections.Generic;
using LorleZo;
using System.Windows.Forms;
using System.Xml;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility.News;
using Avalanche.Application;

namespace Avalanche.Application.News
{
	public class NewsToolbarEx
	{


        /// <summary>
        /// The service starts as its placeholder. That way, if no Service was set before the list
        /// is filled, FillServiceCombo selects the placeholder row.
        /// </summary>
        public NewsToolbarEx()
		{
            myCurrentService = SERVICE_INITIAL_STRING;
            myKeywordCombo = new ToolbarTextComboBoxProxy("KeywordComboBox");
            myKeywordGoButton = new ToolbarButtonProxy("KeywordGoButton");
            myServiceCombo = new ToolbarTextComboBoxProxy("NewsServiceComboBox");
            myStoryNumberTextBox = new ToolbarTextBoxProxy("StoryNumberComboBox");
            myStoryNumberGoButton = new ToolbarButtonProxy("StoryNumberGoButton");
            myCategoryComboTree = new ToolbarComboTreeProxy("CategoryComboBox");
            myCategoryGoButton = new ToolbarButtonProxy("CategoryGoButton");
            myCustomSearchButton = new ToolbarButtonProxy("CustomSearchButton");
            myClearSearchButton = new ToolbarButtonProxy("ClearSearchButton");
            // Collects all nine proxies, in this order, for the Proxies property.
            myProxies = new IToolbarItemProxy[] {myKeywordCombo , myKeywordGoButton , myServiceCombo , myStoryNumberTextBox , myStoryNumberGoButton , myCategoryComboTree , myCategoryGoButton , myCustomSearchButton , myClearSearchButton};

			myKeywordCombo.EnterKeyPressed += new EventHandler(OnKeywordCombo_EnterKeyPressed);
			myKeywordCombo.TextChanged += new EventHandler(OnKeywordCombo_TextChanged);
			myKeywordCombo.SelectionChangeCommitted += new EventHandler(OnKeywordCombo_SelectionChangeCommitted);
			myKeywordCombo.Click +=new EventHandler(OnKeywordCombo_Click);
			myKeywordGoButton.Click += new EventHandler(OnKeywordGoButton_Click);

			myServiceCombo.SelectedIndexChanged +=new EventHandler(OnServiceCombo_SelectedIndexChanged);

			myStoryNumberTextBox.TextBoxKeyPress +=new KeyPressEventHandler(OnStoryNumberTextBox_KeyPress);
			myStoryNumberTextBox.TextBoxTextChanged +=new EventHandler(OnStoryNumberTextBox_TextChanged);
			myStoryNumberTextBox.TextBoxClick +=new EventHandler(OnStoryNumberTextBox_Click);
			myStoryNumberGoButton.Click +=new EventHandler(OnStoryNumberButtonClick);
			// The story and category go buttons start disabled and are enabled only by the text
			// and selection handlers below. The keyword go button is left enabled here.
			myStoryNumberGoButton.Enabled = false;


			myCategoryComboTree.TextChanged +=new EventHandler(OnCategoryTextBox_TextChanged);
			myCategoryComboTree.TextBoxClick +=new EventHandler(OnCategoryTextBox_Click);
			myCategoryComboTree.EnterKeyPressed +=new EventHandler(OnCategoryTextBox_EnterKeyPressed);
			myCategoryGoButton.Click +=new EventHandler(OnCategoryGoButton_Click);
			myCategoryGoButton.Enabled = false;

			myCustomSearchButton.Click +=new EventHandler(OnCustomSearch);
			myClearSearchButton.Click +=new EventHandler(OnAllNews);
		}

        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public IToolbarItemProxy[] Proxies
        {
            get { return myProxies; }
        }

        public NewsPanel NewsPanel
		{
			get { return myNewsPanel; }
			set { myNewsPanel = value; }
		}

		public NewsServerInfo NewsServerInfo
		{
			get { return myNewsServerInfo; }
			set
			{
                myNewsServerInfo = value;

                // The lists are filled only while they are empty, so assigning NewsServerInfo
                // again neither duplicates nor refreshes them.
                if (myServiceCombo.Items.Count == 0)
                {
                    FillServiceCombo();
                }

                if (myCategoryComboTree.Nodes != null && myCategoryComboTree.Nodes.Count == 0)
                {
                    FillCategoryCombo();
                }
			}
		}

        public string Keyword
        {
            get 
            {
                // A combo that still shows the placeholder reads as no keyword.
                return (myKeywordCombo.Text == KEYWORD_INITIAL_STRING) ? "" : myKeywordCombo.Text; 
            }

            set 
			{
				// "" restores the placeholder. A value equal to the placeholder leaves the text
				// untouched. Any other value is shown in upper case, so "oil" becomes "OIL".
				if(value == "")
				{
					myKeywordCombo.Text = KEYWORD_INITIAL_STRING;
				}
				else if(value != KEYWORD_INITIAL_STRING)
				{
					myKeywordCombo.Text = value.ToUpper();
				}
			}
        }

		/// <summary>
		/// Adds the typed keyword as a combo item, as history, unless it is the placeholder, is
		/// empty, or already matches an item exactly.
		/// </summary>
		public void UpdateKeyword()
		{
			if(myKeywordCombo.Text != KEYWORD_INITIAL_STRING && myKeywordCombo.Text.Length != 0 && myKeywordCombo.FindStringExact(myKeywordCombo.Text) < 0)
			{
				myKeywordCombo.Items_Add(myKeywordCombo.Text);
			}
		}

        public string Service
        {
            get 
            {
                // No selection and the placeholder row both read as "".
                string targetService = (myServiceCombo.SelectedItem == null) ? "" : myServiceCombo.SelectedItem.ToString();
                return (targetService == SERVICE_INITIAL_STRING) ? "" : targetService; 
            }

            set 
			{
				// "" maps to the placeholder. The selection is applied only once the list has
				// items, and myCurrentService keeps the value so that FillServiceCombo can select
				// it later.
				if(value == "") value = SERVICE_INITIAL_STRING;

				if(myServiceCombo.Items.Count > 0)
				{
					myServiceCombo.SelectedItem = value;
				}
				myCurrentService = value;
			}
        }

		public UInt32 StoryNumber
		{
			// Empty text reads as 0; anything else is parsed as an unsigned 32-bit number.
			get { return myStoryNumberTextBox.Text == "" ? 0 : UInt32.Parse(myStoryNumberTextBox.Text); }
			set
			{
				// Zero shows the placeholder instead of a number.
				if(value == 0)
				{
					if(myStoryNumberTextBox.Text != STORY_NUMBER_INITIAL_STRING)
					{
						myStoryNumberTextBox.Text = STORY_NUMBER_INITIAL_STRING;
					}
				}
				else
				{
					myStoryNumberTextBox.Text = value.ToString();
				}
			}
		}

		/// <summary>
		/// The placeholders are compared by exact string equality throughout.
		/// </summary>
		public const string KEYWORD_INITIAL_STRING = "<KEYWORD>";
		private const string SERVICE_INITIAL_STRING = "<SVC>";
		public const string STORY_NUMBER_INITIAL_STRING = "<STORY ID>";
		public const string CATEGORY_INITIAL_STRING = "<DJ CODE>";

		/// <summary>
		/// The setter shows the placeholder for "". The getter returns "" for a placeholder or
		/// blank text, a "&lt;root&gt;@ code code" list when a root node is chosen, and otherwise
		/// the typed code, with the matching title appended when one is found.
		/// </summary>
		public string Category
		{
			set
			{
				if(value == "")
				{
					myCategoryComboTree.Text = CATEGORY_INITIAL_STRING;
				}
				else
				{
					myCategoryComboTree.Text = value;
				}
			}
			get
			{
				if(myCategoryComboTree.Text != CATEGORY_INITIAL_STRING && myCategoryComboTree.Text.Trim().Length > 0)
				{
                    // Strip out the title description from the code that user has selected from the drop down
                    // For example, given the category code "WORLD news [World News]", this extracts "WORLD news"
                    string fullCategoryName = myCategoryComboTree.Text.Trim();
                    // Only a "[" after the first character starts the description suffix; one at
                    // position 0 is kept.
                    if (fullCategoryName.IndexOf("[") > 0)
                    {
                        fullCategoryName = fullCategoryName.Substring(0, fullCategoryName.IndexOf("[")).Trim();
                    }

                    // The first time a category is set, myCategoryComboTree.Text is replaced in its entirely with the category code,
                    // so on the first run through we are done.  However, if the user changes the contents of the category combo,
                    // the below will determine whether or not there is an exact match to a code.  
                    if (myCategoryComboTree.SelectedNode != null && "<" + myCategoryComboTree.SelectedNode.Text.ToLowerInvariant() + ">" == fullCategoryName.ToLowerInvariant())
                    {
                        // The selected node is a root node, so the category to request is the set of its children
                        if (myCategoryComboTree.SelectedNode.Nodes != null && myCategoryComboTree.SelectedNode.Nodes.Count > 0)
                        {
                            // For example, a selected root titled "Markets" whose children have
                            // Names "a" and "b" yields "<Markets>@ a b". The child Names hold the
                            // category codes set by FillCategoryCombo.
                            string root = "<" + myCategoryComboTree.SelectedNode.Text + ">@";
                            foreach (TreeNode childNode in myCategoryComboTree.SelectedNode.Nodes)
                            {
                                root += (root == "" ? "" : " ") + childNode.Name;
                            }
                            return root;
                        }
                        else
                        {
                            // Is a root node, but has no children (odd situation)
                            return "";
                        }
                    }
                    else
                    {
                        // The currently selected node is a category code, so check to see if there is an exact match to a code

                        // Change commas in the category combo to spaces, for cases where the user enters multiple categories
                        fullCategoryName = fullCategoryName.Replace(",", " ").Trim().ToLowerInvariant();

                        // Add the category description
                        bool foundAMatch = false;
                        // Codes are matched by node Name against the lower-cased text, so only
                        // codes stored in lower case can match. Text holding several codes, like
                        // "a, b", becomes "a  b" and matches no single node, so it is returned as
                        // typed.
                        foreach (TreeNode root in myCategoryComboTree.Nodes)
                        {
                            if (root.Nodes != null && root.Nodes.Count > 0)
                            {
                                foreach (TreeNode categoryNode in root.Nodes)
                                {
                                    if (categoryNode.Name == fullCategoryName)
                                    {
                                        foundAMatch = true;
                                        // For example, "abc" matching a node titled "Alpha" gives
                                        // "abc [Alpha]", the same form that the "[" stripping
                                        // above removes again.
                                        fullCategoryName += " [" + categoryNode.Text + "]";
                                        break;
                                    }
                                }
                            }
                            // The first matching code ends both loops.
                            if (foundAMatch)
                            {
                                break;
                            }
                        }

                        // If no match was found, just search on the user-provided value
                        return fullCategoryName;
                    }
				}
				else
				{
					return "";
				}
			}
		}

		#region EventHandlers
		
		/// <summary>
		/// The story go button needs a real service and a story box holding something other than
		/// the placeholder. This handler and the story text handler check the same pair of
		/// conditions from either side.
		/// </summary>
		private void OnServiceCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			// See if we should enable the StoryLoad button
			if((string) myServiceCombo.SelectedItem == SERVICE_INITIAL_STRING || (string) myServiceCombo.SelectedItem == "")
			{
				myStoryNumberGoButton.Enabled = false;
			}
			else
			{
				myStoryNumberGoButton.Enabled = myStoryNumberTextBox.Text.Length > 0 && myStoryNumberTextBox.Text != STORY_NUMBER_INITIAL_STRING;
			}
		}

		private void FillServiceCombo()
		{
			// Service names from the server info come first. The placeholder is then inserted at
			// index 0, and the remembered service is selected.
			myServiceCombo.Items_AddRange(DalleZo.Avalanche.Utility.News.NewsHelpers.GetNewsServiceNames(myNewsServerInfo));
			myServiceCombo.Items_Insert(0, SERVICE_INITIAL_STRING);
			myServiceCombo.SelectedItem = myCurrentService;
            myServiceCombo.FitOptimalSize();
		}

        private void FillCategoryCombo()
        {
            List<TreeNode> nodesToAdd = new List<TreeNode>();
            // The first value of the category attribute must be an XmlDocument whose first child
            // is "categories". Each child of that element becomes a root node taken from its
            // "title" attribute, and each grandchild becomes a leaf with its "title" as text and
            // its "code" as Name. Otherwise the method returns and leaves the tree as it was.
            if (myNewsServerInfo[StandardNewsAttributes.CATEGORY_XML].Length == 0) return;
            XmlDocument categoryXml = myNewsServerInfo[StandardNewsAttributes.CATEGORY_XML][0] as XmlDocument;
            if (categoryXml == null) return;
            XmlNode categoriesNode = categoryXml.FirstChild;
            if (categoriesNode.Name != "categories") return;
            foreach (XmlNode root in categoriesNode.ChildNodes)
            {
                TreeNode newRootNode = new TreeNode(root.Attributes["title"].Value);
                foreach (XmlNode category in root.ChildNodes)
                {
                    TreeNode newNode = new TreeNode(category.Attributes["title"].Value);
                    newNode.Name = category.Attributes["code"].Value;
                    newRootNode.Nodes.Add(newNode);
                }
                nodesToAdd.Add(newRootNode);
            }
            // The whole tree is assigned in one step, after it is built.
            myCategoryComboTree.Nodes = nodesToAdd;
            myCategoryComboTree.FitOptimalSize();
        }



		/// <summary>
		/// Clicking clears the placeholder, so the user types into an empty box.
		/// </summary>
		private void OnStoryNumberTextBox_Click(object sender, EventArgs e)
		{
			if(myStoryNumberTextBox.Text == STORY_NUMBER_INITIAL_STRING)
			{
				myStoryNumberTextBox.Text = "";
			}
		}

		private void OnStoryNumberTextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Only digits and backspace (character 8) reach the box; every other key, Enter
			// included, is swallowed.
			if(!Char.IsDigit(e.KeyChar) && e.KeyChar != 8)
			{
				e.Handled = true;
            }
            
            if (e.KeyChar == '\r')
            {
                // if a key is pressed, never allow VK_RETURN to be triggered in a textbox (produces "ding")
                e.Handled = true;
                UInt32 storyNumber;
                // Enter submits only when the text parses as a nonzero UInt32 and a real service
                // is selected. Otherwise nothing happens.
                if (!UInt32.TryParse(myStoryNumberTextBox.Text, out storyNumber) || storyNumber <= 0 || Service == "")
                {
                    return;
                }
                myNewsPanel.OnNewServiceAndStoryNumber(Service, storyNumber);
            }
		}

		private void OnCategoryGoButton_Click(object sender, EventArgs e)
		{
			// Sends the resolved Category and then moves focus to the panel with Select.
			myNewsPanel.OnNewCategory(Category);
			myNewsPanel.Select();
		}

		private void OnCategoryTextBox_Click(object sender, EventArgs e)
		{
			if(myCategoryComboTree.Text == CATEGORY_INITIAL_STRING)
			{
				myCategoryComboTree.Text = "";
			}
        }

		private void OnCategoryTextBox_TextChanged(object sender, EventArgs e)
		{
			// The go button is enabled for any non-blank text other than the placeholder.
			myCategoryGoButton.Enabled = (myCategoryComboTree.Text != CATEGORY_INITIAL_STRING && myCategoryComboTree.Text.Trim() != "");
		}

		private void OnCategoryTextBox_EnterKeyPressed(object sender, EventArgs e)
		{
			// A blank or placeholder category is ignored. Category is computed again for the call
			// below.
			if(Category == "")
			{
				return;
			}
			myNewsPanel.OnNewCategory(Category);
		}

		private void OnKeywordCombo_Click(object sender, EventArgs e)
		{
			if(myKeywordCombo.Text == KEYWORD_INITIAL_STRING)
			{
				myKeywordCombo.Text = "";
			}
		}

		private void OnKeywordCombo_TextChanged(object sender, EventArgs e)
		{
			// Empty text also enables the button; Keyword then reads as "".
			myKeywordGoButton.Enabled = myKeywordCombo.Text != KEYWORD_INITIAL_STRING;
		}

		private void OnKeywordCombo_EnterKeyPressed(object sender, EventArgs e)
		{
			// The sending control is passed along with the keyword.
			myNewsPanel.OnNewKeyword(sender as Control, Keyword);
			myNewsPanel.Select();
		}
		private void OnKeywordCombo_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// The committed item is sent as it is, without the Keyword mapping or upper-casing.
			string selectedKeyword = myKeywordCombo.SelectedItem == null ? "" : myKeywordCombo.SelectedItem.ToString();
			myNewsPanel.OnNewKeyword(sender as Control, selectedKeyword);
		}
		private void OnKeywordGoButton_Click(object sender, EventArgs e)
		{
			myNewsPanel.OnNewKeyword(sender as Control, Keyword);
			myNewsPanel.Select();
		}

		/// <summary>
		/// When no service item is selected, the cast gives null, which differs from both "" and
		/// the placeholder, so only the story text decides the result.
		/// </summary>
		private void OnStoryNumberTextBox_TextChanged(object sender, EventArgs e)
		{
			// Like the service handler above, this condition excludes the placeholder text.
			myStoryNumberGoButton.Enabled = myStoryNumberTextBox.Text.Length > 0 &&
				myStoryNumberTextBox.Text != STORY_NUMBER_INITIAL_STRING &&
				(string) myServiceCombo.SelectedItem != "" &&
				(string) myServiceCombo.SelectedItem != SERVICE_INITIAL_STRING;
        }

		private void OnStoryNumberButtonClick(object sender, EventArgs e)
		{
			// Uses Focus here, while the keyword and category buttons use Select.
			myNewsPanel.OnNewServiceAndStoryNumber(Service, StoryNumber);
			myNewsPanel.Focus();
		}

		private void OnCustomSearch(object sender, EventArgs e)
		{
			// Forwards the click to the panel with no toolbar state.
			myNewsPanel.OnCustomSearch();
		}

		private void OnAllNews(object sender, EventArgs e)
		{
			// The clear button asks the panel for all news and leaves the toolbar fields as they
			// are.
			myNewsPanel.OnAllNews();
		}
        
		#endregion

        #region Data members

        /// <summary>
        /// The proxies are created once in the constructor and never replaced.
        /// </summary>
        private ToolbarTextComboBoxProxy myKeywordCombo;
        private ToolbarButtonProxy myKeywordGoButton;
        private ToolbarTextComboBoxProxy myServiceCombo;
        private ToolbarTextBoxProxy myStoryNumberTextBox;
        private ToolbarButtonProxy myStoryNumberGoButton;
        private ToolbarComboTreeProxy myCategoryComboTree;
        private ToolbarButtonProxy myCategoryGoButton;
        private ToolbarButtonProxy myCustomSearchButton;
        private ToolbarButtonProxy myClearSearchButton;
        private IToolbarItemProxy[] myProxies;

		/// <summary>
		/// Stays null until the NewsPanel property is set.
		/// </summary>
		NewsPanel myNewsPanel;

        NewsServerInfo myNewsServerInfo;

		/// <summary>
		/// The service to select once the service list is filled; it holds the placeholder when
		/// none is chosen.
		/// </summary>
		private string myCurrentService;
		#endregion

	}
}
