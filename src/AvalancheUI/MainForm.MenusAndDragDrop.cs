/*
 * Builds and keeps up to date the main form's menus, handles symbol drag-and-drop onto the MDI
 * area, and manages focus, shortcut keys and workspace tab renaming. Menus from plug-in menu
 * generators are merged by their text into template items that stay as originals, and only clones
 * are placed in the main menu. Top-level items that share text with active plug-in items absorb
 * those plug-in items, which are then rebuilt on each popup. Popup handlers for the Window, Debug
 * and format submenus recompute enabled states and contents each time they open. Dropping symbols
 * creates chart windows through a constructor found by reflection in the chart template's
 * assembly.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

using DalleZo.Avalanche;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.CrashReporting;
using DalleZo.Utility.Serialization;
using DalleZo.Windows.Forms.Utility;

using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.DataExchange;

using DalleZo.Windows.UsefulFunctions;

using DalleZo.Avalanche.Printing;




namespace AvalancheUI
{
	public partial class MainForm : System.Windows.Forms.Form, DomObjectContainer, DomObject, LorleZo.IToolbarSource
	{
		/// <summary>
		/// Hides the submenu when the workspace never suspends; otherwise adds one item per entry
		/// of myHibernateAfterTimes in array order, so an item's Index maps straight back to its
		/// seconds value.
		/// </summary>
		private void PopulateHibernateAfterMenu()
		{
			if (Workspace.SwitchedNeverSuspend || Workspace.SwitchedWakeUpAndNeverSuspend)
			{
				myHibernatePagesAfterMenuItem.Visible = false;
				return;
			}

			for (int i = 0; i < myHibernateAfterTimes.Length; i++)
			{
				myHibernatePagesAfterMenuItem.MenuItems.Add(new MenuItem(
					SecondsToHibernationString(myHibernateAfterTimes[i]),
					new EventHandler(OnHibernateAfterTimeClick)));
			}

			AdjustHibernateAfterMenuCheckState();

		}

		private void OnHibernateAfterTimeClick(object sender, EventArgs e)
		{
			// The clicked item's seconds are found by its Index. Returning early when the value is
			// unchanged keeps the configuration from being marked modified.
			if (myHibernateAfterTimes[((MenuItem)sender).Index] == Workspace.SuspendTime.TotalSeconds)
			{
				return;
			}

			// Seconds become a TimeSpan, e.g. 300 gives five minutes.
			Workspace.SuspendTime = new TimeSpan(0, 0, myHibernateAfterTimes[((MenuItem)sender).Index]);
			AdjustHibernateAfterMenuCheckState();
			SetConfigurationModified();
		}

		private void AdjustHibernateAfterMenuCheckState()
		{
			foreach (MenuItem mi in myHibernatePagesAfterMenuItem.MenuItems)
			{
				// Only items whose seconds equal the current suspend time are checked; if none
				// matches, none is checked.
				mi.Checked = myHibernateAfterTimes[mi.Index] == Workspace.SuspendTime.TotalSeconds;
			}
		}

		/// <summary>
		/// Gathers the top-level items of every plug-in menu generator, hooking form templates that
		/// open new windows to a form creation handler, then merges items with equal text.
		/// </summary>
		private void InitializeTemplateMenus()
		{
			ArrayList staticMenus = new ArrayList();

			foreach (MenuGenerator mg in PlugInManager.Instance.MenuGenerators)
			{
				//hook up window menu generators
				if (mg.ActionType == MenuGenActionType.NewWindow && mg is FormTemplate)
				{
					mg.MainWindowActionHandler = GetFormCreationEventHandler(mg as FormTemplate);
				}

				if (mg.MainMenuItems != null)
				{
					staticMenus.AddRange(mg.MainMenuItems);
				}
			}

			//we merge menus with the same Text
			for (int i = 0; i < staticMenus.Count - 1; i++)
			{
				MenuItem menu1 = staticMenus[i] as MenuItem;
				// k advances only when no merge happens, because RemoveAt shifts the next item
				// into slot k. Example: texts File, View, File, File; at i=0 the item at k=2 is
				// merged and removed, the last File slides to k=2 and is merged too, leaving File,
				// View.
				for (int k = i + 1; k < staticMenus.Count; )
				{
					MenuItem menu2 = staticMenus[k] as MenuItem;
					if (menu1.Text == menu2.Text)
					{
						menu1.MergeMenu(menu2);
						staticMenus.RemoveAt(k);
					}
					else k++;
				}
			}

			// These merged items are kept as originals; the menu only ever gets clones, and
			// OnTopMenuPopup rebuilds submenus from these originals.
			myStaticMenuItems = (MenuItem[])staticMenus.ToArray(typeof(MenuItem));

			AdjustMenuItemsBetweenTags(myMainMenu.MenuItems, myTemplateMenuStartTagMenuItem, myTemplateMenuEndTagMenuItem, CloneStaticMenuItems());
		}

		/// <summary>
		/// Keeps two generations of clones: the older one is disposed, the latest moves into its
		/// place, then fresh clones are made. Clones handed out by the previous call therefore stay
		/// alive until the call after. Both fields must hold arrays before the first call, since
		/// foreach over null throws.
		/// </summary>
		private MenuItem[] CloneStaticMenuItems()
		{
			foreach (MenuItem mi in myLastClonedStaticMenuItems2)
			{
				mi.Dispose();
			}

			myLastClonedStaticMenuItems2 = myLastClonedStaticMenuItems1;

			ArrayList tmp = new ArrayList();

			for (int i = 0; i < myStaticMenuItems.Length; i++)
			{
				tmp.Add(myStaticMenuItems[i].CloneMenu());
			}

			myLastClonedStaticMenuItems1 = (MenuItem[])tmp.ToArray(typeof(MenuItem));

			return myLastClonedStaticMenuItems1;
		}

		/// <summary>
		/// Handlers from earlier pairings are detached before the map is cleared, so stale static
		/// items no longer react to popups.
		/// </summary>
		private void MergeTopLevelMenus()
		{
			//detach and restore merged menus if needed
			foreach (DictionaryEntry kvp in myHiddenMenuParents)
			{
				((MenuItem)kvp.Value).Popup -= new EventHandler(OnTopMenuPopup);
			}
			myHiddenMenuParents.Clear();

			AdjustMenuItemsBetweenTags(myMainMenu.MenuItems, myTemplateMenuStartTagMenuItem, myTemplateMenuEndTagMenuItem, CloneStaticMenuItems());

			// For each static top-level item, the first active plug-in item with the same text is
			// removed from the bar and recorded as plug-in to static item, so its contents appear
			// inside the static item instead.
			for (int i = myTemplateMenuStartTagMenuItem.Index + 1; i < myTemplateMenuEndTagMenuItem.Index; i++)
			{
				MenuItem staticItem = myMainMenu.MenuItems[i];
				for (int j = myActivePluginStartTagMenuItem.Index + 1; j < myActivePluginEndTagMenuItem.Index; j++)
				{
					MenuItem pluginItem = myMainMenu.MenuItems[j];
					if (staticItem.Text == pluginItem.Text)
					{
						myMainMenu.MenuItems.Remove(pluginItem);
						myHiddenMenuParents.Add(pluginItem, staticItem);

						//Determine PopUp timing
						staticItem.Popup -= new EventHandler(OnTopMenuPopup);
						// Removing before adding leaves exactly one subscription even if the same
						// item is paired again.
						staticItem.Popup += new EventHandler(OnTopMenuPopup);

						break;
					}
				}
			}

		}

		/// <summary>
		/// Calls MenuItem's non-public OnPopup by reflection so the hidden plug-in item's own Popup
		/// handlers fill its submenu; the item is off the bar and never pops up by itself.
		/// </summary>
		private void InvokeMenuItem_OnPopUp(MenuItem item)
		{
			MethodInfo m = typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance);
			m.Invoke(item, new object[] { new EventArgs() });
		}

		/// <summary>
		/// Resets the opened item's children to clones of its original static item's children, then
		/// appends a separator and clones of each hidden plug-in item's children. Example: a static
		/// Tools with 2 items and one hidden Tools with 3 gives 2 + separator + 3 = 6 items.
		/// </summary>
		private void OnTopMenuPopup(object sender, EventArgs e)
		{
			MenuItem currentItem = sender as MenuItem;

			//поиск оригинального слитого меню
			foreach (MenuItem item in myStaticMenuItems)
			{
				if (currentItem.Text == item.Text)
				{
					currentItem.MenuItems.Clear();
					for (int i = 0; i < item.MenuItems.Count; i++)
					{
						currentItem.MenuItems.Add(item.MenuItems[i].CloneMenu());
					}

					break;
				}
			}

			//слитые меню
			foreach (DictionaryEntry kvp in myHiddenMenuParents)
			{
				if (kvp.Value == currentItem)
				{
					MenuItem pluginItem = (MenuItem)kvp.Key;
					InvokeMenuItem_OnPopUp(pluginItem);

					currentItem.MenuItems.Add("-");

					// The array is sized from the plug-in item's child count, and its clone's
					// children are copied in so the plug-in's own items stay under their hidden
					// parent.
					MenuItem[] plis = new MenuItem[pluginItem.MenuItems.Count];
					pluginItem.CloneMenu().MenuItems.CopyTo(plis, 0);
					currentItem.MenuItems.AddRange(plis);
				}
			}
		}

		private void OnCopyWindow(object sender, EventArgs e)
		{
			// A shallow copy of the active window is serialized with the undo buffer's context and
			// stored with its template moniker under the format named by SerializedWindowData's
			// full type name.
			Window w = ActiveWorkspace.FindWindow((Form)myActiveChildForm).CreateShallowCopy();
			PackagedObjects pckgs = ObjectPackager.Serialize(w, null, UndoBuffer.Get.GetImbuedContext());
			SerializedWindowData serializedWindow = new SerializedWindowData();
			serializedWindow.Data = pckgs;
			serializedWindow.TemplateMoniker = w.TemplateMoniker;

			try
			{
				ClipboardWrapper.SetDataObject(new DataObject(typeof(SerializedWindowData).FullName, serializedWindow), true);
			}
			catch (ClipboardException)
			{
				// A clipboard failure shows a dialog instead of propagating.
				DataExchangeExceptionDialog.Execute(this);
			}
		}

		private bool ActiveWindowExists { get { return ActiveWorkspace.ActiveWindow != null; } }

		private void OnWindowMenu_Popup(object sender, EventArgs e)
		{
			myWindowRenameMenuItem.Enabled = ActiveWindowExists;
			myCutWindowMenuItem.Enabled = ActiveWindowExists;
			myCopyWindowMenuItem.Enabled = ActiveWindowExists;
			// Duplicating is allowed only when the window's form has no template or a
			// non-singleton template.
			myDuplicateWindowMenuItem.Enabled = ActiveWindowExists ?
				ActiveWindow.AvalancheForm.Template == null || ActiveWindow.AvalancheForm.Template.SingletonType == FormTemplate.ESingletonType.None : false;

			myPasteWindowMenuItem.Enabled = CanPasteWindow();

			myTileHorizontallyMenuItem.Enabled =
				myTileVerticallyMenuItem.Enabled =
				myCascadeMenuItem.Enabled = ActiveWorkspace.Windows.Count > 0;

			myWindowTitleBarMenuItem.Enabled = ActiveWindowExists;

			// The window action items between the two tags are regenerated on every popup,
			// followed by the recent window list.
			AdjustMenuItemsBetweenTags(
				myWindowMenuItem.MenuItems,
				myWindowActionsStartTagMenuItem,
				myWindowActionsEndTagMenuItem,
				CreateActiveWindowActionMenuItems(true, false));

			FillInMRUWindowList();
		}

		private void FillInMRUWindowList()
		{
			ArrayList tmpIndexes = new ArrayList();
			// Old recent window items are found by type and collected first, since removing them
			// while enumerating the same collection would break the enumeration.
			foreach (MenuItem mi in myWindowMenuItem.MenuItems)
			{
				if (mi is MyMRUWindowMenuItem) tmpIndexes.Add(mi);
			}
			foreach (MenuItem mi in tmpIndexes)
			{
				myWindowMenuItem.MenuItems.Remove(mi);
			}

			if (ActiveWorkspace.Windows.Count > 0)
			{
				MyMRUWindowMenuItem topElement = new MyMRUWindowMenuItem();
				// The separator is also a MyMRUWindowMenuItem so the next popup removes it with
				// the rest.
				topElement.Text = "-";
				myWindowMenuItem.MenuItems.Add(topElement);

				// Lists at most nine windows, newest first, with the last entry of Windows taken
				// as the current one. Example: 12 windows gives start 3; i runs 11 down to 3,
				// labelled &1 to &9, and i=11 is the checked item.
				int start = ActiveWorkspace.Windows.Count <= 9 ? 0 : ActiveWorkspace.Windows.Count - 9;
				for (int i = ActiveWorkspace.Windows.Count - 1; i >= start; i--)
				{
					MyMRUWindowMenuItem el = new MyMRUWindowMenuItem();
					// Ampersands in captions are doubled so they show literally instead of marking
					// a mnemonic.
					string elName = ActiveWorkspace.Windows[i].Caption.Replace("&", "&&");
					el.Text = "&" + (char)('0' + ActiveWorkspace.Windows.Count - i) + ' ' + elName;
					el.Checked = (i == ActiveWorkspace.Windows.Count - 1);
					el.Click += new ActivateWindowEventHandler(ActiveWorkspace.Windows[i]).Execute;

					myWindowMenuItem.MenuItems.Add(el);
				}
			}
		}

		private void myAboutMenuItem_Click(object sender, System.EventArgs e)
		{
			using (AboutDialog dlg = new AboutDialog())
			{
				dlg.ShowDialog(this);
			}
		}

		/// <summary>
		/// Like the other format popups below, the submenu is rebuilt from its provider each time
		/// it opens, so it reflects current settings.
		/// </summary>
		private void myDefaultAnalytics_Popup(object sender, System.EventArgs e)
		{
			((MenuItem)sender).MenuItems.Clear();
			((MenuItem)sender).MenuItems.AddRange(
				RecordAnalyticsManager.Instance.GetQuickSetDefaultRecordAnalyticsMenuItems());
		}

		private void myValueDisplayFormat_Popup(object sender, System.EventArgs e)
		{
			((MenuItem)sender).MenuItems.Clear();
			((MenuItem)sender).MenuItems.AddRange(
				FormatDefinition.GetChangeValueDisplayFormatMenuItems());
		}

		private void myGreekDisplayFormatMenuItem_Popup(object sender, System.EventArgs e)
		{
			((MenuItem)sender).MenuItems.Clear();
			((MenuItem)sender).MenuItems.AddRange(
				FormatDefinition.GetChangeGreekDisplayFormatMenuItems());
		}

		private void myTimeDisplayFormat_Popup(object sender, System.EventArgs e)
		{
			((MenuItem)sender).MenuItems.Clear();
			((MenuItem)sender).MenuItems.AddRange(
				TimeDisplay.MenuItems());
		}

		private void myEditDefaultAnalyticsParameters_Popup(object sender, System.EventArgs e)
		{
			((MenuItem)sender).MenuItems.Clear();
			((MenuItem)sender).MenuItems.AddRange(
				RecordAnalyticsManager.Instance.GetEditDefaultAnalyticsParametersMenuItems());
		}

		private void myCascadeMenuItem_Click(object sender, System.EventArgs e)
		{
			// Going through the undo buffer makes the cascade layout undoable.
			UndoBuffer.Get.Execute(new WindowLayoutAction(this, ActiveWorkspace, MdiLayout.Cascade));
		}

		/// <summary>
		/// Rebuilt on each popup: the common toolbar items, a separator, then a Customize entry.
		/// </summary>
		private void myToolbars_Popup(object sender, System.EventArgs e)
		{
			((MenuItem)sender).MenuItems.Clear();
			((MenuItem)sender).MenuItems.AddRange(myToolbarManager.GetCommonMenuItems());
			((MenuItem)sender).MenuItems.Add(new MenuItem("-"));
			((MenuItem)sender).MenuItems.Add(new MenuItem("Customize...", new System.EventHandler(OnCustomizeToolbar)));
		}

		private void myDebugMenuItem_Popup(object sender, System.EventArgs e)
		{
			// Execute is enabled only while playback runs and has actions left; Skip also needs
			// the current action to be skippable. Both labels then name the action at the current
			// position.
			myDebugExecuteMenuItem.Enabled = ActionPlayer.IsPlaying && !ActionPlayer.Get.EOF;
			myDebugSkipMenuItem.Enabled = myDebugExecuteMenuItem.Enabled && ActionPlayer.Get.CurrentAction.isSkippable();
			if (myDebugExecuteMenuItem.Enabled)
			{
				myDebugExecuteMenuItem.Text = ActionPlayer.Get[ActionPlayer.Get.Position].ToString();
				myDebugSkipMenuItem.Text = "Skip " + myDebugExecuteMenuItem.Text;
			}
			else
			{
				myDebugExecuteMenuItem.Text = "Execute";
				myDebugSkipMenuItem.Text = "Skip";
			}

			myDebugSaveAsMenuItem.Enabled = ActionRecorder.IsRecording;
		}

		private void myDebugShowPerformanceCountersMenuItem_Click(object sender, EventArgs e)
		{
			MessageBox.Show(PerformanceCounters.DescribeAll());
		}

		private void myDebugExecuteMenuItem_Click(object sender, System.EventArgs e)
		{
			ApplicationMain.ExecuteActionRecorder();
		}

		private void myDebugSkipMenuItem_Click(object sender, EventArgs e)
		{
			// The skip is bracketed so the playback dialog updates once, and finally ends the
			// update even if SkipNext throws.
			ActionPlaybackDialog.BeginUpdateDialog();
			try
			{
				ActionPlayer.Get.SkipNext();
			}
			finally
			{
				ActionPlaybackDialog.EndUpdateDialog();
			}
		}

		private void myDebugSaveAsMenuItem_Click(object sender, System.EventArgs e)
		{
			ApplicationMain.SaveRecordingFileDialog(sender, e);
		}

		private void myDebugPlaybackMenuItem_Click(object sender, System.EventArgs e)
		{
			ActionPlaybackDialog.Display(this);
		}

		/// <summary>
		/// Accepts a drag only when it carries symbol data, the chart template is loaded and the
		/// symbols yield at least one chart expression, in which case feedback painting starts.
		/// Whatever the data, the effect becomes None when the pointer is not over the MDI client
		/// area.
		/// </summary>
		protected override void OnDragEnter(DragEventArgs e)
		{
			base.OnDragEnter(e);

			if (e.Data.GetDataPresent(DEFormats.DESymbolFormat))
			{
				//ищем чарт
				FormTemplate cht = PlugInManager.Instance.FindFormTemplate("Avalanche.Application.Charts.ChartsTemplate");
				if (cht != null)
				{
					e.Effect = DragDropEffects.Copy;

					DESymbols symbols = (DESymbols)e.Data.GetData(DEFormats.DESymbolFormat);
					string[] chartExprs = symbols.GetChartExpressions();
					if (chartExprs.Length > 0)
					{
						myDNDPainter = new DNDFeedbackPainter(myClientArea, true, chartExprs);
						myDNDPainter.Enter(new Point(e.X, e.Y));
					}
					else e.Effect = DragDropEffects.None;
				}
				else e.Effect = DragDropEffects.None;
			}
			else e.Effect = DragDropEffects.None;

			Point ptInClient = PointToClient(new Point(e.X, e.Y));
			if (!(GetChildAtPoint(ptInClient) is MdiClient) || !ClientRectangle.Contains(ptInClient))
			{
				e.Effect = DragDropEffects.None;
			}
		}

		/// <summary>
		/// Moves the feedback and sets Copy whenever the pointer is over the MDI client, without
		/// rechecking the data format.
		/// </summary>
		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);

			if (myDNDPainter != null)
			{
				myDNDPainter.Move(new Point(e.X, e.Y));
			}

			Point ptInClient = PointToClient(new Point(e.X, e.Y));
			if (!(GetChildAtPoint(ptInClient) is MdiClient) || !ClientRectangle.Contains(ptInClient))
			{
				e.Effect = DragDropEffects.None;
			}
			else
			{
				e.Effect = DragDropEffects.Copy;
			}
		}

		/// <summary>
		/// Ends and disposes the feedback painter; OnDragDrop does the same cleanup.
		/// </summary>
		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave(e);

			if (myDNDPainter != null)
			{
				myDNDPainter.Leave();
				myDNDPainter.Dispose();
				myDNDPainter = null;
			}
		}

		/// <summary>
		/// The change hook runs only when a different workspace is assigned; reassigning the same
		/// one does nothing.
		/// </summary>
		public Workspace ActiveWorkspace
		{
			get { return myActiveWorkspace; }
			set
			{
				if (myActiveWorkspace != value)
				{
					myActiveWorkspace = value;
					OnActiveWorkspaceChanged(value);
				}
			}
		}

		public Configuration Configuration
		{
			get
			{
				return myConfiguration;
			}
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			base.OnDragDrop(e);

			if (myDNDPainter != null)
			{
				myDNDPainter.Leave();
				myDNDPainter.Dispose();
				myDNDPainter = null;
			}

			// The null check on symbols and the template skips drops without symbol data or
			// without the chart plug-in.
			DESymbols symbols = (DESymbols)e.Data.GetData(DEFormats.DESymbolFormat);
			FormTemplate cht = PlugInManager.Instance.FindFormTemplate("Avalanche.Application.Charts.ChartsTemplate");
			if (symbols != null && cht != null)
			{
				//ищем конструктор
				Type[] types = cht.GetType().Assembly.GetExportedTypes();
				foreach (Type t in types)
				{
					if (t.Name == "OnSetSymbolAndAggregation")
					{
						ConstructorInfo mi = t.GetConstructor(new Type[] { typeof(string), typeof(string) });
						if (mi != null)
						{
							foreach (DESymbolInfo sym in symbols)
							{
								// Aggregation defaults to Daily, so symbol X with none gives the
								// title "New Daily Chart for X".
								string aggregation = "Daily";
								if (sym.Aggregation != null)
								{
									aggregation = sym.Aggregation;
								}

								string title = "New " + aggregation + " Chart for " + sym.ChartExpression;

								// Each symbol gets its own form action from the found constructor
								// and its own new chart window.
								object ofa = mi.Invoke(new object[] { sym.ChartExpression, aggregation });
								AvalancheFormFactory.Instance.Create(cht.Moniker, ofa as AvalancheFormFactory.FormAction, title);
							}
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Draws a centered notice when this window views a workspace other than the active one.
		/// The box is text width plus text height wide and twice the text height tall. Example:
		/// text 300x30 in an 800x600 area gives a 330x60 box at (235, 270) and text at (250, 285).
		/// </summary>
		private void OnPaintMdiClient(object sender, PaintEventArgs args)
		{
			Graphics g = args.Graphics;

			if (myViewedWorkspace != ActiveWorkspace)
			{
				Size clientSize = myClientArea.Size;

				string text = "This page is currently in use on another top level window.\n" +
								"To view it here click on this window.";

				Size textSize = g.MeasureString(text, Font).ToSize();

				Size boxSize = new Size(textSize.Width + textSize.Height, textSize.Height * 2);
				int boxLeft = (clientSize.Width - boxSize.Width) / 2;
				int boxTop = (clientSize.Height - boxSize.Height) / 2;

				Rectangle boxRect = new Rectangle(new Point(boxLeft, boxTop), boxSize);
				g.FillRectangle(SystemBrushes.Window, boxRect);
				g.DrawRectangle(SystemPens.WindowText, boxRect);

				int txLeft = (clientSize.Width - textSize.Width) / 2;
				int txTop = (clientSize.Height - textSize.Height) / 2;

				// Measurement uses the form's Font while drawing uses MenuFont.Instance.
				g.DrawString(text, MenuFont.Instance, SystemBrushes.WindowText, txLeft, txTop);
			}
		}




		/// <summary>
		/// Focuses the MDI child saved when in-place editing began, or the form if none, and clears
		/// the saved child so it is used once.
		/// </summary>
		private void ReturnFocusToActiveMdiChildBeforeIPE()
		{
			if (myActiveMdiChildBeforeIPE != null)
			{
				myActiveMdiChildBeforeIPE.Focus();
				myActiveMdiChildBeforeIPE = null;
			}
			else Focus();
		}

		private void InPlaceEditWorkspaceTitle(int tabIndex)
		{
			// The active child is saved even when tabIndex is negative, as SelectedIndex is with
			// no tab selected, in which case no edit starts.
			myActiveMdiChildBeforeIPE = ActiveMdiChild;
			if (tabIndex >= 0)
				myWorkspaceTabs.InPlaceEditTitle(tabIndex);
		}

		private void InPlaceEditSelectedWorkspaceTitle()
		{
			InPlaceEditWorkspaceTitle(myWorkspaceTabs.SelectedIndex);
		}

		private void OnMyWorkspaceTabs_DoubleClickTab(Crownwood.Magic.Controls.TabControl sender, Crownwood.Magic.Controls.TabPage page)
		{
			InPlaceEditWorkspaceTitle(sender.TabPages.IndexOf(page));
		}


		private void OnMyWorkspaceTabs_TabPageIPEStarted(Crownwood.Magic.Controls.TabControl sender, Crownwood.Magic.Controls.TabPage page)
		{
			// MDI child activation handling is suppressed during editing; both the rename and
			// cancel handlers restore focus and clear the flag.
			myIgnoreOnMdiChildActivateEvent = true;
		}

		private void OnMyWorkspaceTabs_TabPageIPERenamed(Crownwood.Magic.Controls.TabControl sender, Crownwood.Magic.Controls.TabPage page, string oldName)
		{
			Workspace w = ActiveWorkspace;
			// The rename runs through the undo buffer against the active workspace, using the
			// tab's new title.
			UndoBuffer.Get.Execute(new RenameWorkspaceAction(w, page.Title));
			ReturnFocusToActiveMdiChildBeforeIPE();
			myIgnoreOnMdiChildActivateEvent = false;
		}

		private void OnMyWorkspaceTabs_TabPageIPECanceled(Crownwood.Magic.Controls.TabControl sender, Crownwood.Magic.Controls.TabPage page)
		{
			ReturnFocusToActiveMdiChildBeforeIPE();
			myIgnoreOnMdiChildActivateEvent = false;
		}

		/// <summary>
		/// Descends depth-first along ContainsFocus, returning the control that has focus itself,
		/// or null when no focus lies inside startFrom.
		/// </summary>
		private Control FindControlWithFocus(Control startFrom)
		{
			if (startFrom.Focused)
			{
				return startFrom;
			}

			if (startFrom.ContainsFocus == false)
			{
				return null;
			}

			foreach (Control ctrl in startFrom.Controls)
			{
				if (ctrl.ContainsFocus)
				{
					return FindControlWithFocus(ctrl);
				}
			}

			return null;
		}

		private Control FocusedControl
		{
			get
			{
				return WindowsFormsUtils.GetFocusedControl(this);
			}
			set
			{
				WindowsFormsUtils.SetFocusedControl(value);
			}
		}

		private void DisplayFocusedControl()
		{
			Control focusedControl = FocusedControl;
			if (focusedControl == null) return;
		}

		private void SaveFocusedControl()
		{
			// Saved on deactivation and restored by OnActivated, which falls back to the active
			// MDI child when nothing was saved.
			myLastFocusedControl = FocusedControl;
		}

		private void RestoreFocusedControl()
		{
			if (myLastFocusedControl == null)
				FocusedControl = ActiveMdiChild;
			else
				FocusedControl = myLastFocusedControl;
		}

		private void FocusActiveMdiChild()
		{
			Control activeMdiChild = ActiveMdiChild;
			FocusedControl = activeMdiChild;
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			if (mySetWorkspaceOnActivation)
			{
				SetWorkspaceAsResultOfUserActionOnThisWindow(ActiveWorkspace);
			}

			// Activates the last window of the viewed workspace, the same window the recent list
			// marks as current.
			if (myViewedWorkspace != null && myViewedWorkspace.Windows.Count > 0)
			{
				ActivateMdiChild(myViewedWorkspace.Windows[myViewedWorkspace.Windows.Count - 1].Form);
			}
			RestoreFocusedControl();
			DisplayFocusedControl();

			ReleaseInfoChecker.Instance.CheckReleaseInfo(this);
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			SaveFocusedControl();
			DisplayFocusedControl();
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Ctrl+F4, Ctrl+P, F12 and F11 are reported as handled even when there is no child to
			// act on; other keys go to the base class.
			if (keyData == (Keys.F4 | Keys.Control))
			{
				if (ActiveMdiChild != null)
				{
					ActiveMdiChild.Close();
				}
				return true;
			}
			else if (keyData == (Keys.P | Keys.Control))
			{
				// клиенты запросили выполнять действие независимо от фокуса.....
				if (ActiveMdiChild != null && ActiveMdiChild is IPrintable)
				{
					// Ctrl+P prints the active child whatever control has focus, provided the
					// child is printable.
					PrintManager.PrintNow(ActiveMdiChild);
				}

				return true;
			}
			else if (keyData == (Keys.F12))
			{
				ShowF12Dialog();
				return true;
			}
			else if (keyData == (Keys.F11))
			{
				ShowWindowSelectionDialog();
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		protected override bool ProcessDialogChar(char charCode)
		{
			// The tilde key opens a flash quotes form when that plug-in template is loaded, and is
			// consumed either way.
			if (charCode == '~')
			{
				FormTemplate offt = PlugInManager.Instance.FindFormTemplate("DalleZo.Avalanche.FlashQuotes.FlashQuotesFormTemplate");
				if (offt != null)
				{
					CreateNewForm(offt);
				}
				return true;
			}
			return base.ProcessDialogChar(charCode);
		}

		private void OnMyClearWorkspaceMenuItem_Clicked(object sender, System.EventArgs e)
		{
			Workspace w = ActiveWorkspace;

			// The whole clear is one composite undo action, so a single undo restores every
			// window.
			UndoBuffer.Get.BeginCompositeAction("Clear Page");

			//clone for latter
			ArrayList windows = new ArrayList();
			Workspace.WindowCollection windowColl = w.Windows;

			using (PaintingProhibitor prohibitor = new PaintingProhibitor(myClientArea))
			{
				// Windows are copied out in reverse first, because each delete changes the
				// collection being read.
				for (int i = windowColl.Count - 1; i >= 0; i--)
				{
					windows.Add(windowColl[i]);
				}

				foreach (Window win in windows)
				{
					UndoBuffer.Get.Execute(new DeleteWindowAction(win));
				}
			}
			UndoBuffer.Get.EndCompositeAction();
		}

		/// <summary>
		/// Returns a new prohibitor over the client area; callers should dispose it, as the clear
		/// handler does with its own through using.
		/// </summary>
		public PaintingProhibitor GetPaintingProhibitor()
		{
			return new PaintingProhibitor(myClientArea);
		}

		void DoOpenUrl(string url, bool useLocalBrowser)
		{
			DoOpenUrl(url, useLocalBrowser, null);
		}

		internal void DoOpenUrl(string url, bool useLocalBrowser, string actionDescription)
		{
			IUrlOpenerFormTemplate browserMoniker =
			useLocalBrowser ? PlugInManager.Instance.InternalUrlOpenerTemplate : null;
			// The undo description defaults to "Open " followed by the URL.
			string description = actionDescription != null ? actionDescription : "Open " + url;
			if (browserMoniker != null)
			{
				// The URL override is set only for this window's creation and cleared right after,
				// so later windows from the template don't reuse it.
				browserMoniker.InitialUrlOverride = url;
				FormTemplate boft = browserMoniker as FormTemplate;
				UserAction user = new NewWindowFromTemplateUserAction(ActiveWorkspace, boft, ApplicationMain.Kit, description, GetMdiClientBounds(), GetGoodNewWindowRect());

				UndoBuffer.Get.Execute(user);
				browserMoniker.InitialUrlOverride = null;
			}
			else
			{
				// Without the local browser or an internal opener template, the URL goes through
				// DoOpenDocument with an empty first argument.
				DoOpenDocument("", url);
			}
		}
	}
}
