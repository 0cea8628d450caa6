/*
 * Handles the main window's settings menus, its Quick Start toolbar and the undo records for
 * window and page changes. Menu handlers read or change settings held in application-wide
 * singletons (the kit, the symbol links manager, the charts template, the brand registry), and
 * Popup handlers reset check marks from those values each time a submenu opens. The menu item and
 * toolbar button subclasses both start new forms through a FormFactory and rebuild their
 * startup-option menus whenever the template raises StartupOptionsChangedEvent. The action classes
 * follow the undo framework's pattern: performing one returns the action that reverses it, so undo
 * and redo alternate between mirrored objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Avalanche.Application.Charts;
using AvalancheResources;
using LorleZo;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;
using System.Windows.Forms;
using DalleZo.Avalanche.ExtDataKitSuite;

namespace AvalancheUI
{
	public partial class MainForm : System.Windows.Forms.Form, DomObjectContainer, IToolbarSource
	{
        private void miDebugChains_Click(object sender, EventArgs e)
        {
        	// The kit is probed with 'as', so a kit without the facet gets a message and no
        	// exception.
        	IDebugChainFacet dcf = ApplicationMain.Kit as IDebugChainFacet;
			if (dcf == null) {
				MessageBox.Show("IDebugChainFacet is not implemented");
				return;
			}
			string root = "";
			// InputBox returns false when the user cancels; the dialog starts with an empty root.
			if (!InputBox.Execute ("Chain debug", "Enter a root:", ref root, this))
				return;
			// Whitespace-only input is rejected, but when the input passes, root is passed on
			// untrimmed.
			if (root.Trim().Length == 0) {
				MessageBox.Show("Specified root is empty");
				return;
			}
			IDebugTextItem dti = dcf.GetDebugChainItemFor(root);
            // The form is disposed when the modal dialog closes.
            using(DebugTextForm frm = DebugTextForm.Create(dti)) {
	            frm.ShowDialog();
            }
        }
        
        private void myVolatilityInPercentsMenuItem_Click(object sender, EventArgs e)
        {
            VolatilityDisplayInPercents = !VolatilityDisplayInPercents;
        }

        private void myImportGUIMenuItem_Click(object sender, System.EventArgs e)
		{
			DalleZo.Avalanche.ExtDataKitSuite.ExtDataKit.Test();
		}

		private void myExternalDataMenuItem_Click(object sender, System.EventArgs e)
		{
			DalleZo.Avalanche.ExtDataKitSuite.ExtDataKit.Test();
		}

		private void miClearSavedBrandFromRegistry_Click(object sender, EventArgs e)
		{
			CompanyInfoSet.ClearRegistryDefaultBrand();
		}

		private void miSetSavedBrand_Popup(object sender, EventArgs e)
		{
			// The submenu is rebuilt each time it opens, so it follows the current list of brands
			// and the current registry value.
			miSetSavedBrand.MenuItems.Clear();
			foreach (string brandName in CompanyInfoSet.AvailableDefaultBrands)
			{
				MenuItem item = new MenuItem(brandName);
				item.Click += new EventHandler(OnSetSavedBrand_Click);
				// Only the brand that matches the value stored in the registry is checked; with no
				// match, no item is checked.
				item.Checked = brandName == CompanyInfoSet.RegistryDefaultBrand;
				miSetSavedBrand.MenuItems.Add(item);
			}
		}

		private void OnSetSavedBrand_Click(object sender, EventArgs e)
		{
			// The item's Text is used as the brand name, which holds because the Popup handler
			// builds each item from the name.
			string brandName = (sender as MenuItem).Text;
			CompanyInfoSet.RegistryDefaultBrand = brandName;
		}

		private void myPerformanceSettingsMenuItem_Click(object sender, System.EventArgs e)
		{
			using (PerformanceSettingsDialog psd = new PerformanceSettingsDialog())
			{
				// A direct cast, unlike the 'as' check in miDebugChains_Click, so a kit without
				// TimeSeriesFacet throws InvalidCastException here.
				psd.SetData(((TimeSeriesFacet)ApplicationMain.Kit).TimeSeriesUpdatesPerSecond);
				DialogResult dr = psd.ShowDialog(this);
				// The new rate is written back only on OK; cancelling keeps the current value.
				if (dr == DialogResult.OK)
				{
					((TimeSeriesFacet)ApplicationMain.Kit).TimeSeriesUpdatesPerSecond = psd.GetData();
				}
			}
		}

		/// <summary>
		/// Returns the first registered form template that is a ChartsTemplate, or null when none
		/// is registered.
		/// </summary>
		private Avalanche.Application.Charts.ChartsTemplate getChartsTemplate()
        {
        	Avalanche.Application.Charts.ChartsTemplate chartsTemplate = null;
        	foreach(FormTemplate t in PlugInManager.Instance.FormTemplates)
        	{
        		if (t is Avalanche.Application.Charts.ChartsTemplate) {
        			chartsTemplate = t as Avalanche.Application.Charts.ChartsTemplate;
        			break;
        		}
        	}
        	return chartsTemplate;
        }

		/// <summary>
		/// Reads and writes go straight to the charts template, so both need a ChartsTemplate to be
		/// registered; with none, getChartsTemplate returns null.
		/// </summary>
		private DefaultTracking DefaultTracking
		{
        	get { return getChartsTemplate().DefaultTracking; }
        	set { getChartsTemplate().DefaultTracking = value; }
		}
	
		private void myDefaultTrackingMenuItem_Popup(object sender, EventArgs e) 
		{
            // The value is read once and compared against every item, so at most one item ends up
            // checked.
            DefaultTracking dt = DefaultTracking;
            myNoTrackingMenuItem.Checked = dt == DefaultTracking.NoTracking;
            myDataTrackingMenuItem.Checked = dt == DefaultTracking.DataTracking;
            myBarTrackingMenuItem.Checked = dt == DefaultTracking.BarTracking;
            myCrossTrackingMenuItem.Checked = dt == DefaultTracking.CrossTracking;
            myStickyTrackingMenuItem.Checked = dt == DefaultTracking.StickyTracking;
            myGlobalTrackingMenuItem.Checked = dt == DefaultTracking.GlobalTracking;
		}
		/// <summary>
		/// One handler serves all tracking items; any sender not matched below, including
		/// myNoTrackingMenuItem, ends as NoTracking.
		/// </summary>
		private void OnDefaultTrackingChanged(object sender, EventArgs e) 
		{
			DefaultTracking dt = DefaultTracking.NoTracking;
			if (sender == myDataTrackingMenuItem)
				dt = DefaultTracking.DataTracking;
			if (sender == myBarTrackingMenuItem)
				dt = DefaultTracking.BarTracking;
			if (sender == myCrossTrackingMenuItem)
				dt = DefaultTracking.CrossTracking;
			if (sender == myStickyTrackingMenuItem)
				dt = DefaultTracking.StickyTracking;
			if (sender == myGlobalTrackingMenuItem)
				dt = DefaultTracking.GlobalTracking;
			DefaultTracking = dt;
		}
		
        // Symbol Link Scope menu
        private void myCurrentPageSymbolLinkingMenuItem_Click(object sender, System.EventArgs e)
        {
            // The configuration is marked modified only when the scope really changes, so choosing
            // the active option again does not mark it as changed.
            if (SymbolLinksManager.Instance.LinksScope != ESymbolLinksScope.CurrentPage)
            {
                SymbolLinksManager.Instance.LinksScope = ESymbolLinksScope.CurrentPage;
                SetConfigurationModified();
            }
        }

        private void myWholeWorkspaceSymbolLinkingMenuItem_Click(object sender, System.EventArgs e)
        {
            if (SymbolLinksManager.Instance.LinksScope != ESymbolLinksScope.WholeWorkspace)
            {
                SymbolLinksManager.Instance.LinksScope = ESymbolLinksScope.WholeWorkspace;
                SetConfigurationModified();
            }
        }

        private void mySymbolLinkingMenuItem_Popup(object sender, System.EventArgs e)
        {
            // Check marks are refreshed from the manager at open time, because the scope can
            // change outside this menu.
            this.myCurrentPageSymbolLinkingMenuItem.Checked = (SymbolLinksManager.Instance.LinksScope == ESymbolLinksScope.CurrentPage);
            this.myWholeWorkspaceSymbolLinkingMenuItem.Checked = (SymbolLinksManager.Instance.LinksScope == ESymbolLinksScope.WholeWorkspace);
        }

        // Symbol Link Trigger menu
        private void mySymbolLinkTriggerClickMenuItem_Click(object sender, System.EventArgs e)
        {
            // As with the scope items, each trigger handler marks the configuration modified only
            // on a real change.
            if (SymbolLinksManager.Instance.DefaultTrigger != ESymbolLinkTrigger.Click)
            {
                SymbolLinksManager.Instance.DefaultTrigger = ESymbolLinkTrigger.Click;
                SetConfigurationModified();
            }
        }

        private void mySymbolLinkTriggerDoubleClickMenuItem_Click(object sender, System.EventArgs e)
        {
            if (SymbolLinksManager.Instance.DefaultTrigger != ESymbolLinkTrigger.DoubleClick)
            {
                SymbolLinksManager.Instance.DefaultTrigger = ESymbolLinkTrigger.DoubleClick;
                SetConfigurationModified();
            }
        }

        private void mySymbolLinkTriggerAltClickMenuItem_Click(object sender, System.EventArgs e)
        {
            if (SymbolLinksManager.Instance.DefaultTrigger != ESymbolLinkTrigger.AltClick)
            {
                SymbolLinksManager.Instance.DefaultTrigger = ESymbolLinkTrigger.AltClick;
                SetConfigurationModified();
            }
        }

        private void mySymbolLinkTriggerOffMenuItem_Click(object sender, System.EventArgs e)
        {
            if (SymbolLinksManager.Instance.DefaultTrigger != ESymbolLinkTrigger.Off)
            {
                SymbolLinksManager.Instance.DefaultTrigger = ESymbolLinkTrigger.Off;
                SetConfigurationModified();
            }
        }

        private void mySymbolLinkingTriggerChoiceMenuItem_Popup(object sender, System.EventArgs e)
        {
            // Exactly one item is checked when DefaultTrigger holds one of these four values; any
            // other value leaves all of them unchecked.
            this.mySymbolLinkTriggerClickMenuItem.Checked = (SymbolLinksManager.Instance.DefaultTrigger == ESymbolLinkTrigger.Click);
            this.mySymbolLinkTriggerDoubleClickMenuItem.Checked = (SymbolLinksManager.Instance.DefaultTrigger == ESymbolLinkTrigger.DoubleClick);
            this.mySymbolLinkTriggerAltClickMenuItem.Checked = (SymbolLinksManager.Instance.DefaultTrigger == ESymbolLinkTrigger.AltClick);
            this.mySymbolLinkTriggerOffMenuItem.Checked = (SymbolLinksManager.Instance.DefaultTrigger == ESymbolLinkTrigger.Off);
        }

        private void myExcelTemplatesMenuItem_Click(object sender, System.EventArgs e)
        {
            // The second argument is passed as false.
            DoOpenUrl("http://downloads.example/products/excel/templates/default.html", false);
        }

        private void zeDataLoginMenuItem_Click(object sender, System.EventArgs e)
        {
            // The connection form is shown modally and disposed when it closes; its result is not
            // read.
            using (ZEConnectionForm connectionForm = new ZEConnectionForm())
            {
                connectionForm.ShowDialog();
            }
        }

		/// <summary>
		/// Menu item that opens a new form from one template; when the template supplies startup
		/// options, they appear as a submenu.
		/// </summary>
		class NewFormFromTemplateMenuItem : MenuItem
		{
			/// <summary>
			/// The template's text and default shortcut come from the template, and no click
			/// handler is passed because OnClick does the work.
			/// </summary>
			public NewFormFromTemplateMenuItem(FormTemplate template): base(template.MenuItemText, null, template.MenuItemDefaultShortcut)
			{
				myTemplate = template;
				myFormFactory = new FormFactory(template);
                myStartupOptionSource = template as IStartupOptionSource;
                if (myStartupOptionSource != null) 
                {
                    // The submenu is filled first and then kept in step with the template through
                    // StartupOptionsChangedEvent.
                    recreateStartupOptions();
                    myStartupOptionSource.StartupOptionsChangedEvent += new System.EventHandler(OnStartupOptionsChangedEvent);
                }
			}
			protected override void OnDrawItem(DrawItemEventArgs e)
			{
				// Drawing is skipped once the item has been disposed.
				if (!myIsDisposed)
					base.OnDrawItem (e);
			}
			public override MenuItem CloneMenu()
			{
				// A new item is built from the same template, so the copy gets its own FormFactory
				// and its own event subscription.
				return new NewFormFromTemplateMenuItem(myTemplate);
			}
			protected override void Dispose(bool disposing) {
				if (disposing)
					GC.SuppressFinalize(this);
				if (disposing) 
				{
					if (myStartupOptionSource != null)
					{
						// Unsubscribing lets the template stop holding this item through the
						// event.
						myStartupOptionSource.StartupOptionsChangedEvent -= new System.EventHandler(OnStartupOptionsChangedEvent);
						myStartupOptionSource = null;
					}
					myIsDisposed = true;
				}
				base.Dispose (disposing);
			}
			readonly FormFactory myFormFactory;
            IStartupOptionSource myStartupOptionSource;
			readonly FormTemplate myTemplate;
			bool myIsDisposed;
            private void recreateStartupOptions()
            {
	            // Children are copied to an array first so the loop does not enumerate MenuItems
	            // while the items are being disposed.
	            MenuItem[] items = new MenuItem[MenuItems.Count];
	            MenuItems.CopyTo(items, 0);
	            foreach (MenuItem mi in items)
	            	mi.Dispose();
                MenuItems.Clear();
                // The helper may return null, meaning no options, which leaves the submenu empty.
                MenuItem[] mis = StartupOptionUtility.GetStartupOptionMenuItems(myStartupOptionSource, myFormFactory.GetMakeWithStartupOptionEventHandler(), true);
                if (mis != null)
                    MenuItems.AddRange(mis);
            }
            private void OnStartupOptionsChangedEvent(object sender, System.EventArgs e)
            {
                recreateStartupOptions();
            }
			protected override void OnClick(System.EventArgs e)
			{
                // Without options the click makes the form right away; with options and a filled
                // submenu, the click only opens the submenu and the form is made from the chosen
                // option.
                if (myStartupOptionSource == null)
                {
                    myFormFactory.Make();
                }
                else if (MenuItems.Count == 0)
                {
                    // An options source that produced no items falls back to its default startup
                    // option.
                    myFormFactory.Make(myStartupOptionSource.GetDefaultStartupOption());
                }
				// Called in every case so Click subscribers are still raised.
				base.OnClick(e);
			}
		}

        #region Toolbar related

        /// <summary>
        /// Defines the single Quick Start toolbar, with one item for each template group whose
        /// first template is set to show in toolbars.
        /// </summary>
        public class QuickStartToolbarDefiner : IToolbarDefiner
        {
            public string[] DefinedToolbarSlotNames()
            {
                return new string[] { QUICK_START_TOOLBAR_NAME };
            }

            public ToolbarInfo[] DefinedToolbars()
            {
                return new ToolbarInfo[] { new ToolbarInfo(QUICK_START_TOOLBAR_NAME, 
                    false, GetQuickStartToolbarItemNames()) };
            }

            public string GetToolbarNameForSlot(string slotName)
            {
                // Only this definer's own slot maps to a toolbar; any other name gives null.
                if (slotName != QUICK_START_TOOLBAR_NAME)
                    return null;
                return slotName;
            }

            public ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
            {
                return new ToolbarItemGroupInfo [] { 
                    new ToolbarItemGroupInfo(QUICK_START_TOOLBAR_NAME, "Quick start toolbar items", false, GetQuickStartToolbarItemInfos()) };
            }

            /// <summary>
            /// Item names are taken from the same cached infos, so the toolbar's layout and its
            /// item list stay in step.
            /// </summary>
            private string[] GetQuickStartToolbarItemNames() {
                ToolbarItemInfo[] infos = GetQuickStartToolbarItemInfos();
                int count = infos.Length;
                string[] results = new string[count];
                for (int i = 0; i < count; i++)
                    results[i] = infos[i].Name;
                return results;
            }

            private ToolbarItemInfo[] GetQuickStartToolbarItemInfos()
            {
                // Built on the first call and kept in this instance's field, so templates added
                // later do not show on this definer's toolbar.
                if (QUICK_START_TOOLBAR_ITEM_INFOS == null)
                {
                    FormTemplate[][] groups = MainForm.GetFormTemplateOrderedGroups();
                    ArrayList infos = new ArrayList();
                    foreach (FormTemplate[] group in groups) 
                    {
                        // Empty groups are skipped; a group is represented by its first template.
                        if (group.Length > 0) 
                        {
                            FormTemplate ft = group[0];
                            if (ft.ShowInToolbars)
                            {
                                // The name is the prefix followed by the moniker, e.g. moniker
                                // "Chart" gives "QuickStart.Chart", which CreateToolbarItem later
                                // splits again.
                                ToolbarItemInfo tii = new ToolbarItemInfo(QUICK_START_PREFIX + ft.Moniker, ft.GroupText,
                                    ft.Icon != null ? ft.Icon.ToBitmap() : null);
                                infos.Add(tii);
                            }
                        }
                    }
                    QUICK_START_TOOLBAR_ITEM_INFOS = (ToolbarItemInfo[])infos.ToArray(typeof(ToolbarItemInfo));
                }
                return QUICK_START_TOOLBAR_ITEM_INFOS;
            }

            private ToolbarItemInfo[] QUICK_START_TOOLBAR_ITEM_INFOS = null;
            private const string QUICK_START_PREFIX = "QuickStart.";
            public const string QUICK_START_TOOLBAR_NAME = "Quick Start";

            public ControlledToolbarItem CreateToolbarItem(string name)
            {
                // Names without the prefix, or with a moniker that matches no group, fall through
                // to ControlledToolbarItem.EMPTY.
                if (name.StartsWith(QUICK_START_PREFIX))
                {
                    // The prefix is removed by length, so "QuickStart.Chart" gives the moniker
                    // "Chart".
                    string formMoniker = name.Substring(QUICK_START_PREFIX.Length);
                    FormTemplate[][] groups = MainForm.GetFormTemplateOrderedGroups();
                    foreach (FormTemplate[] group in groups) 
                    {
                        if (group.Length > 0) 
                        {
							FormTemplate ft = group[0];
                            if (ft.Moniker == formMoniker)
                            {
                                // A button is made for each template in the matched group, not
                                // only the first.
                                NewFormFromTemplateToolbarButton[] buttons = new NewFormFromTemplateToolbarButton[group.Length];
                                for (int i = 0; i < buttons.Length; i++)
                                    buttons[i] = new NewFormFromTemplateToolbarButton(group[i]);
                                // One template gives a plain button; two or more are put in a
                                // ToolbarButtonGroup titled with the group text, and the rest are
                                // added at indexes 1, 2 and so on.
                                if (buttons.Length == 1)
                                {
                                    return new ControlledToolbarItem(buttons[0]);
                                } 
                                else
                                {
                                    ToolbarButtonGroup tbg = new ToolbarButtonGroup(buttons[0], 0, true);
                                    for (int i = 1; i < buttons.Length; i++)
                                        tbg.Add(buttons[i], i);
    								tbg.Text = group[0].GroupText;
    								return new ControlledToolbarItem(tbg);
                                }
                            }
                        }
                    }
                }
                return ControlledToolbarItem.EMPTY;
            }

            public IToolbarItemController CreateToolbarItemController(string name)
            {
                // No controller is supplied for Quick Start items.
                return null;
            }
        }

        /// <summary>
        /// Toolbar button that opens a new form from one template; when the template has startup
        /// options, it gets a drop-down arrow with a menu of them.
        /// </summary>
        class NewFormFromTemplateToolbarButton : ToolbarButtonBase
        {
			public NewFormFromTemplateToolbarButton(FormTemplate template)
			{
				myFormFactory = new FormFactory(template);
                myStartupOptionSource = template as IStartupOptionSource;
                // The icon is converted to a bitmap; a template without an icon keeps the button
                // text-only.
                Image img = template.Icon == null ? null : template.Icon.ToBitmap();
                if (img != null)
                    SetImage(img, true);
                Text = template.ButtonText;
                ToolTip = "Open New " + template.ButtonText + " Window";
                DefaultDisplayStyle = ToolbarItemDisplayStyle.ImageAndText;
                if (myStartupOptionSource != null)
                {
                    recreateStartupOptions();
                    myStartupOptionSource.StartupOptionsChangedEvent += new System.EventHandler(OnStartupOptionsChangedEvent);
                }
			}
            protected override void Dispose(bool disposing)
            {
                // The menu and the event subscription are released only for templates that supply
                // startup options.
                if (disposing && myStartupOptionSource != null)
                {
                    myStartupOptionSource.StartupOptionsChangedEvent -= new System.EventHandler(OnStartupOptionsChangedEvent);
                    myStartupOptionSource = null;
                    if (myDropDownMenu != null)
                        myDropDownMenu.Dispose();
                }
                base.Dispose(disposing);
            }
            private void recreateStartupOptions()
            {
                // The previous menu is disposed before a new one is built, so rebuilding on each
                // options change does not leave old menus behind.
                if (myDropDownMenu != null)
                {
                    myDropDownMenu.Dispose();
                    myDropDownMenu = null;
                }
                MenuItem[] mis = StartupOptionUtility.GetStartupOptionMenuItems(
                    myStartupOptionSource, myFormFactory.GetMakeWithStartupOptionEventHandler(), true);
                if (mis != null)
                    myDropDownMenu = new ContextMenu(mis);
                // The arrow is shown only while a menu exists, and the width is recomputed after
                // IsDropDown changes.
                IsDropDown = myDropDownMenu != null;
                SetOptimalWidth();
            }
            private void OnStartupOptionsChangedEvent(object sender, System.EventArgs e)
            {
                recreateStartupOptions();
            }
			protected override void OnClick(System.EventArgs e)
			{
                // Only a left click outside the drop-down arrow makes a form; clicks on the arrow
                // go to OnDropDown instead.
                if (WasLeftMouseDown && !IsMouseOverDropDownArrow)
                {
                    procClick();
                    base.OnClick(e);
                }
			}
            /// <summary>
            /// Programmatic clicks skip the mouse checks in OnClick and always make a form.
            /// </summary>
            protected internal override void FireClick()
            {
                procClick();
                base.FireClick();
            }
            protected override void OnDropDown()
            {
                procDropDown();
			    base.OnDropDown();
            }
            /// <summary>
            /// Unlike the menu item, the button always uses the default startup option on a plain
            /// click, even when the drop-down has items.
            /// </summary>
            private void procClick() {
                if (myStartupOptionSource == null)
                {
                    myFormFactory.Make();
                    return;
                }

                myFormFactory.Make(myStartupOptionSource.GetDefaultStartupOption());
            }
            private void procDropDown()
            {
                // The menu opens at the button's lower-left corner, just below it.
                if (myDropDownMenu != null)
                    myDropDownMenu.Show(this, new Point(0, ClientSize.Height));
            }
            private ContextMenu myDropDownMenu;
			private FormFactory myFormFactory;
            private IStartupOptionSource myStartupOptionSource;
        }

        #endregion

		/// <summary>
		/// Undoable change of the main window's maximized, minimized or normal state.
		/// </summary>
		[Serializable]
		class ChangeMainWindowStateAction : DoAndUndoUserAction
		{
			/// <summary>
			/// The public constructor names the action after the new state; the private one lets
			/// Perform pass the same name on to the reverse action.
			/// </summary>
			public ChangeMainWindowStateAction(MainForm window, FormWindowState oldState, FormWindowState newState) : this(window, oldState, newState, Describe(newState))
			{
			}
			private ChangeMainWindowStateAction(MainForm window, FormWindowState oldState, FormWindowState newState, string actionDescription)
			{
				myWindow = window;
				myNewState = newState;
				myOldState = oldState;
				myDescription = actionDescription;
			}
			public override string GetActionName() {
				return myDescription;
			}
			private static string Describe(FormWindowState state)
			{
				// Any state other than Maximized or Minimized, including Normal, is described as
				// "Restore".
				if (state == FormWindowState.Maximized) return "Maximize";
				if (state == FormWindowState.Minimized) return "Minimize";
				return "Restore";
			}
			protected override DoAndUndoUserAction Perform()
			{
				// myLastKnownState is updated before WindowState is set, and the assignment is
				// skipped when the window is already in that state.
				myWindow.myLastKnownState = myNewState;
				if (myWindow.WindowState != myNewState) myWindow.WindowState = myNewState;
				// The reverse action swaps old and new states and keeps the description, so
				// undoing "Maximize" is still named "Maximize".
				return new ChangeMainWindowStateAction(myWindow, myNewState, myOldState, myDescription);
			}
			private FormWindowState myNewState;
			private FormWindowState myOldState;
			[SerializeReferenceOnly()]
			private MainForm myWindow;
			string myDescription;
		}

		/// <summary>
		/// Closing a top-level main window, made undoable by saving its position in
		/// ApplicationMain.MainForms and its MainFormData.
		/// </summary>
		[Serializable]
		class DeleteTopLevelWindowAction : UserAction
		{
			public DeleteTopLevelWindowAction(MainForm form)
			{
				Param.NotNull(form);
				myForm = form;
			}
			public UndoAction PerformUserAction() 
			{
				// The index and data are read before Dispose so the undo can rebuild the window
				// from them.
				int index = ApplicationMain.MainForms.IndexOf(myForm);
				MainFormData mfd = myForm.MainFormData;
				myForm.Dispose();
				ApplicationMain.UpdateTitles();
				return new UndoDeleteTopLevelWindow(index, mfd);
			}
			public string GetActionName() 
			{
				return "Close Top Level Window";
			}
			[Serializable]
			class UndoDeleteTopLevelWindow : UndoAction
			{
				public UndoDeleteTopLevelWindow(int index, MainFormData mfd)
				{
					myIndex = index;
					myData = mfd;
				}
				public string GetActionName() 
				{
					return "Close Top Level Window";
				}
				public UserAction PerformUndoAction() 
				{
					// Undo builds a new MainForm from the saved data and index, and redo then acts
					// on that new form, not the disposed one.
					MainForm mf = new MainForm(ApplicationMain.Configuration, myData, myIndex);
					mf.Show();
					ApplicationMain.UpdateTitles();
					return new DeleteTopLevelWindowAction(mf);
				}
				readonly int myIndex;
				readonly MainFormData myData;
			}
			[SerializeReferenceOnly()]
			readonly MainForm myForm;
		}

		/// <summary>
		/// Undoable move or resize of the main window; Perform sets Bounds and myLastKnownBounds to
		/// the same rectangle.
		/// </summary>
		[Serializable]
		class ChangeMainWindowBoundsAction : DoAndUndoUserAction
		{
			public ChangeMainWindowBoundsAction(MainForm window, Rectangle before, Rectangle newBounds)
			{
				myWindow = window;
				myNewBounds = newBounds;
				myOldBounds = before;
			}
			public override string GetActionName() {
				return "Move or Size Window";
			}
			protected override DoAndUndoUserAction Perform() {
				myWindow.Bounds = myNewBounds;
				myWindow.myLastKnownBounds = myNewBounds;
				return new ChangeMainWindowBoundsAction(myWindow, myNewBounds, myOldBounds);
			}
			private Rectangle myNewBounds;
			private Rectangle myOldBounds;
			[SerializeReferenceOnly()]
			private MainForm myWindow;
		}

        [Serializable]
		class ChangeWindowLocationAction : DoAndUndoUserAction
		{
			/// <summary>
			/// Undoable move of a workspace window; only Location changes, so the size is not
			/// touched.
			/// </summary>
			public ChangeWindowLocationAction(Window window, Point before, Point newLocation)
			{
				myWindow = window;
				myNewLocation = newLocation;
				myOldLocation = before;
			}
			public override string GetActionName() {
				return "Move Window";
			}
			protected override DoAndUndoUserAction Perform() {
				myWindow.Location = myNewLocation;
				return new ChangeWindowLocationAction(myWindow, myNewLocation, myOldLocation);
			}
			private Point myNewLocation;
			private Point myOldLocation;
			[SerializeReferenceOnly()]
			private Window myWindow;
		}

        [Serializable]
		class ChangeWindowSizeAction : DoAndUndoUserAction
		{
			/// <summary>
			/// Undoable resize of a workspace window; it sets NormalBounds rather than Location.
			/// </summary>
			public ChangeWindowSizeAction(Window window, Rectangle before, Rectangle newBounds)
			{
				myWindow = window;
				myNewBounds = newBounds;
				myOldBounds = before;
			}
			public override string GetActionName() {
				return "Size Window";
			}
			protected override DoAndUndoUserAction Perform() {
				myWindow.NormalBounds = myNewBounds;
				return new ChangeWindowSizeAction(myWindow, myNewBounds, myOldBounds);
			}
			private Rectangle myNewBounds;
			private Rectangle myOldBounds;
			[SerializeReferenceOnly()]
			private Window myWindow;
		}

        /// <summary>
        /// Undoable change of the windows' stacking order in a workspace, held as a permutation
        /// vector.
        /// </summary>
        [Serializable]
		class ChangeWindowZOrderAction : DoAndUndoUserAction, System.Runtime.Serialization.IDeserializationCallback
		{
			public ChangeWindowZOrderAction(Workspace workspace, int[] changeVector, bool firstTime)
			{
				myWorkspace = workspace;
				myChangeVector = changeVector;
				myFirstTime = firstTime;
			}
			void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender)
			{
				// A deserialized action has myFirstTime cleared, so performing it always applies
				// the vector.
				myFirstTime = false;
			}
			protected override DoAndUndoUserAction Perform()
			{
				// While myFirstTime is true, Perform does not call SetZOrder and only builds the
				// reverse action; that reverse action is created with firstTime false, so it
				// applies.
				if (!myFirstTime) {
					myFirstTime = false;
					myWorkspace.SetZOrder(myChangeVector);
				}
				// The reverse vector is the inverse permutation: for changeVector [2,0,1] the loop
				// sets otherVector[2]=0, otherVector[0]=1, otherVector[1]=2, giving [1,2,0]. The
				// input must be a permutation of 0 to Length-1, or indexing fails or entries stay
				// 0.
				int[] otherVector = new int[myChangeVector.Length];
				for(int i = 0; i < otherVector.Length; i++) {
					otherVector[myChangeVector[i]] = i;
				}
				return new ChangeWindowZOrderAction(myWorkspace, otherVector, false);
			}
			public override string GetActionName() 
			{
				return "Change Active Window";
			}
			[SerializeReferenceOnly()]
			private Workspace myWorkspace;
			private int[] myChangeVector;
			private bool myFirstTime;
		}

        [Serializable]
		class MyChangeWorkspaceAction : DoAndUndoUserAction
		{
			public MyChangeWorkspaceAction(MainForm mainForm, int workspaceToSelect)
			{
				myMainForm = mainForm;
				myWorkspaceToSelect = workspaceToSelect;
			}
			public override string GetActionName() {
				return "Change Page";
			}
			/// <summary>
			/// The current index is saved before switching, so the reverse action returns to the
			/// page that was active.
			/// </summary>
			protected override DoAndUndoUserAction Perform()
			{
				int current = myMainForm.ActiveWorkspaceIndex;
				myMainForm.ActiveWorkspaceIndex = myWorkspaceToSelect;
				return new MyChangeWorkspaceAction(myMainForm, current);
			}
			private int myWorkspaceToSelect;
			[SerializeReferenceOnly()]
			private MainForm myMainForm;
		}

        /// <summary>
        /// Undoable duplication of a window into its owner workspace.
        /// </summary>
        [Serializable]
		class CloneWindowUserAction : UserAction {
			public CloneWindowUserAction(Window window, Kit kit, Workspace workspace) 
			{
				myWindow = window; myKit = kit; myWorkspace = workspace;
			}
			public string GetActionName() {
				return "Duplicate Window";
			}
			public UndoAction PerformUserAction() {
				// The clone is built with the stored kit and added to the owner of the source
				// window.
				Window clone = new Window(myWindow, myKit);
				myWindow.Owner.Windows.Add(clone);
				AvalancheForm af = clone.AvalancheForm;
				if (af is UpdateableForm) 
				{
					// Updateable forms are filled with the last update data that myWorkspace holds
					// for the form's template.
					UpdateFormData ufd = myWorkspace.GetLastUpdateFormData(af.Template);
					((UpdateableForm)af).Update(ufd);
				}
				return new UndoCloneWindowAction(this, clone);
			}
			[Serializable]
			class UndoCloneWindowAction : UndoAction {
				public UndoCloneWindowAction(CloneWindowUserAction action, Window createdWindow) 
				{
					myAction = action;
					myWindow = createdWindow;
				}
				public string GetActionName() {
					return "Duplicate Window";
				}
				public UserAction PerformUndoAction() {
					// delete the clone!
					Workspace workspace = myWindow.Owner;
					workspace.Windows.Remove(myWindow);
					myWindow.Dispose();
					return myAction;
				}
				[SerializeReferenceOnly()]
				readonly Window myWindow;
				readonly CloneWindowUserAction myAction;
			}
			[SerializeReferenceOnly()]
			readonly Window myWindow;
			[SerializeReferenceOnly()]
			readonly Workspace myWorkspace;
			[AppDomainLifetime()]
			readonly Kit myKit;
		}
	}
}
