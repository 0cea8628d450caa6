/*
 * Handles the main window's menu and window events. New child windows get a randomly placed
 * rectangle. Plugin and print sections of the menus are rebuilt on popup by clearing the items
 * between a start and end tag item and inserting the active child's items. Title bar, rename and
 * close requests go through the undo buffer as actions. After a credentials dialog, form templates
 * are enabled or disabled to match the new enablements, their windows are reloaded, and every main
 * form is refreshed. The undo/redo menu items and toolbar buttons are kept in step with the undo
 * buffer.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.CCS;
using DalleZo.Avalanche.DDE;
using DalleZo.Avalanche.Alerts;
using DalleZo.Avalanche.Printing;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.KitSupport;
using LorleZo;


namespace AvalancheUI
{
	public partial class MainForm : System.Windows.Forms.Form, DomObjectContainer, DomObject, IToolbarSource
	{
		/// <summary>
		/// Offsets are drawn from the first third of the client area and the size is two thirds, so
		/// the rectangle's right and bottom edges stay inside the client area. Example: a 900x600
		/// client gives x in 0..299, y in 0..199 and a 600x400 size. Random.Next(0) returns 0, so a
		/// client narrower than 3 pixels gives an offset of 0.
		/// </summary>
		public Rectangle GetGoodNewWindowRect()
		{
			Size mdiClientSize = myClientArea.ClientSize;
			int x = myRandom.Next(mdiClientSize.Width/3);
			int y = myRandom.Next(mdiClientSize.Height/3);

			int width = mdiClientSize.Width*2/3;
			int height = mdiClientSize.Height*2/3;

			return new Rectangle(x, y, width, height);
		}
		private Rectangle GetMdiClientBounds()
		{
			return myClientArea.ClientRectangle;
		}
		private void OnWindowUpdateRequested(FormTemplate template, UpdateFormData updateData)
		{
			ActiveWorkspace.UpdateAll(template, updateData);
		}
		private void OnWindowLinkRequested(Window window, string link)
		{
			DoOpenUrl(link, true);
		}

		/// <summary>
		/// The close is executed as a DeleteWindowAction through the undo buffer rather than
		/// closing the form directly, so it is recorded like other undoable user actions.
		/// </summary>
		private void OnUserClosingWindow(Window window)
		{
			UndoBuffer.Get.Execute(new DeleteWindowAction(window));
		}
		/// <summary>
		/// i never advances: each RemoveAt shifts later items down, and endTag.Index drops by one,
		/// until the end tag sits right after the start tag. Example: start at 2, end at 5 removes
		/// index 3 twice, and the end tag ends at 3. Both tags must belong to removeFrom. A null
		/// argument makes the call a no-op.
		/// </summary>
		private void RemoveMenuItemsBetweenTags(MenuItem.MenuItemCollection removeFrom, MenuItem startTag, MenuItem endTag)
		{
			if (removeFrom == null || startTag == null || endTag == null)
				return;
			for(int i = startTag.Index+1 ; i < endTag.Index ; )
				removeFrom.RemoveAt(i);
		}
		/// <summary>
		/// Each item is added at the end tag's current index, which pushes the tag one place right,
		/// so the items land in array order just before it. A null array leaves the section as it
		/// is.
		/// </summary>
		private void InsertMenuItemsBeforeTag(MenuItem.MenuItemCollection insertInto, MenuItem endTag, MenuItem[] toInsert)
		{
			if (insertInto == null || endTag == null)
				return;
			if(toInsert == null)
				return;
			foreach(MenuItem mi in toInsert)
				insertInto.Add(endTag.Index, mi);
		}
		/// <summary>
		/// Removal comes first so items from a previously active child are not kept next to the new
		/// ones. A null toInsert therefore leaves the section empty.
		/// </summary>
		private void AdjustMenuItemsBetweenTags(MenuItem.MenuItemCollection toAdjust, MenuItem startTag, MenuItem endTag, MenuItem[] toInsert)
		{
			RemoveMenuItemsBetweenTags(toAdjust, startTag, endTag);
			InsertMenuItemsBeforeTag(toAdjust, endTag, toInsert);
		}
		/// <summary>
		/// Print items depend on the active child and on the forms of all windows in the active
		/// workspace. They are rebuilt each time the File menu opens.
		/// </summary>
		private void AdjustPrintMenuItems()
		{
			MenuItem[] printItems = PrintManager.Instance.GetMenuItems(ActiveMdiChild, GetAllPrintTargets());
			AdjustMenuItemsBetweenTags(myFileMenuItem.MenuItems, myPrintStartMenuItem, myPrintEndMenuItem, printItems);
		}
		/// <summary>
		/// Element i holds the form of window i of the active workspace. An empty workspace gives
		/// an empty array. An active workspace is required.
		/// </summary>
		private object[] GetAllPrintTargets()
		{
			int windowsCount = ActiveWorkspace.Windows.Count;
			object[] printTargets = new object[windowsCount];
			for (int i = 0; i < windowsCount; i++)
				printTargets[i] = ActiveWorkspace.Windows[i].Form;
			return printTargets;
		}
		/// <summary>
		/// Skipped while the form is disposing. MergeTopLevelMenus runs only after the tagged
		/// section has been replaced.
		/// </summary>
		private void AdjustTopLevelPluginMenuItems()
		{
			if (Disposing)
				return;
			AvalancheForm childAf = ActiveMdiChild as AvalancheForm;
			MenuItem[] menuItems = childAf == null ? null : childAf.TopLevelMenuItems;
			AdjustMenuItemsBetweenTags(Menu.MenuItems, myActivePluginStartTagMenuItem, myActivePluginEndTagMenuItem, menuItems);
			MergeTopLevelMenus();
		}
		private void AdjustFilePluginMenuItems()
		{
			AvalancheForm childAf = ActiveMdiChild as AvalancheForm;
			MenuItem[] menuItems = childAf == null ? null : childAf.FileMenuItems;
			AdjustMenuItemsBetweenTags(myFileMenuItem.MenuItems, myFilePluginStartTagMenuItem, myFilePluginEndTagMenuItem, menuItems);
		}
		/// <summary>
		/// Image export needs an AvalancheForm child that does not implement INonExportableAsImage.
		/// Window export needs only an AvalancheForm child.
		/// </summary>
		private void AdjustExportPluginMenuItems()
		{
			AvalancheForm childAf = ActiveMdiChild as AvalancheForm;
			MenuItem[] menuItems = childAf == null ? null : childAf.ExportMenuItems;
			AdjustMenuItemsBetweenTags(myExportMenuItem.MenuItems, myExportPluginStartTagMenuItem, myExportPluginEndTagMenuItem, menuItems);

			INonExportableAsImage non = ActiveMdiChild as INonExportableAsImage;
			myExportImageMenuItem.Enabled = childAf != null && non == null;
			myExportWindowMenuItem.Enabled = childAf != null;
		}
		/// <summary>
		/// A child implementing EditMenuUpdater is asked to update its edit menu before the section
		/// is rebuilt. The separator shows only when at least one plugin item was inserted.
		/// </summary>
		private void AdjustEditPluginMenuItems()
		{
			AvalancheForm childAf = ActiveMdiChild as AvalancheForm;
			MenuItem[] menuItems = childAf == null ? null : childAf.EditMenuItems;
			if(childAf is EditMenuUpdater)
				((EditMenuUpdater)childAf).UpdateEditMenu();
			AdjustMenuItemsBetweenTags(myEditMenuItem.MenuItems, myEditPluginStartTagMenuItem, myEditPluginEndTagMenuItem, menuItems);
			myEditMenuSeparator.Visible = menuItems != null && menuItems.Length > 0;
		}
		/// <summary>
		/// The getter yields NotSet when there is no active window, so no title bar check mark is
		/// set. The setter assumes an active window exists.
		/// </summary>
		public FormTitleBarStyle FormTitleBarStyle_ActiveForm
		{
			get
			{
				if(ActiveWorkspace.ActiveWindow != null)
					return ActiveWorkspace.ActiveWindow.FormTitleBarStyle;
				else 
					return FormTitleBarStyle.NotSet;
			}
			set
			{
				ActiveWorkspace.ActiveWindow.FormTitleBarStyle = value;
			}
		}
		/// <summary>
		/// Null when there is no active workspace, or when that workspace has no active window.
		/// </summary>
		private Window ActiveWindow
		{
			get
			{
				if(ActiveWorkspace == null)
					return null;
				if(ActiveWorkspace == null)
					return null;
				return ActiveWorkspace.ActiveWindow;
			}
		}

		private void OnSetNormalTitleBar(object sender, EventArgs args)
		{
			SetActiveWindowTitleBarStyle(FormTitleBarStyle.Normal);
		}
		private void OnSetSmallTitleBar(object sender, EventArgs args)
		{
			SetActiveWindowTitleBarStyle(FormTitleBarStyle.Small);
		}
		private void OnHideTitleBar(object sender, EventArgs args)
		{
			SetActiveWindowTitleBarStyle(FormTitleBarStyle.Hidden);
		}
		/// <summary>
		/// An action is queued only when the style actually differs, so choosing the current style
		/// adds no undo entry. An active window is required.
		/// </summary>
		private void SetActiveWindowTitleBarStyle(FormTitleBarStyle style)
		{
			FormTitleBarStyle oldStyle = ActiveWindow.FormTitleBarStyle;
			if(oldStyle != style)
				UndoBuffer.Get.Execute(new ChangeWindowTitleBarStyleAction(ActiveWindow, oldStyle, style));
		}
		private void OnSetNormalTitleBarForAllWindows(object sender, EventArgs args)
		{
			SetAllWindowsTitleBarStyle(FormTitleBarStyle.Normal);
		}
		private void OnSetSmallTitleBarForAllWindows(object sender, EventArgs args)
		{
			SetAllWindowsTitleBarStyle(FormTitleBarStyle.Small);
		}
		private void OnHideTitleBarForAllWindows(object sender, EventArgs args)
		{
			SetAllWindowsTitleBarStyle(FormTitleBarStyle.Hidden);
		}
		/// <summary>
		/// The all-windows submenu takes its check marks from Window.DefaultFormTitleBarStyle, not
		/// from any single window.
		/// </summary>
		private void SetAllWindowsTitleBarStyle(FormTitleBarStyle style)
		{
			UndoBuffer.Get.Execute(new ChangeAllWindowsTitleBarStyle(style, ApplicationMain.Configuration));
		}
		/// <summary>
		/// The input box is prefilled with the current caption. Cancelling does nothing. The result
		/// is trimmed, and an empty or whitespace-only entry becomes null, which the prompt
		/// presents as the default caption.
		/// </summary>
		private void OnMyWindowRenameMenuItem_Click(object sender, EventArgs e)
		{
			Window window = ActiveWindow;
			if (window != null)
			{
				string oldCaption = window.Caption;
				string newCaption = oldCaption;
				if (InputBox.Execute("Rename window (empty for default caption)", "New name :", ref newCaption, window.Form))
				{
					string normalizedNewCaption = newCaption.Trim();
					if (normalizedNewCaption.Length == 0)
						normalizedNewCaption = null;
					UndoBuffer.Get.Execute(new RenameWindowUserAction(ActiveWindow, normalizedNewCaption));
				}
			}
		}

		/// <summary>
		/// At most one item is checked, and none when there is no active window (NotSet).
		/// </summary>
		private void myWindowTitleBarMenuItem_Popup(object sender, EventArgs e)
		{
			myWindowTitleBarNormalMenuItem.Checked = FormTitleBarStyle_ActiveForm == FormTitleBarStyle.Normal;
			myWindowTitleBarSmallMenuItem.Checked = FormTitleBarStyle_ActiveForm == FormTitleBarStyle.Small;
			myWindowTitleBarHiddenMenuItem.Checked = FormTitleBarStyle_ActiveForm == FormTitleBarStyle.Hidden;
		}

		private void myAllWindowsTitleBarMenuItem_Popup(object sender, EventArgs e)
		{
			myAllWindowsTitleBarNormalMenuItem.Checked = Window.DefaultFormTitleBarStyle == FormTitleBarStyle.Normal;
			myAllWindowsTitleBarSmallMenuItem.Checked = Window.DefaultFormTitleBarStyle == FormTitleBarStyle.Small;
			myAllWindowsTitleBarHiddenMenuItem.Checked = Window.DefaultFormTitleBarStyle == FormTitleBarStyle.Hidden;
		}

		/// <summary>
		/// The email-image item needs an active child that is exportable as an image and not
		/// minimized. The null test comes first, so the later checks never touch a null form.
		/// </summary>
		private void myFileMenuItem_Popup(object sender, System.EventArgs e)
		{
			AdjustPrintMenuItems();
			AdjustFilePluginMenuItems();
			AdjustMRUListMenuItems();
			AvalancheForm activeForm = ActiveAvalancheForm;
			bool enableExportWindowAsEMailImageMenuItem =
				//There is an active child at least
				(activeForm != null) && 
				!(activeForm is INonExportableAsImage) && 
				//Window must not be minimized
				activeForm.WindowState != System.Windows.Forms.FormWindowState.Minimized;

			myEmailWindowImageMenuItem.Enabled = enableExportWindowAsEMailImageMenuItem;
			
			// Example: with a maximum of 3 top-level windows and 3 main forms open, the item is
			// disabled.
			myNewTopLevelWindowMenuItem.Enabled = ApplicationMain.MainForms.Count < EnablementsHandler.Instance.MaxAllowedTopLevelWindows;
		}
		private void myExportMenuItem_Popup(object sender, EventArgs e)
		{
			AdjustExportPluginMenuItems();
		}
		private int ReloadWindowsByTemplateMoniker(string moniker)
		{
			// This early exit looks only at whether there is an active workspace. Windows in every
			// non-suspended workspace are reloaded below, even if the active workspace has none.
			if (ActiveWorkspace == null)
				return 0;

			int count = 0;

			// While the flag is set, MDI child activation events raised by reparenting are
			// ignored. The finally block clears it even if a reload throws. Each matching window
			// is suspended, woken up and reparented to this form, and the count of reloaded
			// windows is returned.
			try
			{
				myIgnoreOnMdiChildActivateEvent = true;

				bool fromActiveWorkspace;
				foreach (Workspace workspace in ApplicationMain.Configuration.Workspaces)
					if (!workspace.Suspended)
					{
						Window[] windows = workspace.FindAllWindowsFromTemplate(moniker, out fromActiveWorkspace);
						foreach (Window window in windows)
						{
							// Only forms in the active workspace have a toolbar to deactivate
							// before they are suspended.
							if (workspace == ActiveWorkspace && window.Form is IToolbarSource)
								myToolbarManager.Deactivate(window.Form as IToolbarSource);
							window.Suspend();
							window.WakeUp();
							window.Form.MdiParent = this;
							count++;
						}
					}
			}
			finally
			{
				myIgnoreOnMdiChildActivateEvent = false;
			}
			return count;
		}
		/// <summary>
		/// Returns true only when at least one window was reloaded. It returns false when no
		/// template has that moniker or no window uses it. On enable, a New-window item is added
		/// for templates shown in menus, and the template is registered with the undo buffer under
		/// its type's full name.
		/// </summary>
		private bool SetTemplateWindowsEnabled(bool enable, string moniker)
		{
			if(enable)
			{
				PlugInManager.Instance.EnableFormTemplate(moniker);
				FormTemplate templ = PlugInManager.Instance.FindFormTemplate(moniker);
				if(templ != null && templ.ShowInMenus)
					myNewWindowMenuItem.MenuItems.Add(new NewFormFromTemplateMenuItem(templ));
				if(templ != null)
				{
					UndoBuffer.Get.RegisterObjectKeyMapping(templ.GetType().FullName, templ);
					return ReloadWindowsByTemplateMoniker(moniker) != 0;
				}
			}
			else
			{
				// The template is looked up before it is disabled. Its menu item is found by
				// matching text, and only the first match is removed and disposed. The break stops
				// the foreach right after the collection is modified.
				FormTemplate templ = PlugInManager.Instance.FindFormTemplate(moniker);
				PlugInManager.Instance.DisableFormTemplate(moniker);
				if(templ != null && templ.ShowInMenus)
				{
					foreach(MenuItem mi in myNewWindowMenuItem.MenuItems)
					{
						if(templ.MenuItemText == mi.Text)
						{
							myNewWindowMenuItem.MenuItems.Remove(mi);
							mi.Dispose();
							break;
						}
					}
				}
				if(templ != null)
					return ReloadWindowsByTemplateMoniker(moniker) != 0;
			}
			return false;
		}

		/// <summary>
		/// Every enablement flag is captured before the dialog, so each can be compared afterwards
		/// to detect a turn-on or turn-off transition.
		/// </summary>
		private void OnDataSourcePropertiesMenuItemClicked(object sender, EventArgs e)
		{
			string oldUsername = EnablementsHandler.Instance.Username;
			string oldPassword = EnablementsHandler.Instance.Password;
			bool wasTimeAndSales = EnablementsHandler.Instance.AllowTimeAndSales;
			bool wasMaps = EnablementsHandler.Instance.AllowWeatherMaps;
			bool wasFootprint = EnablementsHandler.Instance.AllowFootprint;
			bool wasMarketProfile = EnablementsHandler.Instance.AllowMarketProfile;
			bool wasMarketDepth = EnablementsHandler.Instance.AllowMarketDepth;
			bool wasTradingQuarevia = EnablementsHandler.Instance.AllowTradingQUAREVIA;
			bool wasQuotesBoard = EnablementsHandler.Instance.AllowQuotesBoard;
			bool wasQuotesGrid = EnablementsHandler.Instance.AllowQuotesGrid;
			bool wasCharts = EnablementsHandler.Instance.AllowCharts;
			bool wasDataTable = EnablementsHandler.Instance.AllowDataTable;
			bool wasOptionBoard = EnablementsHandler.Instance.AllowOptionBoard;
			bool wasOptionSource = EnablementsHandler.Instance.AllowOptionSource;
			bool wasCashGrain = EnablementsHandler.Instance.AllowCashGrain;

			//KitParameters (theme parameters are persited by KitParametersFacet on modify, restore only if not succeed)
			KitParametersFacet facet = (KitParametersFacet)ApplicationMain.Kit;
			// A clone is kept so the kit parameters can be put back if fetching enablements fails.
			KitParameters kitParamsOriginal = (KitParameters)facet.KitParameters.Clone();

			IConnectionStatus igcstatus = ApplicationMain.Kit as IConnectionStatus;
			// The connection status is captured before the dialog opens. It is Unknown when the
			// kit does not implement IConnectionStatus.
			EConnectionStatus currentCstatus = igcstatus != null ? igcstatus.ConnectionStatus : EConnectionStatus.Unknown;

			EnablementsHandler.EnablementsResult result;
			// Cancelling the dialog returns at once. Unchanged credentials also return, but only
			// when the kit reports a status other than Connecting or Connected. Otherwise
			// enablements are fetched again, and the dialog is shown again while the result is
			// NotAuthorized.
			do
			{
				if (EnablementsHandler.Instance.InvokeDataSourcePropsDialog() == false)
					return;
				else if (EnablementsHandler.Instance.Username == oldUsername && EnablementsHandler.Instance.Password == oldPassword
					&& igcstatus != null && igcstatus.ConnectionStatus != EConnectionStatus.Connecting && igcstatus.ConnectionStatus != EConnectionStatus.Connected)
					return;
				//credentials changed
				result = EnablementsHandler.Instance.GetEnablements(null, true, false, GetRouteMap());

				// On failure, the old credentials and kit parameters are restored only if the
				// connection was not Connected before the dialog. The method returns either way,
				// so no enablement change below is applied.
				if (result == EnablementsHandler.EnablementsResult.Failed)
				{
					//restore old credentials !
					if (currentCstatus != EConnectionStatus.Connected)
					{
						EnablementsHandler.Instance.Username = oldUsername;
						EnablementsHandler.Instance.Password = oldPassword;
						EnablementsHandler.Instance.SaveUserParameters();
						facet.KitParameters = kitParamsOriginal;
					}
					return;
				}
			}
			while(result == EnablementsHandler.EnablementsResult.NotAuthorized);

			// DDE is switched from AllowDDE only after a successful fetch.
			DDEform.Instance.DdeEnabled = (EnablementsHandler.Instance.AllowDDE ? DdeEnablements.Yes : DdeEnablements.No);
			// somethingChanged turns true when any template change reloads windows.
			// CCSFieldsChanged turns true only when a disabled template reloads windows, or when
			// weather maps are turned on. Example: turning Footprint off with two open Footprint
			// windows sets both flags, while turning it on sets only somethingChanged.
			bool somethingChanged = false;
			bool CCSFieldsChanged = false;
            bool templateWindowCoercedToZero;
			//Time and Sales Enablements Change
			if(EnablementsHandler.Instance.AllowTimeAndSales && !wasTimeAndSales)
				somethingChanged |= SetTemplateWindowsEnabled(true, "DalleZo.Avalanche.TimeAndSales.TimeAndSalesTemplate");
			else if(!EnablementsHandler.Instance.AllowTimeAndSales && wasTimeAndSales)
			{
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "DalleZo.Avalanche.TimeAndSales.TimeAndSalesTemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
			}
			//Footprint Enablements Change
			if(EnablementsHandler.Instance.AllowFootprint && !wasFootprint)
				somethingChanged |= SetTemplateWindowsEnabled(true, "DalleZo.Footprint.FootprintTemplate");
			else if(!EnablementsHandler.Instance.AllowFootprint && wasFootprint)
			{
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "DalleZo.Footprint.FootprintTemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
			}
			//Market Profile Enablements Change
			if(EnablementsHandler.Instance.AllowMarketProfile && !wasMarketProfile)
				somethingChanged |= SetTemplateWindowsEnabled(true, "DalleZo.Avalanche.MarketProfile.MarketProfileTemplate");
			else if(!EnablementsHandler.Instance.AllowMarketProfile && wasMarketProfile)
			{
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "DalleZo.Avalanche.MarketProfile.MarketProfileTemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
			}
			//Market Depth Enablements Change
			if(EnablementsHandler.Instance.AllowMarketDepth && !wasMarketDepth)
				somethingChanged |= SetTemplateWindowsEnabled(true, "DalleZo.Avalanche.MarketDepth.MarketDepthTemplate");
			else if(!EnablementsHandler.Instance.AllowMarketDepth && wasMarketDepth)
			{
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "DalleZo.Avalanche.MarketDepth.MarketDepthTemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
			}
			//Trading QUAREVIA Enablements Change
			if(EnablementsHandler.Instance.AllowTradingQUAREVIA && !wasTradingQuarevia)
				somethingChanged |= SetTemplateWindowsEnabled(true, "DalleZo.Avalanche.TradingQUAREVIA.TradingQUAREVIATemplate");
			else if(!EnablementsHandler.Instance.AllowTradingQUAREVIA && wasTradingQuarevia)
			{
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "DalleZo.Avalanche.TradingQUAREVIA.TradingQUAREVIATemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
			}
			//WeatherMaps Enablements Change
			if (EnablementsHandler.Instance.AllowWeatherMaps != wasMaps)
			{
				// Weather maps have no template. Any change forces a refresh, and only turning
				// them on marks CCS fields as changed.
				somethingChanged = true;
				CCSFieldsChanged |= EnablementsHandler.Instance.AllowWeatherMaps;
			}
			//QuotesBoard Enablements Change
			if(EnablementsHandler.Instance.AllowQuotesBoard && !wasQuotesBoard)
			{
				// Quotes board enablement turns three templates on or off together.
				somethingChanged |= SetTemplateWindowsEnabled(true, "DalleZo.Avalanche.QuotesPlugIn.QuotesPlugInFormTemplate");
				somethingChanged |= SetTemplateWindowsEnabled(true, "DalleZo.Avalanche.SpreadCalculator.SpreadCalcTemplate");
				somethingChanged |= SetTemplateWindowsEnabled(true, "DalleZo.Avalanche.StripCalculator.StripCalcTemplate");
			}
			else if(!EnablementsHandler.Instance.AllowQuotesBoard && wasQuotesBoard)
			{
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "DalleZo.Avalanche.QuotesPlugIn.QuotesPlugInFormTemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "DalleZo.Avalanche.SpreadCalculator.SpreadCalcTemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "DalleZo.Avalanche.StripCalculator.StripCalcTemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
			}
			//QuotesGrid Enablements Change
			if(EnablementsHandler.Instance.AllowQuotesGrid && !wasQuotesGrid)
				somethingChanged |= SetTemplateWindowsEnabled(true, "DalleZo.Avalanche.QuotesGrid.QuotesGridTemplate");
			else if(!EnablementsHandler.Instance.AllowQuotesGrid && wasQuotesGrid)
			{
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "DalleZo.Avalanche.QuotesGrid.QuotesGridTemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
			}
			//Charts Template Change
			if (EnablementsHandler.Instance.AllowCharts && !wasCharts)
			{
				somethingChanged |= SetTemplateWindowsEnabled(true, "Avalanche.Application.Charts.ChartsTemplate");
				// The forward curves result is ignored in both branches, so only the charts
				// template affects the flags.
				SetTemplateWindowsEnabled(true, "Avalanche.Application.Charts.ForwardCurvesTemplate");
			}
			else if (!EnablementsHandler.Instance.AllowCharts && wasCharts)
			{
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "Avalanche.Application.Charts.ChartsTemplate");
				SetTemplateWindowsEnabled(false, "Avalanche.Application.Charts.ForwardCurvesTemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
			}
			//DataTable Template Change
			if (EnablementsHandler.Instance.AllowDataTable && !wasDataTable)
				somethingChanged |= SetTemplateWindowsEnabled(true, "DalleZo.Avalanche.HistoricData.HistoricDataTemplate");
			else if (!EnablementsHandler.Instance.AllowDataTable && wasDataTable)
				{
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "DalleZo.Avalanche.HistoricData.HistoricDataTemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
				}
			//OptionBoard Template Change
			if (EnablementsHandler.Instance.AllowOptionBoard && !wasOptionBoard)
				somethingChanged |= SetTemplateWindowsEnabled(true, "DalleZo.Avalanche.OptionBoard.OptionBoardTemplate");
			else if (!EnablementsHandler.Instance.AllowOptionBoard && wasOptionBoard)
				{
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "DalleZo.Avalanche.OptionBoard.OptionBoardTemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
				}
			//OptionSource Template Change
			if (EnablementsHandler.Instance.AllowOptionSource && !wasOptionSource)
				somethingChanged |= SetTemplateWindowsEnabled(true, "DalleZo.Avalanche.OptionSource.OSFormTemplate");
			else if (!EnablementsHandler.Instance.AllowOptionSource && wasOptionSource)
			{
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "DalleZo.Avalanche.OptionSource.OSFormTemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
			}
			//CashGrain Template Change
			if (EnablementsHandler.Instance.AllowCashGrain && !wasCashGrain)
				somethingChanged |= SetTemplateWindowsEnabled(true, "DalleZo.Avalanche.CashGrainPlugin.CashGrainTemplate");
			else if (!EnablementsHandler.Instance.AllowCashGrain && wasCashGrain)
			{
				templateWindowCoercedToZero = SetTemplateWindowsEnabled(false, "DalleZo.Avalanche.CashGrainPlugin.CashGrainTemplate");
				somethingChanged |= templateWindowCoercedToZero;
				CCSFieldsChanged |= templateWindowCoercedToZero;
			}
			//Adjust conFiguration ::MainForms
			if (EnablementsHandler.Instance.MaxAllowedTopLevelWindows < ApplicationMain.MainForms.Count)
			{
				// This form is removed from a copy of the list, so it is never closed. The copy is
				// then reversed so the last-listed forms close first. Example: a maximum of 2 with
				// forms [A, B, this, D] gives toBeClosed 2, the list [D, B, A], and D and B are
				// disposed.
				int toBeClosed = ApplicationMain.MainForms.Count - EnablementsHandler.Instance.MaxAllowedTopLevelWindows;
				ArrayList mainForms = new ArrayList(ApplicationMain.MainForms);
				mainForms.Remove(this);
				mainForms.Reverse();
				for (int i = 0; i < toBeClosed; i++)
				{
					MainForm mf = (MainForm)mainForms[i];
					mf.Dispose();
				}
				SetConfigurationModified();
				ApplicationMain.UpdateTitles();
			}
			//Refresh all windows (so that they reload or not depending on new enablements)
			if(somethingChanged)
			{
				// Every main form is refreshed, and only this one re-activates its workspace.
				foreach (MainForm mf in ApplicationMain.MainForms)
					mf.RefreshAfterEnablementsChange(mf == this);
			}

			bool isModified;
			if(CCSFieldsChanged)
			{
				// The undo history is cleared after disabled templates reload windows. The
				// modified state read beforehand is applied again, so a configuration that was
				// modified stays marked.
				isModified = Modified;
				UndoBuffer.Get.ClearAllActions();
				if(isModified)
					SetConfigurationModified();
			}

			//1. remove all CCS fields (if any)
			RecordAnalyticsManager.Instance.RemoveCCSFields(CCSManager.Instance.Fields);

			//2. Reinitialize the CCS Manager
			CCSManager.Instance.Deinitialize();
			// The CCS fields are removed, the manager is reinitialized and the fields are added
			// back. These steps run after every successful fetch, whether or not any enablement
			// changed.
			CCSManager.Instance.Initialize();

			//3. Add CCS fields (that depend on enablements)
			RecordAnalyticsManager.Instance.AddCCSFields(CCSManager.Instance.Fields);
			
			//4. Adjust Credentials for Shared List Manager
			DalleZo.Avalanche.SharedSymbolsLists.SharedSymbolsListsManager.Instance.SetCredentials(EnablementsHandler.Instance.Username, EnablementsHandler.Instance.Password);

			//5. Perform an initial load (if any CCS fields)
			DalleZo.Avalanche.SharedSymbolsLists.SharedSymbolsListsManager.Instance.InitialLoad();

			// The new credentials are written into the kit parameters, which must be
			// SimpleKitParameters. They are assigned back through the facet's setter.
			SimpleKitParameters skp = facet.KitParameters as SimpleKitParameters;
			skp.Username = EnablementsHandler.Instance.Username;
			skp.Password = EnablementsHandler.Instance.Password;

			facet.KitParameters = skp;			
		}
		/// <summary>
		/// The workspace is cleared without activation and toolbars are deactivated first. The
		/// Quick Start toolbar, the template menus and the start menu are then rebuilt for the new
		/// enablements. Toolbars are reactivated and the original workspace is restored, and
		/// activation happens only when activate is true.
		/// </summary>
		private void RefreshAfterEnablementsChange(bool activate)
		{
			Workspace initialWorkspace = myViewedWorkspace;

			//set active workspace to null without activating, so that toolbars are recreated on the new active workspace
			SetWorkspace(null, false);

			myToolbarManager.Deactivate(this);

			myToolbarManager.RemoveToolbar("Quick Start");
			InitializeTemplateMenus();
			myQuickStartToolbarDefiner = new QuickStartToolbarDefiner();
			FillPlugInStartMenu(myNewWindowMenuItem);
			
			myToolbarManager.Activate(this);

			SetWorkspace(initialWorkspace, activate);
		}

		/// <summary>
		/// Parameters are replaced and the configuration is marked modified only when the dialog
		/// returns OK and the data differs from the current parameters.
		/// </summary>
		private void OnAlertsNotificationPropertiesClicked(object sender, EventArgs e)
		{
			AlertsOptionsDialog dlg = new AlertsOptionsDialog();
			dlg.SetData(AlertsManager.Instance.NotificationParams);
			if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				if (!(AlertsManager.Instance.NotificationParams.Equals(dlg.GetData())))
				{
					AlertsManager.Instance.NotificationParams = dlg.GetData();
					SetConfigurationModified();
				}
			}
		}
        private void OnCheckForUpdatesClicked(object sender, EventArgs e)
        {
            UpdatesChecker.CheckFromAppMenu(this);
        }
		/// <summary>
		/// The toolbar buttons are updated only when myProxies is non-null. The title and menu
		/// items are always updated.
		/// </summary>
		internal void OnUndoBufferChanged()
		{
			UpdateTitle();
			UpdateUndoRedoMenuItems();
			if (myProxies != null) UpdateUndoRedoButtons();
		}
		/// <summary>
		/// Each enabled item's text is the verb followed by the top action's name, and it returns
		/// to the bare verb when nothing is available.
		/// </summary>
		private void UpdateUndoRedoMenuItems()
		{
			if (UndoBuffer.Get.CanUndo())
			{
				myUndoMenuItem.Enabled = true;
				myUndoMenuItem.Text = "Undo " + UndoBuffer.Get.GetTopUndoActionName();
			}
			else
			{
				myUndoMenuItem.Enabled = false;
				myUndoMenuItem.Text = "Undo";
			}
			if (UndoBuffer.Get.CanRedo())
			{
				myRedoMenuItem.Enabled = true;
				myRedoMenuItem.Text = "Redo " + UndoBuffer.Get.GetTopRedoActionName();
			}
			else
			{
				myRedoMenuItem.Enabled = false;
				myRedoMenuItem.Text = "Redo";
			}
		}
		/// <summary>
		/// Same rule as the menu items, but the tooltips read "Nothing to Undo" or "Nothing to
		/// Redo" when disabled.
		/// </summary>
		private void UpdateUndoRedoButtons()
		{
			if (UndoBuffer.Get.CanUndo())
			{
				myUndoButton.Enabled = true;
				myUndoButton.ToolTip = "Undo " + UndoBuffer.Get.GetTopUndoActionName();
			}
			else
			{
				myUndoButton.Enabled = false;
				myUndoButton.ToolTip = "Nothing to Undo";
			}
			if (UndoBuffer.Get.CanRedo())
			{
				myRedoButton.Enabled = true;
				myRedoButton.ToolTip = "Redo " + UndoBuffer.Get.GetTopRedoActionName();
			}
			else
			{
				myRedoButton.Enabled = false;
				myRedoButton.ToolTip = "Nothing to Redo";
			}
		}
		private static void SetConfigurationModified()
		{
			ApplicationMain.SetConfigurationModified();
		}
		/// <summary>
		/// Integer division truncates, and only the largest non-zero unit is shown. Examples: 0
		/// gives "0 Seconds", 1 gives "1 Second", 90 gives "1 Minute", and 7199 gives "1 Hour".
		/// </summary>
		private string SecondsToHibernationString(int seconds)
		{
			int minutes = seconds / 60;
			int hours = minutes / 60;
			if (minutes == 0)
				return seconds.ToString() + " Second" + (seconds == 1 ? "" : "s");
			if (hours == 0)
				return minutes.ToString() + " Minute" + (minutes == 1 ? "" : "s");
			return hours.ToString() + " Hour" + (hours == 1 ? "" : "s");
		}
    }
}
