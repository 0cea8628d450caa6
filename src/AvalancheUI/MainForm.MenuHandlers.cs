namespace AvalancheUI {
	using System;
	using System.Windows.Forms;
	using DalleZo.Avalanche.PlugIn;
	using DalleZo.Avalanche.TimeSeriesSuite;
	using System.Collections;
	using Crownwood.Magic.Controls;
	using DalleZo.Utility;
	using DalleZo.Windows.Forms.Utility;
	using DalleZo.Utility.Undo;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Text;
	using System.Threading;
	using System.Diagnostics;
	using System.IO;
	using Microsoft.Win32;
	using DalleZo.Utility.Serialization;
	using LorleZo;

	public partial class MainForm : Form, DomObjectContainer, DomObject, IToolbarSource {

		/// <summary>
		/// Builds the caption from the product name, an optional Citrix marker and the document
		/// name. A trailing " *" marks unsaved changes. When two or more main forms are open, a
		/// 1-based index such as "[2] " is put in front so the windows can be told apart. The
		/// default tracking item is enabled only when a charts template exists.
		/// </summary>
		internal void UpdateTitle() {
			string documentCaption;
			if (ApplicationMain.FileName == "<Untitled>") {
				documentCaption = "<Untitled>";
			}
			else {
				FileInfo fi = new FileInfo(ApplicationMain.FileName);
				// Drops the extension by length: for "Rates.v2.avl", Name has 12 characters and
				// Extension ".avl" has 4, which leaves "Rates.v2".
				documentCaption = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);
			}
			string caption =
				AvalancheResources.CompanyInfo.FullProductName.Trim() + (IsRunningOnCitrix ? " Citrix Edition" : "") + " - " + documentCaption;
			if (Modified) caption += " *";
			if (ApplicationMain.MainForms.Count >= 2) {
				caption =
					"[" + (ApplicationMain.MainForms.IndexOf(this) + 1) + "] " + caption;
			}
			this.Text = caption;
			myDefaultTrackingMenuItem.Enabled = getChartsTemplate() != null;
		}

	  /// <summary>
	  /// Read on every UpdateTitle call, so each title refresh queries the registry under
	  /// HKEY_LOCAL_MACHINE.
	  /// </summary>
	  private bool IsRunningOnCitrix {
      get {
	      // OpenSubKey opens the key for reading only. A missing key, or a missing "Citrix" value,
	      // means not Citrix.
	      using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(ApplicationMainBase.RegistryKeyName)) {
	        if (regKey == null) return false;
	        int citrixValue = (int) regKey.GetValue("Citrix", 0);
	        return citrixValue != 0;
	      }
	    }
	  }


		#region Menu event handlers
		#region F - File

		private void OnMyExitMenuItem_Click(object sender, System.EventArgs e) {
			ApplicationMain.OnExitApplicationCommandIssued();
		}

		public static bool Modified {
			get {
				return ApplicationMain.Modified;
			}
		}
		#endregion // File menu

		#region DE - Import Export
		/// <summary>
		/// Joins the user's default export folder with a bare file name, so each save dialog opens
		/// in that folder with a suggested name.
		/// </summary>
		private string ExportFilePath(string fileName) {
			return Path.Combine(ApplicationMain.GetUserDefaultExportFolder(), fileName);
		}

		/// <summary>
		/// Reads a .window file into memory and checks that it holds a "WindowData" block of
		/// version 1. It then deserializes the Window and packages it. ImportWindowAction adds the
		/// package to the active workspace as an undoable step.
		/// </summary>
		private void myImportWindowMenuItem_Click(object sender, EventArgs e) {
			using (OpenFileDialog ofd = new OpenFileDialog()) {
				ofd.Filter = "Window (*.window)|*.window";
				DialogResult rc = ofd.ShowDialog(this);
				if (rc == DialogResult.OK) {
					try {
						FileInfo fi = new FileInfo(ofd.FileName);
						// A file that no longer exists is skipped silently, with no message.
						if (fi.Exists) {
							HierarchicalXmlFormatter formatter = ApplicationMain.CreateHierarchicalFileFormatter();

							Stream s = ApplicationMain.LoadFileToMemoryStream(fi);
							try {
								formatter.BeginRead(s);
								string nameOfBlock = "";
								int versionOfBlock = 0;
								formatter.BeginReadBlock(out nameOfBlock, out versionOfBlock);
								if (nameOfBlock != "WindowData" || versionOfBlock != 1) {
									System.Windows.Forms.MessageBox.Show(this, "The file does not contain "+AvalancheResources.CompanyInfo.FullProductName+" Window data");
									// Throwing here skips the import and reaches the outer catch,
									// so the user sees the generic "Error reading file" message
									// after the specific one.
									throw new Exception();
								}
               
								Window importedWindow = (Window) formatter.Deserialize(s);
								// The undoable action gets the package, not the deserialized
								// instance.
								PackagedObjects packagedObjects = UndoBuffer.Get.Serialize(importedWindow);
								formatter.EndReadBlock();
								UndoBuffer.Get.Execute(new ImportWindowAction(ActiveWorkspace, packagedObjects));
							} finally {
								// Runs even when the block check or deserialization throws, so the
								// stream is closed before the outer catch shows its message.
								formatter.EndRead();
								s.Close();
							}
						}
					} catch {
						// Any failure ends here as one message, including a bad cast of the
						// deserialized object.
						System.Windows.Forms.MessageBox.Show(this, "Error reading file " + ofd.FileName);
					}
				}
			}
		}

		/// <summary>
		/// Same flow as window import, but for .page files with a "PageData" block of version 1.
		/// The Workspace is packaged and added to this form through ImportWorkspaceAction.
		/// </summary>
		private void myImportWorkspaceMenuItem_Click(object sender, EventArgs e) {
			using (OpenFileDialog ofd = new OpenFileDialog()) {
				ofd.Filter = "Page (*.page)|*.page";
				DialogResult rc = ofd.ShowDialog(this);
				if (rc == DialogResult.OK) {
					try {
						FileInfo fi = new FileInfo(ofd.FileName);
						if (fi.Exists) {
							HierarchicalXmlFormatter formatter = ApplicationMain.CreateHierarchicalFileFormatter();

							Stream s = ApplicationMain.LoadFileToMemoryStream(fi);
							try {
								formatter.BeginRead(s);
								string nameOfBlock = "";
								int versionOfBlock = 0;
								formatter.BeginReadBlock(out nameOfBlock, out versionOfBlock);
								if (nameOfBlock != "PageData" || versionOfBlock != 1) {
									System.Windows.Forms.MessageBox.Show(this, "The file doesn't contain "+AvalancheResources.CompanyInfo.FullProductName+" Page data");
									throw new Exception();
								}
               
								Workspace importedWorkspace = (Workspace) formatter.Deserialize(s);
								PackagedObjects packagedObjects = UndoBuffer.Get.Serialize(importedWorkspace);
								formatter.EndReadBlock();
								UndoBuffer.Get.Execute(new ImportWorkspaceAction(this, packagedObjects));
							} finally {
								formatter.EndRead();
								s.Close();
							}
						}
					} catch {
						System.Windows.Forms.MessageBox.Show(this, "Error reading file " + ofd.FileName);
					}
				}
			}
		}

		/// <summary>
		/// Saves the active workspace's active window as a .window file, in the layout that window
		/// import reads back. The suggested name comes from the MDI child's caption. Control
		/// characters, invalid path characters and / \ : * ? each become '-'. For example,
		/// "EUR/USD: 5m" becomes "EUR-USD- 5m".
		/// </summary>
		private void myExportWindowMenuItem_Click(object sender, EventArgs e) {
			AvalancheFormBase form = ActiveMdiChild as AvalancheFormBase;
			if (form == null) return;
			// Both objects are needed: the caption names the file, but the object written is
			// ActiveWorkspace.ActiveWindow.
			if (ActiveWorkspace == null || ActiveWorkspace.ActiveWindow == null) return;
			using (SaveFileDialog sfd = new SaveFileDialog()) {
				sfd.AddExtension = true;
				sfd.CheckPathExists = true;
				sfd.Filter = "Window (*.window)|*.window";
				sfd.OverwritePrompt = true;
				sfd.Title = "Save Window As";
				sfd.ValidateNames = true;
				StringBuilder fileName = new StringBuilder(form.Caption.Length);
				foreach (char invalidChar in form.Caption) {
					if (invalidChar < ' ' || System.Array.IndexOf(Path.GetInvalidPathChars(), invalidChar) != -1 || "/\\:*?".IndexOf(invalidChar) != -1) {
						fileName.Append('-');
					}
					else fileName.Append(invalidChar);
				}
				string initialFileName = ExportFilePath(fileName.ToString());
				// Cutting to 240 characters leaves room for the ".window" extension that
				// AddExtension appends; the cut may shorten the name itself.
				if (initialFileName.Length > 240) // MAX_PATH = 260
					initialFileName = initialFileName.Substring(0, 240);
				// If the dialog rejects the suggested name, the error is ignored and the dialog
				// opens without a suggestion.
				try {
					sfd.FileName = initialFileName;
				}
				catch (Exception) {
				}
				DialogResult rc = sfd.ShowDialog(this);
				if (rc == DialogResult.OK) {
              
					HierarchicalXmlFormatter formatter = ApplicationMain.CreateHierarchicalFileFormatter();
	        
					FileInfo fi = new FileInfo(sfd.FileName);
					Stream s = fi.Create();
					try {
						formatter.RootName = "Avalanche";
						formatter.BeginWrite(s);
						// "WindowData" is the block name that window import checks for.
						formatter.BeginWriteBlock("WindowData");
						formatter.Serialize(s, ActiveWorkspace.ActiveWindow);

						formatter.EndWriteBlock();
					}
					finally {
						// EndWrite and Close always run, so a serialization error still closes the
						// file before the exception moves on to the caller.
						formatter.EndWrite();
						s.Close();
					}
				}
			}
		}

		/// <summary>
		/// Saves the current page as a .page file with a "PageData" block, the layout that page
		/// import reads.
		/// </summary>
		private void myExportWorkspaceMenuItem_Click(object sender, EventArgs e) {
			if (myCurrentWorkspace == null) return;
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.AddExtension = true;
			sfd.CheckPathExists = true;
			sfd.Filter = "Page (*.page)|*.page";
			sfd.OverwritePrompt = true;
			sfd.Title = "Save Page As";
			sfd.ValidateNames = true;
			// '/', '\\', ':', ';' and any other character not valid in a file name are replaced
			// here. Other characters in the page name go to the dialog as they are.
			string fileName = myCurrentWorkspace.Name.Replace('/', '-');
			fileName = fileName.Replace('\\', '-');
			fileName = fileName.Replace(':', '-');
			fileName = fileName.Replace(';', '-');
			foreach (char invalidChar in Path.GetInvalidFileNameChars()) {
				fileName = fileName.Replace(invalidChar, '-');
			}
			sfd.FileName = ExportFilePath(fileName);
			DialogResult rc = sfd.ShowDialog(this);
			if (rc == DialogResult.OK) {
				HierarchicalXmlFormatter formatter = ApplicationMain.CreateHierarchicalFileFormatter();
				((IDictionary) formatter.Context.Context)["ExportToFile"] = "yes";
				FileInfo fi = new FileInfo(sfd.FileName);
				Stream s = fi.Create();
				try {
					formatter.RootName = "Avalanche";
					formatter.BeginWrite(s);
					formatter.BeginWriteBlock("PageData");
					formatter.Serialize(s, myCurrentWorkspace);
					formatter.EndWriteBlock();
				}
				finally {
					formatter.EndWrite();
					s.Close();
				}
			}
		}

		/// <summary>
		/// Captures the client area of the active MDI child as a bitmap and saves it in the format
		/// chosen from the filter list.
		/// </summary>
		private void OnExportImageMenuItem_Click(object sender, EventArgs e) {
			AvalancheFormBase form = ActiveMdiChild as AvalancheFormBase;
			if (form == null) return;
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.AddExtension = true;
			sfd.CheckPathExists = true;
			sfd.Filter = "Windows Bitmap (*.bmp)|*.bmp|" +
				"Portable Network Graphics (*.png)|*.png|" +
				"Graphics Interchange Format (*.gif)|*.gif|" +
				"Joint Photographic Experts Group (*.jpg)|*.jpg|" +
				"Tag Image File Format (*.tif)|*.tif";
			sfd.OverwritePrompt = true;
			sfd.Title = "Save Bitmap As";
			sfd.ValidateNames = true;
			string fileName = form.Caption;
			foreach (char invalidChar in Path.GetInvalidFileNameChars()) {
				fileName = fileName.Replace(invalidChar, '-');
			}
			sfd.FileName = ExportFilePath(fileName);
			sfd.FilterIndex = 2; // default .png
			DialogResult rc = sfd.ShowDialog(this);
			if (rc == DialogResult.OK) {
				Bitmap bitmap = FormBitmap.GetClientArea(form);
				try {
					ImageFormat format = ImageFormat.Bmp;
					// FilterIndex is 1-based and follows the order of the Filter string: 1 bmp, 2
					// png, 3 gif, 4 jpg, 5 tif. Any other value keeps Bmp.
					switch (sfd.FilterIndex) {
					case 1: format = ImageFormat.Bmp;
						break;
					case 2: format = ImageFormat.Png;
						break;
					case 3: format = ImageFormat.Gif;
						break;
					case 4: format = ImageFormat.Jpeg;
						break;
					case 5: format = ImageFormat.Tiff;
						break;
					}
					bitmap.Save(sfd.FileName, format);
				}
				catch {
					System.Windows.Forms.MessageBox.Show(this, "Unable to save image", "Error");
				}
				// Reached after a successful save and after a caught failure alike, so the bitmap
				// is disposed in both cases.
				bitmap.Dispose();
			}
		}

		/// <summary>
		/// Exports every non-minimized window in the current page's active form set into one
		/// folder, using the options from ExportWorkspaceImagesDlg. Each file is named from the
		/// window caption, with an optional date-time prefix and an optional suffix that avoids
		/// existing files. A summary then reports how many images were saved.
		/// </summary>
		private void myExportAllImagesMenuItem_Click(object sender, EventArgs e) {
			AvalancheForm[] forms = myCurrentWorkspace.ActiveFormSet;
			if (forms.Length == 0) {
				System.Windows.Forms.MessageBox.Show(this, "No images to export.", "Export Images");
				return;
			}
			using (ExportWorkspaceImagesDlg exportDlg = new ExportWorkspaceImagesDlg()) {
				// The folder is filled in only when the dialog has none, so a folder it already
				// holds is kept.
				if (string.IsNullOrEmpty(exportDlg.OutputFolder)) {
					exportDlg.OutputFolder = ApplicationMain.GetUserDefaultExportFolder();
				}
				exportDlg.PrependDateTime = ourPrependDateTimePrefixToSaveAllImages;
				exportDlg.AddSuffixForExistingFiles = ourAddSuffixForExistingSaveAllImages;
				if (exportDlg.ShowDialog(this) == DialogResult.OK) {
					// The registry is written only when an option changed; it stores 1 or 0, and
					// the fields are updated to match for the next run.
					if (exportDlg.PrependDateTime != ourPrependDateTimePrefixToSaveAllImages ||
						exportDlg.AddSuffixForExistingFiles != ourAddSuffixForExistingSaveAllImages) {
						RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(ApplicationMainBase.RegistryKeyName + "\\Settings");
						settingsKey.SetValue("PrependDateTimeToSaveAllImages", exportDlg.PrependDateTime ? 1 : 0);
						ourPrependDateTimePrefixToSaveAllImages = exportDlg.PrependDateTime;
						settingsKey.SetValue("AddSuffixToExistingToSaveAllImages", exportDlg.AddSuffixForExistingFiles ? 1 : 0);
						ourAddSuffixForExistingSaveAllImages = exportDlg.AddSuffixForExistingFiles;
						settingsKey.Dispose();
					}
					ImageFormat format = ImageFormat.Png;
					string extension = ".png";
					// ImageFormat is a 0-based index: 0 bmp, 1 png, 2 gif, 3 jpg, 4 tif. The png
					// defaults above cover index 1 and any other value.
					switch (exportDlg.ImageFormat) {
					case 0:
						format = ImageFormat.Bmp;
						extension = ".bmp";
						break;
					case 1:
						format = ImageFormat.Png;
						break;
					case 2:
						format = ImageFormat.Gif;
						extension = ".gif";
						break;
					case 3:
						format = ImageFormat.Jpeg;
						extension = ".jpg";
						break;
					case 4:
						format = ImageFormat.Tiff;
						extension = ".tif";
						break;
					}
					// Taken once, in yyyyMMdd HHmmss form with a trailing space, so every file
					// from this run gets the same prefix.
					string datePrefix = exportDlg.PrependDateTime ? DateTime.Now.ToString("yyyyMMdd HHmmss ") : "";
					int exportCounter = 0;
					// These flags hold a "use as default" answer from the overwrite dialog for the
					// rest of the run: skip every existing file, or overwrite every one.
					bool performNoPrompts = false;
					bool performForceOverwrite = false;
					foreach (AvalancheForm avForm in forms) {
						AvalancheFormBase form = (AvalancheFormBase) avForm;
						// Minimized windows are skipped and are not counted as exported.
						if (form != null && form.WindowState != FormWindowState.Minimized) {
							string formCaption = form.Caption;
							foreach (char invalidChar in Path.GetInvalidFileNameChars()) {
								formCaption = formCaption.Replace(invalidChar, '-');
							}
							formCaption = datePrefix + formCaption;
							string fileName = Path.Combine(exportDlg.OutputFolder, formCaption);
							// With suffixing on, the first free name is used. If "Chart.png" and
							// "Chart (1).png" exist, count stops at 2 and the file becomes "Chart
							// (2).png".
							if (ourAddSuffixForExistingSaveAllImages) {
								int count = 0;
								while (File.Exists(fileName + (count == 0 ? "" : " ("+count+")") + extension)) {
									count++;
								}
								if (count > 0) {
									fileName += " (" + count + ")" + extension;
								}
								else fileName += extension;
							}
							else fileName += extension;
							// Mainly reached when suffixing is off. An existing file is then
							// skipped, deleted, or handled by asking the user, depending on the
							// flags.
							if (File.Exists(fileName)) {
								if (performNoPrompts) continue;
								if (performForceOverwrite) {
									try {
										File.Delete(fileName);
									}
									catch { }
								}
								else {
									using (ExportFileExistsDialog dlg = new ExportFileExistsDialog()) {
										dlg.Message = "File " + formCaption + extension + " already exists. Overwrite?";
										DialogResult rc = dlg.ShowDialog(this);
										// With "use as default" checked, Yes turns on
										// overwrite-all and any other answer turns on skip-all for
										// later files. The current file still follows rc.
										if (dlg.UseAsDefaultAnswer) {
											if (rc == DialogResult.Yes) performForceOverwrite = true;
											else performNoPrompts = true;
										}
										if (rc == DialogResult.No) continue;
										try {
											// Delete failures are ignored; the Save below then
											// decides whether the file can be written.
											File.Delete(fileName);
										}
										catch { }
									}
								}
							}
							Bitmap bitmap = FormBitmap.GetClientArea(form);
							try {
								// Save errors are swallowed, so a file that fails is left out of
								// exportCounter and the summary.
								bitmap.Save(fileName, format);
								exportCounter++;
							}
							catch (Exception) {
							}
							bitmap.Dispose();
						}
					}
					if (exportCounter > 0) {
						System.Windows.Forms.MessageBox.Show(this, "Exported " + exportCounter + " image" + (exportCounter == 1 ? "." : "s."), "Export Images");
					}
					else {
						System.Windows.Forms.MessageBox.Show(this, "No images exported.", "Export Images");
					}
				}
			}
		}
		#endregion

		#region V - View
    /// <summary>
    /// Switches pages through the undo buffer only when the selected tab differs from the active
    /// page, so reselecting the current page records nothing. The time taken is traced.
    /// </summary>
    private void OnMyWorkspaceTabsSelectionChanged(object sender, EventArgs e) {
      DateTime start = DateTime.Now;
      int pageIndex = myWorkspaceTabs.SelectedIndex;
      if (ActiveWorkspaceIndex != pageIndex) {
        UndoBuffer.Get.Execute(new MyChangeWorkspaceAction(this, pageIndex));
      }
      DateTime end = DateTime.Now;
      Trace.WriteLine("Page change executed in: " + (end-start).TotalSeconds + " seconds.");
    }

		/// <summary>
		/// Starting again does nothing while a timer runs, so a new interval only takes effect
		/// after StopAutoChangePagesTimer. The setting is in seconds: 15 becomes 15000 ms.
		/// </summary>
		private void StartAutoChangePagesTimer() {
			if (myAutoChangePagesTimer != null) return;
			myAutoChangePagesTimer = new System.Windows.Forms.Timer();
			myAutoChangePagesTimer.Tick += OnAutoChangePagesTimerTick;
			myAutoChangePagesTimer.Interval = 1000*ourAutoChangePagesInterval;
			myAutoChangePagesTimer.Start();
		}

		private void StopAutoChangePagesTimer() {
			if (myAutoChangePagesTimer != null) {
				myAutoChangePagesTimer.Stop();
				myAutoChangePagesTimer.Dispose();
				myAutoChangePagesTimer = null;
			}
		}

		/// <summary>
		/// Cycles the active page with wrap-around: with 4 pages, forward goes from 3 to 0 and
		/// backward goes from 0 to 3. It sets ActiveWorkspaceIndex directly, not through the undo
		/// buffer as tab clicks do.
		/// </summary>
		private void OnAutoChangePagesTimerTick(object sender, System.EventArgs e) {
			if (myConfiguration.Workspaces.Count < 2) return;
			if (ourAutoChangePagesBackward)
				ActiveWorkspaceIndex = ActiveWorkspaceIndex == 0 ? myConfiguration.Workspaces.Count-1 : ActiveWorkspaceIndex-1;
			else
				ActiveWorkspaceIndex = (ActiveWorkspaceIndex+1)%myConfiguration.Workspaces.Count;
		}

		private void OnMyViewStatusBarMenuItem_Click(object sender, System.EventArgs e) {
			StatusBarsVisible = !StatusBarsVisible;
		}

		/// <summary>
		/// Refreshes the check marks from current state each time the menu opens. The time-series
		/// items are updated only when the kit is a TimeSeriesFacet; otherwise the gapless item is
		/// disabled.
		/// </summary>
		private void OnMyOptionsMenuItem_Popup(object sender, System.EventArgs e) {
			myViewStatusBarMenuItem.Checked = StatusBarsVisible;
			myHideClientAreaScrollbarsMenuItem.Checked = HideScrollBars;
			myGaplessIntradayChartsMenuItem.Enabled = ApplicationMain.Kit is TimeSeriesFacet;
			if (ApplicationMain.Kit is TimeSeriesFacet) {
				myGaplessIntradayChartsMenuItem.Checked = ((TimeSeriesFacet) ApplicationMain.Kit).GaplessIntraday;
				// The settle and close-only items form a pair: exactly one is checked, decided by
				// UseCloseOnlyForDailyBars.
				myUseSettleThenCloseMenuItem.Checked = !((TimeSeriesFacet) ApplicationMain.Kit).UseCloseOnlyForDailyBars;
				myUseCloseOnlyMenuItem.Checked = ((TimeSeriesFacet) ApplicationMain.Kit).UseCloseOnlyForDailyBars;
				myFixHighLowRangeMenuItem.Checked = ((TimeSeriesFacet) ApplicationMain.Kit).FixSettleRange;
			}
			myVolatilityInPercentsMenuItem.Checked = VolatilityDisplayInPercents;
		}

		/// <summary>
		/// StatusBarsVisibleChanged fires only on a real change. Handlers such as
		/// OnStatusBarsVisibleChanged then apply the flag to a status bar manager.
		/// </summary>
		public static bool StatusBarsVisible {
			get { return ourStatusBarsVisible; }
			set {
				if (value != ourStatusBarsVisible) {
					ourStatusBarsVisible = value;
					if (StatusBarsVisibleChanged != null) StatusBarsVisibleChanged();
				}
			}
		}

		private void OnStatusBarsVisibleChanged() {
			myStatusBarManager.Visible = ourStatusBarsVisible;
		}
		#endregion

		#region E - Edit
		/// <summary>
		/// Undo and Redo are enabled from the undo buffer's current state each time the Edit menu
		/// opens.
		/// </summary>
		private void OnMyEditMenuItem_Popup(object sender, System.EventArgs e) {
			AdjustEditPluginMenuItems();
			myUndoMenuItem.Enabled = UndoBuffer.Get.CanUndo();
			myRedoMenuItem.Enabled = UndoBuffer.Get.CanRedo();
		}
    #endregion // Edit menu

		#region W, F12 Workspace Menus
		/// <summary>
		/// Labels name the active page, such as "&amp;Rename Page Rates". Delete and Cut are
		/// enabled only with more than one page; Clear needs at least one.
		/// </summary>
		private void OnMyWorkspaceMenuItem_Popup(object sender, EventArgs e) {
			string workspaceName = ActiveWorkspace.Name;
			myRenameWorkspaceMenuItem.Text = "&Rename Page " + workspaceName;
			myDeleteWorkspaceMenuItem.Text = "&Delete Page " + workspaceName;
			myClearWorkspaceMenuItem.Text = "C&lear Page " + workspaceName;
			myCutWorkspaceMenuItem.Text = "Cu&t Page " + workspaceName;
			myCopyWorkspaceMenuItem.Text = "&Copy Page " + workspaceName;
			myPasteWorkspaceMenuItem.Text = "&Paste Page From Clipboard";
			myDeleteWorkspaceMenuItem.Enabled = ApplicationMain.Configuration.Workspaces.Count > 1;
			myClearWorkspaceMenuItem.Enabled = ApplicationMain.Configuration.Workspaces.Count > 0;
			myCutWorkspaceMenuItem.Enabled = ApplicationMain.Configuration.Workspaces.Count > 1;
			myPasteWorkspaceMenuItem.Enabled = WorkspaceActionsHelper.CanPaste;
			myNeverHibernateWorkspaceMenuItem.Checked = ActiveWorkspace.NeverSuspend;
			myWorkspaceMenuSeparator2.Visible = false;
    }

		/// <summary>
		/// Rebuilds the F12 page list each time the menu opens, replacing the items between the two
		/// marker items.
		/// </summary>
		private void OnMenuF12MenuItem_Popup(object sender, EventArgs e) {
			AdjustMenuItemsBetweenTags(myMenuF12MenuItem.MenuItems, myF12WorkspaceListStartMenuItem, myF12WorkspaceListEndMenuItem, CreateWorkspaceListMenuItems());
		}

		/// <summary>
		/// One item per page, in configuration order, with the active page checked. Each item
		/// routes to OnWorkspacesListClick.
		/// </summary>
		private MenuItem[] CreateWorkspaceListMenuItems() {
			ArrayList list = new ArrayList();
			for (int ii = 0; ii < ApplicationMain.Configuration.Workspaces.Count; ii++) {
				MenuItem menuItem = new MenuItem(ApplicationMain.Configuration.Workspaces[ii].Name, OnWorkspacesListClick);
				if (ActiveWorkspaceIndex == ii) menuItem.Checked = true;
				list.Add(menuItem);
			}
			return (MenuItem[]) list.ToArray(typeof(MenuItem));
		}

		/// <summary>
		/// Looks the tab up by the clicked item's text, then switches through the undo buffer if
		/// that page isn't already active. Any error is ignored and the page stays as it is.
		/// </summary>
		private void OnWorkspacesListClick(object sender, EventArgs e) {
			MenuItem menuItem = (MenuItem) sender;
			if (menuItem == null) return;
			try {
				string workspaceName = menuItem.Text;
				Crownwood.Magic.Controls.TabPage page = myWorkspaceTabs.TabPages[workspaceName];
				int pageIndex = myWorkspaceTabs.TabPages.IndexOf(page);
				if (ActiveWorkspaceIndex != pageIndex) {
					UndoBuffer.Get.Execute(new MyChangeWorkspaceAction(this, pageIndex));
				}
			}
			catch { }
		}
		#endregion

		#region T - Tools
		#endregion

		#region Toolbar event handlers
		private void OnMyNewDocumentMenuItem_Click(object sender, EventArgs e) {
			ApplicationMain.OnFileNew();
		}

		private void OnMyOpenMenuItem_Click(object sender, EventArgs e) {
			ApplicationMain.OnFileOpen();
		}

		private void OnMyCloseDocumentMenuItem_Click(object sender, EventArgs e) {
			ApplicationMain.OnFileNew();
		}

		private void OnMySaveMenuItem_Click(object sender, EventArgs e) {
			ApplicationMain.SaveConfiguration();
		}

		private void OnMySaveAsMenuItem_Click(object sender, EventArgs e) {
			ApplicationMain.OnFileSaveAs();
		}
		#endregion

		#region Drag Drop event handlers
		private void SetToolTips() {
			this.myToolTip.SetToolTip(this.myWorkspaceTabs, "Your named pages are located here.  Use the mouse to click the one you want.");
			}

		private void OnMyTileHorizontallyMenuItem_Click(object sender, EventArgs e) {
			// Tiling runs as an undoable action on the active workspace.
			UndoBuffer.Get.Execute(new WindowLayoutAction(this, ActiveWorkspace, MdiLayout.TileHorizontal));
		}
	  


		/// <summary>
		/// Finds the Window model for the active MDI child and clones it into the active workspace
		/// as an undoable action.
		/// </summary>
		private void OnMyDuplicateWindowMenuItem_Click(object sender, EventArgs e) {
			Window window = ActiveWorkspace.FindWindow((Form) myActiveChildForm);
			UndoBuffer.Get.Execute(new CloneWindowUserAction(window, ApplicationMain.Kit, ActiveWorkspace));
		}

		private void OnMyTileVerticallyMenuItem_Click(object sender, EventArgs e) {
			UndoBuffer.Get.Execute(new WindowLayoutAction(this, ActiveWorkspace, MdiLayout.TileVertical));
		}

		private void OnMyCutWindowMenuItem_Click(object sender, EventArgs e) {
			Window window = ActiveWorkspace.FindWindow((Form) myActiveChildForm);
			UndoBuffer.Get.Execute(new CutWindowAction(window));
		}

		/// <summary>
		/// Paste is allowed when the clipboard holds SerializedWindowData whose template is known.
		/// For singleton templates, SingletonWindowToRemove must also find no existing window.
		/// Clipboard errors count as "can't paste".
		/// </summary>
		private bool CanPasteWindow() {
			try {
				IDataObject dataObject = DalleZo.Avalanche.DataExchange.ClipboardWrapper.GetDataObject();
				if (!dataObject.GetDataPresent(typeof(SerializedWindowData))) {
					return false;
				}
				SerializedWindowData serializedForm = (SerializedWindowData) dataObject.GetData(typeof(SerializedWindowData));
				FormTemplate template = PlugInManager.Instance.FindFormTemplate(serializedForm.TemplateMoniker);
				if (template == null) {
					return false;
				}
				if (template.SingletonType == FormTemplate.ESingletonType.None) {
					return true;
				}
				Window otherWindow = SingletonWindowToRemove(template);
				return otherWindow == null;
			} catch (DalleZo.Avalanche.DataExchange.ClipboardException) {
				return false;
			}
		}

		/// <summary>
		/// Checks with CanPasteWindow, then reads the clipboard again and passes the package to
		/// NewWindowFromPackageUserAction under the name "Paste Window".
		/// </summary>
		private void OnMyPasteMenuItem_Click(object sender, EventArgs e) {
			if (!CanPasteWindow()) return;
			try {
				IDataObject dataObject = DalleZo.Avalanche.DataExchange.ClipboardWrapper.GetDataObject();
				SerializedWindowData window = (SerializedWindowData) dataObject.GetData(typeof(SerializedWindowData));
				if (window == null) return;
				UndoBuffer.Get.Execute(new NewWindowFromPackageUserAction(ActiveWorkspace, window.Data, "Paste Window"));
			} catch (DalleZo.Avalanche.DataExchange.ClipboardException) {
				DalleZo.Avalanche.DataExchange.DataExchangeExceptionDialog.Execute(this);
			}
		}

    private void OnMyDeleteWorkspaceMenuItem_Click(object sender, EventArgs e) {
			// The page is deleted only when the tab control shows its close button; otherwise the
			// command does nothing.
			if (myWorkspaceTabs.ShowClose) {
				UndoBuffer.Get.Execute(new DeleteWorkspaceAction(ApplicationMain.Configuration, ActiveWorkspace));
      }
    }

		private void OnMyNeverHibernateWorkspaceMenuItem_Click(object sender, EventArgs e) {
			// The toggle goes through the undo buffer, like the other page commands.
			UndoBuffer.Get.Execute(new ToggleNeverHibernateAction(ActiveWorkspace));
		}

		#endregion

		#endregion
	}

}
