/*
 * Shows one news story in a form, with the headline in a custom-painted header strip and the body
 * in a NewsBodyControl. DisplayNewsBodyFor is the entry point. It brings forward a window already
 * showing the same story, or reuses a window with the same LinkGuid, or asks the form factory to
 * create one that OnNewBodyForm then fills with properties, keywords and story. SetStory
 * subscribes to the story's update event and raises its ref count, and Dispose undoes both. When
 * no body is available yet, a timer swaps status messages until OnNewsBodyUpdated supplies the
 * text. Serialization keeps only story, properties and keywords; the deserialization constructor
 * stashes them and OnDeserialization builds the controls before applying them. Printing pages
 * through the body lines, with the headline on the first page only.
 */
#region Using directives

using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using Avalanche;
using Avalanche.Application.News;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Utility;
using AvalancheResources;
using System.Threading;

#endregion

namespace Avalanche.Application.News
{
	#region NewsBodyWindow
	
	/// <summary>
	/// Every field is NonSerialized, so only the three entries written by GetObjectData survive
	/// serialization.
	/// </summary>
	[Serializable]
	public class NewsBodyWindow : AvalancheFormBase, ISerializable, IDeserializationCallback, IPrintable, IPrintableHeader
	{
		#region public void DisplayNewsBodyFor(...)

		/// <summary>
		/// The steps run in a fixed order: an exact story ID match wins over reuse, and reuse wins
		/// over creating a window. With a null parentForm the window list is empty, so a new window
		/// is always created.
		/// </summary>
		public static	void		DisplayNewsBodyFor(AvalancheForm parentForm, NewsStory story, 
			NewsPropertiesExt newsProperties, string[] keywords)
		{
			Param.Check(story != null);
			Param.Check(newsProperties != null);

			ArrayList windowsOnThePage = GetOpenWindowsOnTheCurrentPage(parentForm);

			// Is the message already displayed on the current page
			foreach (NewsBodyWindow window in windowsOnThePage)
			{
				if (window.Story.ID.Equals(story.ID))
				{
					window.BringToFront();
					return;
				}
			}

			// Try to reuse existing Body window
			NewsBodyWindow windowToReuse = null;

			// Reuse is considered only when the option is on and at least one body window exists
			// on the page.
			if (windowsOnThePage.Count > 0 && newsProperties.NewsStoryWindowProperties.ReuseNewsStoryWindow)
			{
				foreach (NewsBodyWindow window in windowsOnThePage)
				{
					// The loop does not break, so when several windows share the LinkGuid, the
					// last one in FormSet order is reused.
					if (window.WindowProperties.LinkGuid == newsProperties.LinkGuid)
						windowToReuse = window;
				}
			}

			// With no reusable window, the factory creates a form from the NewsBodyTemplate
			// moniker, and OnNewBodyForm.Do fills it in.
			if (windowToReuse != null)
			{
				// A minimized window is restored before the new story is handed to it, so that the
				// story becomes visible.
				if (windowToReuse.WindowState == FormWindowState.Minimized)
					windowToReuse.WindowState = FormWindowState.Normal;
				
				AvalancheFormFactory.Instance.Change(windowToReuse, new OnNewsStoryChanged(story), "Display News Story");
				windowToReuse.BringToFront();
			}
			else
				// Create new Body window
				AvalancheFormFactory.Instance.Create(new NewsBodyTemplate().Moniker, 
					new OnNewBodyForm(story, newsProperties, keywords), "Display News Story");		
		}
        		
		
		#endregion

		#region private static ArrayList GetOpenWindowsOnTheCurrentPage(...)
		
		/// <summary>
		/// Returns the NewsBodyWindow instances among the forms of the parent of the form's own
		/// environment, one level up. The list is empty when parentForm is null, when the
		/// environment is not an AvalancheEnvironmentForms, or when it has no parent environment.
		/// </summary>
		private static	ArrayList	GetOpenWindowsOnTheCurrentPage(AvalancheForm parentForm)
		{
			ArrayList openWindows = new ArrayList();

			if (parentForm == null)
				return openWindows;

			AvalancheEnvironmentForms env = parentForm.AvalancheEnvironment as AvalancheEnvironmentForms;
			if (env != null)
				env = env.ParentEnvironment;
			if (env != null)
			{
				object[] forms = env.FormSet;
				foreach (object form in forms)
				{
					// Forms of any other type in FormSet are skipped.
					if (form is NewsBodyWindow)
						openWindows.Add(form);				
				}
			}
			return openWindows;
		}
		
		#endregion
		
		#region protected NewsBodyWindow( ... ) // constructor for deserialization
		
		/// <summary>
		/// Expects context.Context to be an IDictionary whose typeof(Kit) entry holds a NewsFacet.
		/// No controls exist yet, so values are only stashed here and applied in OnDeserialization.
		/// </summary>
		protected NewsBodyWindow(SerializationInfo info, StreamingContext context)
		{			
			IDictionary kitParameters = (IDictionary) context.Context;
			
			// Get facet (by Kit), store story for later usage.
			myFacet = (NewsFacet)kitParameters[typeof(Kit)];

			myTempStory	= (NewsStory)info.GetValue("story", typeof(NewsStory));
			// When reading the "propertiesext" entry throws, the "properties" entry is read
			// instead and wrapped in a NewsPropertiesExt.
			try
			{
				myTempProperties = (NewsPropertiesExt)info.GetValue("propertiesext", typeof(NewsPropertiesExt));
			}
			catch
			{
			   myTempProperties = new NewsPropertiesExt((NewsProperties)info.GetValue("properties", typeof(NewsProperties)));
			}
			// Keywords may be null; SetKeywords ignores null.
			myKeywords   = (string[])info.GetValue("keywords", typeof(string[]));
		}

		#endregion
		
		#region public void GetObjectData( ... )
		
		/// <summary>
		/// Writes the same three names the deserialization constructor reads. The properties come
		/// from WindowProperties, which is a snapshot of the current control colors, fonts and
		/// LinkGuid.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.Demand,SerializationFormatter=true)]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("story", Story);
			info.AddValue("propertiesext", WindowProperties);
			info.AddValue("keywords", myKeywords);
		}
		
		#endregion
		
        #region public void OnDeserialization(object sender)
        
        /// <summary>
        /// initWindow must run first because SetStory and SetProperties write into the header label
        /// and body control it creates.
        /// </summary>
        public void OnDeserialization(object sender)
        {			
			initWindow();			
			SetStory(myTempStory);
			SetProperties(myTempProperties);
			SetKeywords(myKeywords);
        }
		
		#endregion

		#region public NewsBodyWindow(Kit kit, FormTemplate template)
		
		/// <summary>
		/// Initializes a new instance of the NewsBodyWindow class.
		/// </summary>
		public	NewsBodyWindow(Kit kit, FormTemplate template)
		{
			// Get facet (by Kit), store story for later usage.
			myFacet = (NewsFacet)kit;
			
			// Store the form's template.
			myTemplate = template;
			
			// Only the controls are built here; story, properties and keywords arrive later
			// through OnNewBodyForm.Do.
			initWindow();
		}
		
		
		#endregion

		#region override public void DoDefaultInit()
		
		override public void DoDefaultInit()
		{
            // No default handling required when the body window is created.
            // This is important when SetCaption() is called prior to the form loading,
            // otherwise the Avalanche Environment manager will force a default
            // caption based on the next instrument to be displayed.
		}

		#endregion
        
		#region Event handlers
		
		private void OnMinimize(object sender,EventArgs e)
		{
			this.WindowState = FormWindowState.Minimized;
		}
		
		/// <summary>
		/// Maximizing changes the client width, so the header height is recomputed.
		/// </summary>
		private void OnMaximize(object sender,EventArgs e)
		{
			this.WindowState = FormWindowState.Maximized;
			FitStoryHeader();
		}

		/// <summary>
		/// Runs on every resize, because wrapped headline height depends on the width.
		/// </summary>
		private void OnWindowSizeChanged(object sender, EventArgs e)
		{
			FitStoryHeader();
		}

		/// <summary>
		/// Acts only while the facet reports Connecting; otherwise it returns and leaves the timer
		/// running. A 1000 ms timer, started while not connected, switches on its first Connecting
		/// tick to a 40000 ms wait and shows the wait message. On any other interval, the timer
		/// stops and the fail message appears if the body is still empty. For example, opened
		/// offline, the timer polls each second; once connecting, it waits 40 s and then reports
		/// failure if no body came.
		/// </summary>
		private void TimedEventHandler(object sender,EventArgs args)
		{
			if (myFacet.NewsConnectionStatus != EConnectionStatus.Connecting)
				return;
			myTimer.Stop();
			if (myTimer.Interval == 1000)
			{
				myTimer.Interval = 40000;
				myTimer.Start();
				myBodyControl.Text = myWaitMessage;
			}
			else if (myStory.Body == null || myStory.Body.Text.Length == 0)
				myBodyControl.Text = myFailMessage;
		}

		#endregion
		
		#region Private methods

		/// <summary>
		/// Lays out an 800x450 client area with a 70 px header on top and the body filling the
		/// remaining 380 px. The body is anchored on all sides so it tracks resizes.
		/// InitializeComponent runs before the controls are made because their ContextMenu
		/// assignments use menus it creates.
		/// </summary>
		private void initWindow()
		{
			// NewsBodyWindow
			ClientSize = new Size(800, 450);
			// KeyPreview lets OnKeyDown see Escape even while the body control has focus.
			this.KeyPreview = true;
			this.Name = "NewsBodyWindow";
			this.ShowInTaskbar = false;
			this.SuspendLayout();

			InitializeComponent();

			Rectangle area = new Rectangle(0, 0, 800, 450);

			//
			// myHeaderLabel
			//
			this.myHeaderLabel = new HeaderLabel();
			this.myHeaderLabel.Bounds = new System.Drawing.Rectangle(0, 0, area.Width, 70);
			this.myHeaderLabel.BackColor = System.Drawing.Color.LightCyan;
			this.myHeaderLabel.ForeColor = System.Drawing.Color.BlueViolet;
			this.myHeaderLabel.Font = new System.Drawing.Font("Verdana", 14F);
			this.myHeaderLabel.ContextMenu = myNewsHeaderContextMenu;
			this.Controls.Add(this.myHeaderLabel);

			//
			// myBodyControl
			//
			this.myBodyControl = new NewsBodyControl();
			this.myBodyControl.Bounds = new System.Drawing.Rectangle(area.X, area.Y + 70, area.Width, area.Height - 70);
			this.myBodyControl.BackColor = System.Drawing.Color.White;
			this.myBodyControl.ForeColor = System.Drawing.Color.Black;
			this.myBodyControl.Font = new System.Drawing.Font("Courier New", 10F);
			this.myBodyControl.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.myBodyControl.ContextMenu = myNewsBodyContextMenu;
			// Lets BeforeContextMenuPopup enable "Copy Selected Text" only when there is a
			// selection.
			this.myBodyControl.BeforeContextMenuPopup += new ContextMenuPopupDelegate(BeforeContextMenuPopup);
			this.myBodyControl.LinkClicked += new LinkClickedDelegate(OnBodyLinkClicked);
			this.Controls.Add(this.myBodyControl);
			
			this.Name = "NewsBodyWindow";

			this.KeyDown += new KeyEventHandler(OnKeyDown);
			this.SizeChanged += new EventHandler(OnWindowSizeChanged);

			this.StartPosition = FormStartPosition.Manual;
			this.BackColor = Color.White;

			this.ResumeLayout(true);
		}
		
		
		/// <summary>
		/// Gets or sets the displayed news story.
		/// </summary>
		public NewsStory Story
		{
			get { return myStory; }
			// Goes through SetStory, so setting the property also subscribes to updates,
			// increments the ref count and loads the body.
			set
			{
				SetStory(value);
			}
		}

		/// <summary>
		/// When disposing, stops and disposes the timer, removes the update handler and decrements
		/// the story ref count, balancing what SetStory added.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				GC.SuppressFinalize(this);

			if(disposing)
			{	
				if (myTimer != null)
				{
					myTimer.Stop();
					myTimer.Dispose();
				}

				if (myStory != null)
				{
					// Uses the stored delegate instance so the same subscription that SetStory
					// added is removed.
					myStory.newsStoryUpdatedEvent -= myNewsStoryUpdated;
					myStory.DecrementRefCount();
				}
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Builds the caption from service, story number and time; a story number of 0 is left out.
		/// For example, service "ABC", number 42 and time "10:15" give "&lt;company&gt; News:
		/// ABC 42     10:15 (GMT)". STORY_NUM is unboxed as ulong, so the field must hold a boxed
		/// ulong or the cast throws.
		/// </summary>
		private void SetStory(NewsStory story)
		{
			Param.Check(story != null);

			myStory = story;
			base.Caption = AvalancheResources.CompanyInfo.CompanyName + " News:     "
				+ myStory[StandardNewsFields.SERVICE] + " "
				+ ((ulong)myStory[StandardNewsFields.STORY_NUM] != 0 ? myStory[StandardNewsFields.STORY_NUM] : "") 
				+ "     " + myStory[StandardNewsFields.TIME] + " (GMT)";

			myHeaderLabel.Text = myStory[StandardNewsFields.HEADLINE].ToString();

			// The delegate is kept in a field so Dispose can unsubscribe exactly this instance.
			myNewsStoryUpdated = new NewsStoryUpdatedDelegate(OnNewsBodyUpdated);
			myStory.newsStoryUpdatedEvent += myNewsStoryUpdated;
			myStory.IncrementRefCount();

			// Body sources are tried in order: the story's own body, then the facet's lookup, then
			// a status message with the timer.
			if (myStory.Body != null)
				myBodyControl.Text = myStory.Body.Text;
			else
			{
				NewsBody body = myFacet.GetNewsBodyFor(myStory);
				if (body != null && body.Text.Length > 0)
					myBodyControl.Text = body.Text;
				else
				{
					// While connecting, the wait message is shown and the timer runs at 30000 ms.
					// Otherwise "Not Connected" is shown and the timer polls every 1000 ms.
					bool wait = myFacet.NewsConnectionStatus == EConnectionStatus.Connecting;
					myBodyControl.Text = wait ? myWaitMessage : myNotConnectedMessage;						
					// An existing timer is only stopped and restarted, so it keeps its current
					// interval.
					if (myTimer != null)
						myTimer.Stop();
					else
					{	
						myTimer	= new System.Windows.Forms.Timer();
						myTimer.Interval = wait ? 30000 : 1000;
						myTimer.Tick += new EventHandler(TimedEventHandler);	
					}
					myTimer.Start();
				}
			}
		}
		
		/// <summary>
		/// Each get builds a fresh object from the live control colors and fonts. LinkGuid is
		/// copied from myNewsProperties, so SetProperties must have run first.
		/// </summary>
		public NewsPropertiesExt WindowProperties
		{
			get
			{
				NewsPropertiesExt properties = new NewsPropertiesExt();
				properties.NewsStoryWindowProperties.StoryBackground = myBodyControl.BackColor;
				properties.NewsStoryWindowProperties.StoryForeground = myBodyControl.ForeColor;
				properties.NewsStoryWindowProperties.StoryFont = myBodyControl.Font;
				properties.NewsStoryWindowProperties.HeadlineBackground = myHeaderLabel.BackColor;
				properties.NewsStoryWindowProperties.HeadlineForeground = myHeaderLabel.ForeColor;
				properties.NewsStoryWindowProperties.HeadlineFont = myHeaderLabel.Font;
				properties.LinkGuid = myNewsProperties.LinkGuid;
				return properties;
			}
		}

		/// <summary>
		/// Keeps the reference, and the color and font menu handlers write user changes back into
		/// this same object.
		/// </summary>
		private void SetProperties(NewsPropertiesExt newsProperties)
		{
			Param.Check(newsProperties != null);
			myNewsProperties = newsProperties;

			myBodyControl.BackColor = myNewsProperties.NewsStoryWindowProperties.StoryBackground;
			myBodyControl.ForeColor = myNewsProperties.NewsStoryWindowProperties.StoryForeground;
			myBodyControl.Font = myNewsProperties.NewsStoryWindowProperties.StoryFont;
			myHeaderLabel.BackColor = myNewsProperties.NewsStoryWindowProperties.HeadlineBackground;
			myHeaderLabel.ForeColor = myNewsProperties.NewsStoryWindowProperties.HeadlineForeground;
			myHeaderLabel.Font = myNewsProperties.NewsStoryWindowProperties.HeadlineFont;
		}

		/// <summary>
		/// A null array leaves the previous keywords in place.
		/// </summary>
		private void SetKeywords(string[] keywords)
		{
			if (keywords != null)
			{
				myKeywords = keywords;
				myBodyControl.SetKeywords(keywords);
			}
        }
		
		/// <summary>
		/// Skipped while minimized or before the header has any width. The header height is the
		/// wrapped text height plus half a line. For example, text measuring 44 px with "H" at 22
		/// px gives 55, so the body starts at y=55 and gets the client height minus 55.
		/// </summary>
		private	void	FitStoryHeader()
		{
			if (this.WindowState == FormWindowState.Minimized)
				return;
			if (myHeaderLabel == null || myHeaderLabel.Width == 0)
				return;
			
			myHeaderLabel.Width = this.ClientSize.Width;
			// The Graphics object from CreateGraphics is released in the finally block even if
			// measuring throws.
			Graphics g = myHeaderLabel.CreateGraphics();
			try
			{							
				Size measuredSize = g.MeasureString(myHeaderLabel.Text, myHeaderLabel.Font, this.ClientSize.Width).ToSize();
				myHeaderLabel.Height = measuredSize.Height + g.MeasureString("H", myHeaderLabel.Font).ToSize().Height/2;
				myBodyControl.SetBounds(0, myHeaderLabel.Height, this.ClientRectangle.Width, this.ClientRectangle.Height - myHeaderLabel.Height);
			}
			finally
			{
				g.Dispose();
			}
		}
		
		/// <summary>
		/// Reads myStory rather than the source argument and does nothing while the body is still
		/// null. Once it arrives, the timer is stopped so no status message overwrites the text.
		/// Whitespace-only text is replaced by "Received an empty story".
		/// </summary>
		private void OnNewsBodyUpdated(NewsStory source, EventArgs args)
		{
			// Fill in the body
			if (myStory.Body != null)
			{
				if (myTimer != null)
					myTimer.Stop();
				string bodyText = myStory.Body.Text;
				if ( bodyText != null && bodyText.Trim().Length > 0 )
				{
					myBodyControl.Text = bodyText;
				}
				else
				{
					myBodyControl.Text = "Received an empty story";
				}
				myBodyControl.Focus();
			}
		}
		
		/// <summary>
		/// The browser is detached on hiding a visible window, and attached on showing when the
		/// window has a handle and an MDI parent.
		/// </summary>
		protected override void SetVisibleCore(bool becomeVisible)
		{
			// Hidden-to-hidden calls skip the browser handling; the base call always runs last.
			if (this.Visible || becomeVisible)
			{
				if (!becomeVisible)
				{
					// We're becoming invisible
					if (myBodyControl.IsBrowserAttached)
						this.myBodyControl.DetachBrowser();
				}
				else if (this.IsHandleCreated && this.MdiParent != null)
				{
					// We're becoming visible
					MakeBrowserVisible();
				}
			}

			base.SetVisibleCore (becomeVisible);
		}

		/// <summary>
		/// Attaches only if not already attached, so repeated show calls are harmless.
		/// </summary>
		private void MakeBrowserVisible()
		{
			if (!myBodyControl.IsBrowserAttached)
				myBodyControl.AttachBrowser();
		}
		
		#endregion 
		
		#region InitializeComponent
		
		/// <summary>
		/// Builds both context menus. The body menu holds color, font, copy, save and print items,
		/// followed by the form-level items from AvalancheFormMenuItems behind a separator when
		/// there are any, and then Close. The header menu follows the same pattern without the copy
		/// and save items. Handlers are wired after the items are placed, which works because the
		/// menus hold references.
		/// </summary>
		private void InitializeComponent()
		{
			this.myNewsBodyContextMenu = new ContextMenu();
			this.myBackgroundMenuItem = new MenuItem();
			this.myForegroundMenuItem = new MenuItem();
			this.myFontMenuItem = new MenuItem();
			this.myCopyMenuItem = new MenuItem();
			this.myPrintMenuItem = new MenuItem();
			this.myCloseMenuItem = new MenuItem();
			this.myColorDialog = new ColorDialog();
			this.myFontDialog = new FontDialog();
			this.myNewsHeaderContextMenu = new ContextMenu();
			this.myHeaderBackgroundMenuItem = new MenuItem();
			this.myHeaderForegroundMenuItem = new MenuItem();
			this.myHeaderFontMenuItem = new MenuItem();
			this.myHeaderPrintMenuItem = new MenuItem();
			this.myHeaderCloseMenuItem = new MenuItem();
			this.myHeaderCopyMenuItem = new MenuItem();
			this.mySaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.mySaveMenuItem = new System.Windows.Forms.MenuItem();
			this.myCopySelectedMenuItem = new System.Windows.Forms.MenuItem();

			//myNewsBodyContextMenu
			myNewsBodyContextMenu.MenuItems.AddRange(new MenuItem[] { myBackgroundMenuItem, 
				myForegroundMenuItem, myFontMenuItem, new System.Windows.Forms.MenuItem("-"), myCopyMenuItem, myCopySelectedMenuItem, mySaveMenuItem, new System.Windows.Forms.MenuItem("-"), myPrintMenuItem});
			MenuItem[] menuItems = AvalancheFormMenuItems.Get(this);
			if (menuItems.Length > 0)
			{
				myNewsBodyContextMenu.MenuItems.Add(new System.Windows.Forms.MenuItem("-"));
				myNewsBodyContextMenu.MenuItems.AddRange(menuItems);
			}
			myNewsBodyContextMenu.MenuItems.AddRange(new MenuItem[] { new System.Windows.Forms.MenuItem("-"),
																	 myCloseMenuItem});

			this.myBackgroundMenuItem.Text = "&Background";
			this.myBackgroundMenuItem.Click += new EventHandler(this.myBackgroundMenuItem_Click);
			this.myForegroundMenuItem.Text = "&Foreground";
			this.myForegroundMenuItem.Click += new EventHandler(this.myForegroundMenuItem_Click);
			this.myFontMenuItem.Text = "F&ont";
			this.myFontMenuItem.Click += new EventHandler(this.myFontMenuItem_Click);
			this.myCopyMenuItem.Text = "Co&py Entire Story";
			this.myCopyMenuItem.Click += new EventHandler(this.myCopyMenuItem_Click);
			this.myPrintMenuItem.Text = "&Print";
			this.myPrintMenuItem.Click += new EventHandler(this.myPrintMenuItem_Click);
			this.myCloseMenuItem.Text = "&Close";
			this.myCloseMenuItem.Click += new EventHandler(this.myCloseMenuItem_Click);

			//
			// myColorDialog
			//
			this.myColorDialog.AnyColor = true;

			//
			// myFontDialog
			//
			this.myFontDialog.FontMustExist = true;
			this.myFontDialog.MaxSize = 20;
			this.myFontDialog.ShowEffects = false;

			// myNewsHeaderContextMenu
			myNewsHeaderContextMenu.MenuItems.AddRange(new MenuItem[] { myHeaderBackgroundMenuItem, myHeaderForegroundMenuItem,
				myHeaderFontMenuItem, new System.Windows.Forms.MenuItem("-"), myHeaderPrintMenuItem});
			menuItems = AvalancheFormMenuItems.Get(this);
			if (menuItems.Length > 0)
			{
				myNewsHeaderContextMenu.MenuItems.Add(new System.Windows.Forms.MenuItem("-"));
				myNewsHeaderContextMenu.MenuItems.AddRange(menuItems);
			}
			myNewsHeaderContextMenu.MenuItems.AddRange(new MenuItem[] { new System.Windows.Forms.MenuItem("-"),
															myHeaderCloseMenuItem});
			
			this.myHeaderBackgroundMenuItem.Text = "&Background";
			this.myHeaderBackgroundMenuItem.Click += new EventHandler(this.myHeaderBackgroundMenuItem_Click);
			this.myHeaderForegroundMenuItem.Text = "&Foreground";
			this.myHeaderForegroundMenuItem.Click += new EventHandler(this.myHeaderForegroundMenuItem_Click);
			this.myHeaderFontMenuItem.Text = "F&ont";
			this.myHeaderFontMenuItem.Click += new EventHandler(this.myHeaderFontMenuItem_Click);
			this.myHeaderPrintMenuItem.Text = "&Print";
			this.myHeaderPrintMenuItem.Click += new EventHandler(this.myPrintMenuItem_Click);
			this.myHeaderCloseMenuItem.Text = "&Close";
			this.myHeaderCloseMenuItem.Click += new EventHandler(this.myCloseMenuItem_Click);
			this.myHeaderCopyMenuItem.Text = "";

			//
			// mySaveFileDialog
			//
			this.mySaveFileDialog.DefaultExt = "txt";
			this.mySaveFileDialog.Filter = "Text Files|*.txt|All Files|*.*";
			this.mySaveFileDialog.Title = "Save News Story";
			// 
			// mySaveMenuItem
			// 
			this.mySaveMenuItem.Text = "&Save";
			this.mySaveMenuItem.Click += new System.EventHandler(this.mySaveMenuItem_Click);
			// 
			// myCopySelectedMenuItem
			// 
			this.myCopySelectedMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.myCopySelectedMenuItem.Text = "Co&py Selected Text";
			this.myCopySelectedMenuItem.Click += new System.EventHandler(this.myCopySelectedTextMenuItem_Click);
		}

		/// <summary>
		/// All four color handlers follow one pattern: preload the shared dialog with the current
		/// color, and on OK apply it to the control and store it in myNewsProperties. Focus then
		/// returns to the body whether or not the dialog was accepted.
		/// </summary>
		private void myHeaderBackgroundMenuItem_Click(object sender, EventArgs e)
		{
			myColorDialog.Color = myHeaderLabel.BackColor;
			if (myColorDialog.ShowDialog(this) == DialogResult.OK)
			{
				myNewsProperties.NewsStoryWindowProperties.HeadlineBackground = myHeaderLabel.BackColor = myColorDialog.Color;
			}
			myBodyControl.Focus();
		}
		
		private void myHeaderForegroundMenuItem_Click(object sender, EventArgs e)
		{
			myColorDialog.Color = myHeaderLabel.ForeColor;
			if (myColorDialog.ShowDialog(this) == DialogResult.OK)
			{
				myNewsProperties.NewsStoryWindowProperties.HeadlineForeground = myHeaderLabel.ForeColor = myColorDialog.Color;
			}	
			myBodyControl.Focus();
		}
		
		private void myHeaderFontMenuItem_Click(object sender, EventArgs e)
		{
			// The font dialog is shared, so FixedPitchOnly is set on every use; the header allows
			// any font, while the body handler restricts to fixed-pitch fonts.
			myFontDialog.FixedPitchOnly = false;
			myFontDialog.Font = myHeaderLabel.Font;
			if (myFontDialog.ShowDialog(this) == DialogResult.OK)
			{
				myNewsProperties.NewsStoryWindowProperties.HeadlineFont = myHeaderLabel.Font = myFontDialog.Font;
				// A new header font changes the wrapped height, so the header and body bounds are
				// refitted.
				FitStoryHeader();
			}
			myBodyControl.Focus();
		}
		
		private void myBackgroundMenuItem_Click(object sender, EventArgs e)
		{
			myColorDialog.Color = myBodyControl.BackColor;
			if (myColorDialog.ShowDialog(this) == DialogResult.OK)
			{
				myNewsProperties.NewsStoryWindowProperties.StoryBackground = myBodyControl.BackColor = myColorDialog.Color;
			}
			myBodyControl.Focus();
		}
		
		private void myForegroundMenuItem_Click(object sender, EventArgs e)
		{
			myColorDialog.Color = myBodyControl.ForeColor;
			if (myColorDialog.ShowDialog(this) == DialogResult.OK)
			{
				myNewsProperties.NewsStoryWindowProperties.StoryForeground = myBodyControl.ForeColor = myColorDialog.Color;
			}	
			myBodyControl.Focus();
		}
		
		private void myFontMenuItem_Click(object sender, EventArgs e)
		{
			myFontDialog.FixedPitchOnly = true;
			myFontDialog.Font = myBodyControl.Font;
			if (myFontDialog.ShowDialog(this) == DialogResult.OK)
			{
				myNewsProperties.NewsStoryWindowProperties.StoryFont = myBodyControl.Font = myFontDialog.Font;
			}
			myBodyControl.Focus();
		}

		/// <summary>
		/// Copies the headline, a CRLF and the full body text. A ClipboardException is reported
		/// through the data-exchange error dialog instead of propagating.
		/// </summary>
		private void myCopyMenuItem_Click(object sender, EventArgs e)
		{
			string headline = (string)myStory[StandardNewsFields.HEADLINE];
			string body		= myBodyControl.GetText();
			try
			{
				ClipboardWrapper.SetDataObject(headline + "\r\n" + body, true);
			}
			catch (ClipboardException)
			{
				DataExchangeExceptionDialog.Execute( this );
			}	
		}

		/// <summary>
		/// Copies only the selection; clipboard failures are reported the same way as a full copy.
		/// </summary>
		private void myCopySelectedTextMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				myBodyControl.CopySelectionToClipboard();
			}
			catch (ClipboardException)
			{
				DataExchangeExceptionDialog.Execute( this );
			}	
		}

		/// <summary>
		/// The default file name is the trimmed service plus "_" plus the story number, for example
		/// "ABC_42". The chosen file is overwritten, not appended.
		/// </summary>
		private void mySaveMenuItem_Click(object sender, EventArgs e)
		{
			String service = myStory[StandardNewsFields.SERVICE] as String;
			mySaveFileDialog.FileName = service.Trim() + "_" + myStory[StandardNewsFields.STORY_NUM];
			
			if( mySaveFileDialog.ShowDialog( this ) == DialogResult.OK )
			{
				StreamWriter sw = new StreamWriter( mySaveFileDialog.FileName, false );
				String headline = myStory[StandardNewsFields.HEADLINE] as String;
				
				// The headline plus an extra blank line is written only when the body text does
				// not already begin with the trimmed headline, so it is not duplicated.
				if ( !myBodyControl.GetText().StartsWith( headline.Trim() ) )
				    sw.WriteLine( headline + "\r\n" );
				    
				sw.WriteLine( myBodyControl.GetText() );
				sw.Close();
			}
		}
		
		#endregion
		
		#region MenuItem event handlers

		private void myPrintMenuItem_Click(object sender, EventArgs e)
		{
			PrintManager.PrintNow( this );
			myBodyControl.Focus();
		}

		private void myCloseMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}
		
		/// <summary>
		/// Escape closes the window from anywhere in the form.
		/// </summary>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape) // close window
				Close();
		}

		private void BeforeContextMenuPopup()
		{
            myCopySelectedMenuItem.Enabled = myBodyControl.HasSelectedText;
		}
		
		#endregion MenuItem event handlers

		#region Printing

		/// <summary>
		/// Center gives service, number and time (a zero number is still printed here, unlike the
		/// caption). Right gives the 1-based page, and any other position gives an empty string.
		/// </summary>
		public string PrintHeaderText(PrintHeaderTextPosition p)
		{
			if (p == PrintHeaderTextPosition.Center)
				return AvalancheResources.CompanyInfo.CompanyName + " News: " + myStory[StandardNewsFields.SERVICE] + " " 
				+ myStory[StandardNewsFields.STORY_NUM] + " " + myStory[StandardNewsFields.TIME] + " (GMT)";
			else if (p == PrintHeaderTextPosition.Right)
				return "Page " + (myCurrentPageIndex+1);

			return "";
		}
		
		#region IdataObject implementation
			
		/// <summary>
		/// Always reports data, and the snapshot methods do nothing, since the live control text is
		/// printed directly.
		/// </summary>
		public bool HasDataToPrint(WSPrintFlags wsPrintFlags)
		{			
			return true;
		}
		
		public void CreateSnapshot(WSPrintFlags wsPrintFlags)
		{}
		
		public void DropSnapshot()
		{}
		#endregion
		
		
		#region IPrintable implementation
		/// <summary>
		/// Resets the page cursor so every print job starts at the first line and page 1.
		/// </summary>
		public void BeginPrint(WSPrintEventArgs e)
		{
			myCurrentLine = 0;
			myCurrentPageIndex=0;
		}
		
		/// <summary>
		/// Prints in the body font's name and size, but drops to 9 pt when any line is wider than
		/// the margin. Lines per page are the usable height divided by the height of "H". For
		/// example, a 1000 px margin with 20 px lines fits 50 lines; on page one a 40 px headline
		/// plus a 20 px gap leaves (1000-60)/20 = 47.
		/// </summary>
		public void PrintPage(WSPrintPageEventArgs e)
		{
			int    left = e.MarginBounds.Left;
			int	   top = e.MarginBounds.Top;
			int    maxWidth = 0;
			Font   font = new Font(myBodyControl.Font.Name, myBodyControl.Font.Size);
			int	   lineHeight = e.Graphics.MeasureString("H", font).ToSize().Height;
			
			foreach (string line in myBodyControl.Lines)
			{
				int width = e.Graphics.MeasureString(line, font).ToSize().Width;
				if (width > maxWidth)
					maxWidth = width;
			}
			
			if (maxWidth > e.MarginBounds.Width)
			{
				font.Dispose();
				font = new Font(myBodyControl.Font.Name, 9.0f);								
				lineHeight = e.Graphics.MeasureString("H", font).ToSize().Height;
			}
			
			// Only the first page draws the headline, wrapped to the margin width in the header
			// font and followed by one blank line height.
			if (myCurrentPageIndex == 0)
			{
				// Print the headline
				int headlineHeight = e.Graphics.MeasureString(this.myHeaderLabel.Text, this.myHeaderLabel.Font, 
					e.MarginBounds.Width).ToSize().Height;
				Rectangle headlineBounds = new Rectangle(e.MarginBounds.Left, e.MarginBounds.Top, 
					e.MarginBounds.Width, headlineHeight);
				e.Graphics.DrawString(this.myHeaderLabel.Text, this.myHeaderLabel.Font, Brushes.Black, headlineBounds);
				top += headlineHeight + lineHeight;
			}

			int lines;
			
			if (myCurrentPageIndex != 0)
				lines = e.MarginBounds.Height/lineHeight;
			else
				lines = (e.MarginBounds.Top + e.MarginBounds.Height - top)/lineHeight;
			
			for (int i = 0, j = myCurrentLine; i < lines && j < myBodyControl.Lines.Length; i++, j++)
				e.Graphics.DrawString(myBodyControl.Lines[j], font, Brushes.Black, left, top + i*lineHeight);
				
			font.Dispose();
			
			if (myCurrentLine + lines < myBodyControl.Lines.Length)
			{				
				myCurrentLine += lines;			
				myCurrentPageIndex++;				
				e.HasMorePages = true;
			}
			else 
				e.HasMorePages = false;
                        
		}

		public void EndPrint(WSPrintEventArgs e)
		{}

		#endregion
		
		#endregion //Printing
		
		#region Links
		
		// Handles link click event
		private void OnBodyLinkClicked(string url)
		{
			// Passes the clicked URL on to the form base class's link request.
			base.FireLinkRequest( url );
		}

		#endregion //Links

		#region Data members
		
		/// <summary>
		/// Each status message begins with a newline, which puts it below the top edge of the body.
		/// </summary>
		private static readonly string myNotConnectedMessage = "\n Not Connected.";
		private static readonly string myWaitMessage = "\n The request has been sent. Please wait...";
		private static readonly string myFailMessage = "\n News story loading failed.";

		/// <summary>
		/// Created on demand by SetStory only when a body is not immediately available.
		/// </summary>
		[NonSerialized] private	System.Windows.Forms.Timer		myTimer;

		[NonSerialized] private NewsStoryUpdatedDelegate				myNewsStoryUpdated;
		[NonSerialized] private NewsPropertiesExt						myNewsProperties;

		[NonSerialized] private HeaderLabel				myHeaderLabel;
		[NonSerialized] private NewsBodyControl			myBodyControl;

		[NonSerialized] private System.Windows.Forms.ContextMenu myNewsBodyContextMenu;
		[NonSerialized] private MenuItem				myBackgroundMenuItem;
		[NonSerialized] private MenuItem				myForegroundMenuItem;
		[NonSerialized] private MenuItem				myFontMenuItem;
		[NonSerialized] private MenuItem				myPrintMenuItem;
		[NonSerialized] private ColorDialog				myColorDialog;
		[NonSerialized] private FontDialog				myFontDialog;

		[NonSerialized] private System.Windows.Forms.ContextMenu myNewsHeaderContextMenu;
		[NonSerialized] private MenuItem				myHeaderBackgroundMenuItem;
		[NonSerialized] private MenuItem				myHeaderForegroundMenuItem;
		[NonSerialized] private MenuItem				myHeaderFontMenuItem;
		[NonSerialized] private MenuItem				myHeaderPrintMenuItem;
		[NonSerialized] private MenuItem				myHeaderCloseMenuItem;

		[NonSerialized] private MenuItem				myCopyMenuItem;
		[NonSerialized] private MenuItem				myHeaderCopyMenuItem;

		[NonSerialized] private System.Windows.Forms.SaveFileDialog  mySaveFileDialog;
		[NonSerialized] private MenuItem									  mySaveMenuItem;
		[NonSerialized] private MenuItem				myCopySelectedMenuItem;
		[NonSerialized] private MenuItem				myCloseMenuItem;

		[NonSerialized] private DalleZo.Avalanche.News.NewsStory		myStory;
		/// <summary>
		/// The paging cursor shared by BeginPrint, PrintPage and PrintHeaderText.
		/// </summary>
		[NonSerialized] private int																	myCurrentLine;
		[NonSerialized] private int																	myCurrentPageIndex;
		[NonSerialized] private string[]														myKeywords;

		#region Deserialization data members
		
		/// <summary>
		/// Supplies body lookup and connection status; both constructors set it.
		/// </summary>
		[NonSerialized] private NewsFacet			myFacet = null;
		/// <summary>
		/// Holds the values between the deserialization constructor and OnDeserialization.
		/// </summary>
		[NonSerialized] private NewsStory			myTempStory = null;
		[NonSerialized] private NewsPropertiesExt	myTempProperties = null;

		#endregion
		
		#endregion
        
        #region Helpers
        
		/// <summary>
		/// A serializable factory action carrying the story, properties and keywords for a newly
		/// created window.
		/// </summary>
		[Serializable]
		private class OnNewBodyForm : AvalancheFormFactory.FormAction
		{
			public OnNewBodyForm(NewsStory story, NewsPropertiesExt newsProperties, string[] keywords)
			{
				this.myStory = story;
				this.myNewsProperties = newsProperties;
				this.myKeywords = keywords;
			}
			public void Do(AvalancheForm form)
			{
				NewsBodyWindow bodyWindow = form as NewsBodyWindow;
				// Fills only a body window that has no story yet, so running the action on an
				// already populated window changes nothing.
				if (bodyWindow != null && myStory != null && bodyWindow.Story == null)
				{
					bodyWindow.SetProperties(myNewsProperties);
					if (myKeywords != null)
						bodyWindow.SetKeywords(myKeywords);
					bodyWindow.SetStory(myStory);
					// The header is fitted last, after the properties have set its font and
					// SetStory has set its text.
					bodyWindow.FitStoryHeader();
                    bodyWindow.Focus();
				}
			}

			private NewsStory			myStory;
			private NewsPropertiesExt   myNewsProperties;
			private string[]			myKeywords;
        }

		/// <summary>
		/// A double-buffered label that repaints fully whenever its text, colors, font or size
		/// change.
		/// </summary>
		private class HeaderLabel : Control
		{
			public HeaderLabel()
			{
				SetStyle(ControlStyles.ResizeRedraw | ControlStyles.DoubleBuffer
					| ControlStyles.AllPaintingInWmPaint, true);
			}

			protected override void OnTextChanged(EventArgs e)
			{
				base.OnTextChanged(e);
				this.Invalidate();
			}

			protected override void OnBackColorChanged(EventArgs e)
			{
				base.OnBackColorChanged(e);
				this.Invalidate();
			}

			protected override void OnForeColorChanged(EventArgs e)
			{
				base.OnForeColorChanged(e);
				this.Invalidate();
			}

			protected override void OnFontChanged(EventArgs e)
			{
				base.OnFontChanged(e);
				this.Invalidate();
			}

			/// <summary>
			/// Fills the background and centers the wrapped text vertically, then draws a bottom
			/// rule. For example, with a height of 70 and text 24 px tall, the text starts 23 px
			/// down.
			/// </summary>
			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint (e);
				Brush backBrush = new SolidBrush(this.BackColor);
				Brush foreBrush = new SolidBrush(this.ForeColor);
				Pen pen = new Pen(this.ForeColor);
				e.Graphics.FillRectangle(backBrush, this.ClientRectangle);
				int textHeight = e.Graphics.MeasureString(Text, Font, Width).ToSize().Height;
				Rectangle bounds = this.ClientRectangle;
				bounds.Y += (Height - textHeight)/2;
				bounds.Height -= (Height - textHeight)/2;
				e.Graphics.DrawString(Text, Font, foreBrush, bounds);
				e.Graphics.DrawLine(pen, 0, Height-1, this.Width, this.Height-1);
				pen.Dispose();
				backBrush.Dispose();
				foreBrush.Dispose();
			}
		}


		#endregion
	}
	
	#endregion
}
