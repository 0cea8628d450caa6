using System;    
using System.Runtime.Remoting;       
using System.Diagnostics;       
using System.Collections.Generic;
using System.IO;               
using System.Drawing;          
using System.Drawing.Printing;  
using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.Win32;

namespace AvalancheUI
{
	public partial class MainForm : System.Windows.Forms.Form, DalleZo.Utility.Undo.DomObjectContainer, DalleZo.Utility.Undo.DomObject, LorleZo.IToolbarSource
	{
		/// <summary>
		/// Builds the main menu, whose hidden start/end tag items mark slots for items inserted at
		/// runtime, and the bottom page-tab strip.
		/// </summary>
		private void InitializeComponent() 
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.myMainMenu = new System.Windows.Forms.MainMenu(this.components);
			this.myFileMenuItem = new System.Windows.Forms.MenuItem();
			this.myNewWindowMenuItem = new System.Windows.Forms.MenuItem();
			this.myFileMenuSeparator1 = new System.Windows.Forms.MenuItem();
			this.myNewTopLevelWindowMenuItem = new System.Windows.Forms.MenuItem();
			this.myNewDocumentMenuItem = new System.Windows.Forms.MenuItem();
			this.myOpenDocumentMenuItem = new System.Windows.Forms.MenuItem();
			this.myCloseDocumentMenuItem = new System.Windows.Forms.MenuItem();
			this.mySaveDocumentMenuItem = new System.Windows.Forms.MenuItem();
			this.mySaveDocumentAsMenuItem = new System.Windows.Forms.MenuItem();
			this.myFileMenuSeparator2 = new System.Windows.Forms.MenuItem();
			this.myPrintStartMenuItem = new System.Windows.Forms.MenuItem();
			this.myPrintEndMenuItem = new System.Windows.Forms.MenuItem();
			this.myPrintPageImageMenuItem = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.myPreviewPageImageMenuItem = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.myFileMenuSeparator3 = new System.Windows.Forms.MenuItem();
			this.myEmailWindowImageMenuItem = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.myImportMenuItem = new System.Windows.Forms.MenuItem();
			this.myImportWorkspaceMenuItem = new System.Windows.Forms.MenuItem();
			this.myImportWindowMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.importUserDataMenuItem = new System.Windows.Forms.MenuItem();
			this.myExportMenuItem = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.myExportWorkspaceMenuItem = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.myExportWindowMenuItem = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.myExportImageMenuItem = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.myExportAllImagesMenuItem = new System.Windows.Forms.MenuItem();
			this.myExportPluginStartTagMenuItem = new System.Windows.Forms.MenuItem();
			this.myExportPluginEndTagMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.myExportGUIMenuItem = new System.Windows.Forms.MenuItem();
			this.exportUserDataMenuItem = new System.Windows.Forms.MenuItem();
			this.myFilePluginStartTagMenuItem = new System.Windows.Forms.MenuItem();
			this.myFilePluginEndTagMenuItem = new System.Windows.Forms.MenuItem();
			this.myFileMenuSeparator4 = new System.Windows.Forms.MenuItem();
			this.myRecentWorkspacesStartTagMenuItem = new System.Windows.Forms.MenuItem();
			this.myRecentWorkspacesEndTagMenuItem = new System.Windows.Forms.MenuItem();
			this.myExitMenuItem = new System.Windows.Forms.MenuItem();
			this.myEditMenuItem = new System.Windows.Forms.MenuItem();
			this.myUndoMenuItem = new System.Windows.Forms.MenuItem();
			this.myRedoMenuItem = new System.Windows.Forms.MenuItem();
			this.myEditMenuSeparator = new System.Windows.Forms.MenuItem();
			this.myEditPluginStartTagMenuItem = new System.Windows.Forms.MenuItem();
			this.myEditPluginEndTagMenuItem = new System.Windows.Forms.MenuItem();
			this.myTemplateMenuStartTagMenuItem = new System.Windows.Forms.MenuItem();
			this.myTemplateMenuEndTagMenuItem = new System.Windows.Forms.MenuItem();
			this.myActivePluginStartTagMenuItem = new System.Windows.Forms.MenuItem();
			this.myActivePluginEndTagMenuItem = new System.Windows.Forms.MenuItem();
			this.myOptionsMenuItem = new System.Windows.Forms.MenuItem();
			this.myDataSourcePropertiesMenuItem = new System.Windows.Forms.MenuItem();
			this.myAlertsNotificationPropertiesMenuItem = new System.Windows.Forms.MenuItem();
			this.myDefaultAnalytics = new System.Windows.Forms.MenuItem();
			this.myDummyMenuItem1 = new System.Windows.Forms.MenuItem();
			this.myEditDefaultAnalyticsParameters = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.myValueDisplayFormat = new System.Windows.Forms.MenuItem();
			this.myDummyMenuItem2 = new System.Windows.Forms.MenuItem();
			this.myTimeDisplayFormat = new System.Windows.Forms.MenuItem();
			this.myDummyMenuItem3 = new System.Windows.Forms.MenuItem();
			this.myVolatilityInPercentsMenuItem = new System.Windows.Forms.MenuItem();
			this.myGreekDisplayFormatMenuItem = new System.Windows.Forms.MenuItem();
			this.myDummyMenuItem5 = new System.Windows.Forms.MenuItem();
			this.myToolbarsMenuItem = new System.Windows.Forms.MenuItem();
			this.myDummyMenuItem4 = new System.Windows.Forms.MenuItem();
			this.myColorPrintingMenuItem = new System.Windows.Forms.MenuItem();
			this.myColorPrintingOnMenuItem = new System.Windows.Forms.MenuItem();
			this.myColorPrintingOffMenuItem = new System.Windows.Forms.MenuItem();
			this.myColorPrintingAutoMenuItem = new System.Windows.Forms.MenuItem();
			this.myGaplessIntradayChartsMenuItem = new System.Windows.Forms.MenuItem();
			this.myCloseValueForDailyBarsMenuItem = new System.Windows.Forms.MenuItem();
			this.myUseSettleThenCloseMenuItem = new System.Windows.Forms.MenuItem();
			this.myUseCloseOnlyMenuItem = new System.Windows.Forms.MenuItem();
			this.myFixHighLowRangeMenuItem = new System.Windows.Forms.MenuItem();
			this.myDefaultTrackingMenuItem = new System.Windows.Forms.MenuItem();
			this.myNoTrackingMenuItem = new System.Windows.Forms.MenuItem();
			this.myCrossTrackingMenuItem = new System.Windows.Forms.MenuItem();
			this.myBarTrackingMenuItem = new System.Windows.Forms.MenuItem();
			this.myDataTrackingMenuItem = new System.Windows.Forms.MenuItem();
			this.myStickyTrackingMenuItem = new System.Windows.Forms.MenuItem();
			this.myGlobalTrackingMenuItem = new System.Windows.Forms.MenuItem();
			this.myViewStatusBarMenuItem = new System.Windows.Forms.MenuItem();
			this.myExpressionMacrosMenuItem = new System.Windows.Forms.MenuItem();
			this.myExternalDataMenuItem = new System.Windows.Forms.MenuItem();
			this.myReplaceSymbolMenuItem = new System.Windows.Forms.MenuItem();
			this.mySymbolLinkingMenuItem = new System.Windows.Forms.MenuItem();
			this.mySymbolLinkingTriggerChoiceMenuItem = new System.Windows.Forms.MenuItem();
			this.mySymbolLinkTriggerClickMenuItem = new System.Windows.Forms.MenuItem();
			this.mySymbolLinkTriggerDoubleClickMenuItem = new System.Windows.Forms.MenuItem();
			this.mySymbolLinkTriggerAltClickMenuItem = new System.Windows.Forms.MenuItem();
			this.mySymbolLinkTriggerOffMenuItem = new System.Windows.Forms.MenuItem();
			this.myCurrentPageSymbolLinkingMenuItem = new System.Windows.Forms.MenuItem();
			this.myWholeWorkspaceSymbolLinkingMenuItem = new System.Windows.Forms.MenuItem();
			this.mnuAutoRecovery = new System.Windows.Forms.MenuItem();
			this.myPerformanceSettingsMenuItem = new System.Windows.Forms.MenuItem();
			this.myHideClientAreaScrollbarsMenuItem = new System.Windows.Forms.MenuItem();
			this.zeDataLoginMenuItem = new System.Windows.Forms.MenuItem();
			this.myWorkspaceMenuItem = new System.Windows.Forms.MenuItem();
			this.myNewWorkspaceMenuItem = new System.Windows.Forms.MenuItem();
			this.myRenameWorkspaceMenuItem = new System.Windows.Forms.MenuItem();
			this.myDeleteWorkspaceMenuItem = new System.Windows.Forms.MenuItem();
			this.myClearWorkspaceMenuItem = new System.Windows.Forms.MenuItem();
			this.myWorkspaceMenuSeparator0 = new System.Windows.Forms.MenuItem();
			this.myCutWorkspaceMenuItem = new System.Windows.Forms.MenuItem();
			this.myCopyWorkspaceMenuItem = new System.Windows.Forms.MenuItem();
			this.myPasteWorkspaceMenuItem = new System.Windows.Forms.MenuItem();
			this.myWorkspaceMenuSeparator1 = new System.Windows.Forms.MenuItem();
			this.myHibernatePagesAfterMenuItem = new System.Windows.Forms.MenuItem();
			this.myNeverHibernateWorkspaceMenuItem = new System.Windows.Forms.MenuItem();
			this.myMenuF12MenuItem = new System.Windows.Forms.MenuItem();
			this.myF12WorkspaceListStartMenuItem = new System.Windows.Forms.MenuItem();
			this.myF12WorkspaceListEndMenuItem = new System.Windows.Forms.MenuItem();
			this.myWorkspaceMenuSeparator2 = new System.Windows.Forms.MenuItem();
			this.myWorkspaceListStartMenuItem = new System.Windows.Forms.MenuItem();
			this.myWorkspaceListEndMenuItem = new System.Windows.Forms.MenuItem();
			this.myWindowMenuItem = new System.Windows.Forms.MenuItem();
			this.myWindowTitleBarMenuItem = new System.Windows.Forms.MenuItem();
			this.myWindowTitleBarNormalMenuItem = new System.Windows.Forms.MenuItem();
			this.myWindowTitleBarSmallMenuItem = new System.Windows.Forms.MenuItem();
			this.myWindowTitleBarHiddenMenuItem = new System.Windows.Forms.MenuItem();
			this.myAllWindowsTitleBarMenuItem = new System.Windows.Forms.MenuItem();
			this.myAllWindowsTitleBarNormalMenuItem = new System.Windows.Forms.MenuItem();
			this.myAllWindowsTitleBarSmallMenuItem = new System.Windows.Forms.MenuItem();
			this.myAllWindowsTitleBarHiddenMenuItem = new System.Windows.Forms.MenuItem();
			this.myWindowRenameMenuItem = new System.Windows.Forms.MenuItem();
			this.myWindowMenuSeparator1 = new System.Windows.Forms.MenuItem();
			this.myCutWindowMenuItem = new System.Windows.Forms.MenuItem();
			this.myCopyWindowMenuItem = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.myPasteWindowMenuItem = new System.Windows.Forms.MenuItem();
			this.myDuplicateWindowMenuItem = new System.Windows.Forms.MenuItem();
			this.myWindowMenuSeparator2 = new System.Windows.Forms.MenuItem();
			this.myTileHorizontallyMenuItem = new System.Windows.Forms.MenuItem();
			this.myTileVerticallyMenuItem = new System.Windows.Forms.MenuItem();
			this.myCascadeMenuItem = new System.Windows.Forms.MenuItem();
			this.myWindowActionsStartTagMenuItem = new System.Windows.Forms.MenuItem();
			this.myWindowActionsEndTagMenuItem = new System.Windows.Forms.MenuItem();
			this.myHelpMenuItem = new System.Windows.Forms.MenuItem();
			this.myDallezoHelp = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.myHelpQuickStart = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.myExcelTemplatesMenuItem = new System.Windows.Forms.MenuItem();
			this.myHelpMenuSeparator3 = new System.Windows.Forms.MenuItem();
			this.myDalleZoOnTheWeb = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.myUserFeedbackMenuItem = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.myCheckForUpdates = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.myHelpMenuSeparator1 = new System.Windows.Forms.MenuItem();
			this.MyAccountMenuItem = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.mySystemInformationMenuItem = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.myHelpMenuSeparator2 = new System.Windows.Forms.MenuItem();
			this.myTrainingVideosMenuItem = new System.Windows.Forms.MenuItem();
			this.myKnowledgeBaseMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.myRemoteSupportMenuItem = new System.Windows.Forms.MenuItem();
			this.myHelpMenuSeparator4 = new System.Windows.Forms.MenuItem();
			this.myAboutMenuItem = new DalleZo.Utility.CrashReporting.MenuItemWithErrorHandling();
			this.myDebugMenuItem = new System.Windows.Forms.MenuItem();
			this.myDebugExecuteMenuItem = new System.Windows.Forms.MenuItem();
			this.myDebugSkipMenuItem = new System.Windows.Forms.MenuItem();
			this.myDebugSeparator1 = new System.Windows.Forms.MenuItem();
			this.myDebugPlaybackMenuItem = new System.Windows.Forms.MenuItem();
			this.myDebugSaveAsMenuItem = new System.Windows.Forms.MenuItem();
			this.myDebugShowPerformanceCountersMenuItem = new System.Windows.Forms.MenuItem();
			this.miDebugOptionsCalculator = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.miDebugShowSymbolConversionMapping = new System.Windows.Forms.MenuItem();
			this.miDebugShowConvertedSymbols = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.miDebugFuturesChainFacetTest = new System.Windows.Forms.MenuItem();
			this.miDebugChains = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.miClearSavedBrandFromRegistry = new System.Windows.Forms.MenuItem();
			this.miSetSavedBrand = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.myToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.myWorkspaceTabs = new Crownwood.Magic.Controls.TabControl();
			this.SuspendLayout();
			// 
			// myMainMenu
			// 
			this.myMainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.myFileMenuItem,
																					   this.myEditMenuItem,
																					   this.myTemplateMenuStartTagMenuItem,
																					   this.myTemplateMenuEndTagMenuItem,
																					   this.myActivePluginStartTagMenuItem,
																					   this.myActivePluginEndTagMenuItem,
																					   this.myOptionsMenuItem,
																					   this.myWorkspaceMenuItem,
																					   this.myWindowMenuItem,
																					   this.myHelpMenuItem,
																					   this.myDebugMenuItem});
			// 
			// myFileMenuItem
			// 
			this.myFileMenuItem.Index = 0;
			this.myFileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							this.myNewWindowMenuItem,
																							this.myFileMenuSeparator1,
																							this.myNewTopLevelWindowMenuItem,
																							this.myNewDocumentMenuItem,
																							this.myOpenDocumentMenuItem,
																							this.myCloseDocumentMenuItem,
																							this.mySaveDocumentMenuItem,
																							this.mySaveDocumentAsMenuItem,
																							this.myFileMenuSeparator2,
																							this.myPrintStartMenuItem,
																							this.myPrintEndMenuItem,
																							this.myPrintPageImageMenuItem,
																							this.myPreviewPageImageMenuItem,
																							this.myFileMenuSeparator3,
																							this.myEmailWindowImageMenuItem,
																							this.menuItem2,
																							this.myImportMenuItem,
																							this.myExportMenuItem,
																							this.myFilePluginStartTagMenuItem,
																							this.myFilePluginEndTagMenuItem,
																							this.myFileMenuSeparator4,
																							this.myRecentWorkspacesStartTagMenuItem,
																							this.myRecentWorkspacesEndTagMenuItem,
																							this.myExitMenuItem});
			this.myFileMenuItem.MergeOrder = 20;
			this.myFileMenuItem.Text = "&File";
			this.myFileMenuItem.Popup += new System.EventHandler(this.myFileMenuItem_Popup);
			// 
			// myNewWindowMenuItem
			// 
			this.myNewWindowMenuItem.Index = 0;
			this.myNewWindowMenuItem.Text = "New &Window";
			// 
			// myFileMenuSeparator1
			// 
			this.myFileMenuSeparator1.Index = 1;
			this.myFileMenuSeparator1.Text = "-";
			// 
			// myNewTopLevelWindowMenuItem
			// 
			this.myNewTopLevelWindowMenuItem.Index = 2;
			this.myNewTopLevelWindowMenuItem.Text = "New &Top Level Window";
			this.myNewTopLevelWindowMenuItem.Click += new System.EventHandler(this.myNewTopLevelWindowMenuItem_Click);
			// 
			// myNewDocumentMenuItem
			// 
			this.myNewDocumentMenuItem.Index = 3;
			this.myNewDocumentMenuItem.Text = "&New Workspace";
			this.myNewDocumentMenuItem.Click += new System.EventHandler(this.OnMyNewDocumentMenuItem_Click);
			// 
			// myOpenDocumentMenuItem
			// 
			this.myOpenDocumentMenuItem.Index = 4;
			this.myOpenDocumentMenuItem.Text = "&Open Workspace";
			this.myOpenDocumentMenuItem.Click += new System.EventHandler(this.OnMyOpenMenuItem_Click);
			// 
			// myCloseDocumentMenuItem
			// 
			this.myCloseDocumentMenuItem.Index = 5;
			this.myCloseDocumentMenuItem.Text = "&Close Workspace";
			this.myCloseDocumentMenuItem.Click += new System.EventHandler(this.OnMyCloseDocumentMenuItem_Click);
			// 
			// mySaveDocumentMenuItem
			// 
			this.mySaveDocumentMenuItem.Index = 6;
			this.mySaveDocumentMenuItem.Text = "&Save Workspace";
			this.mySaveDocumentMenuItem.Click += new System.EventHandler(this.OnMySaveMenuItem_Click);
			// 
			// mySaveDocumentAsMenuItem
			// 
			this.mySaveDocumentAsMenuItem.Index = 7;
			this.mySaveDocumentAsMenuItem.Text = "Save Workspace &As";
			this.mySaveDocumentAsMenuItem.Click += new System.EventHandler(this.OnMySaveAsMenuItem_Click);
			// 
			// myFileMenuSeparator2
			// 
			this.myFileMenuSeparator2.Index = 8;
			this.myFileMenuSeparator2.Text = "-";
			// 
			// myPrintStartMenuItem
			// 
			this.myPrintStartMenuItem.Index = 9;
			this.myPrintStartMenuItem.Text = "Print Start Tag";
			this.myPrintStartMenuItem.Visible = false;
			// 
			// myPrintEndMenuItem
			// 
			this.myPrintEndMenuItem.Index = 10;
			this.myPrintEndMenuItem.Text = "Print End Tag";
			this.myPrintEndMenuItem.Visible = false;
			// 
			// myPrintPageImageMenuItem
			// 
			this.myPrintPageImageMenuItem.Index = 11;
			this.myPrintPageImageMenuItem.Text = "Print Page Image...";
			this.myPrintPageImageMenuItem.Click += new System.EventHandler(this.myPrintPageImageMenuItem_Click);
			// 
			// myPreviewPageImageMenuItem
			// 
			this.myPreviewPageImageMenuItem.Index = 12;
			this.myPreviewPageImageMenuItem.Text = "Print Preview Page Image...";
			this.myPreviewPageImageMenuItem.Click += new System.EventHandler(this.myPreviewPageImageMenuItem_Click);
			// 
			// myFileMenuSeparator3
			// 
			this.myFileMenuSeparator3.Index = 13;
			this.myFileMenuSeparator3.Text = "-";
			// 
			// myEmailWindowImageMenuItem
			// 
			this.myEmailWindowImageMenuItem.Index = 14;
			this.myEmailWindowImageMenuItem.Text = "&Email Window Image...";
			this.myEmailWindowImageMenuItem.Click += new System.EventHandler(this.OnEmailWindowImage);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 15;
			this.menuItem2.Text = "-";
			// 
			// myImportMenuItem
			// 
			this.myImportMenuItem.Index = 16;
			this.myImportMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.myImportWorkspaceMenuItem,
																							  this.myImportWindowMenuItem,
																							  this.menuItem8,
																							  this.importUserDataMenuItem});
			this.myImportMenuItem.Text = "Import";
			// 
			// myImportWorkspaceMenuItem
			// 
			this.myImportWorkspaceMenuItem.Index = 0;
			this.myImportWorkspaceMenuItem.Text = "Page";
			this.myImportWorkspaceMenuItem.Click += new System.EventHandler(this.myImportWorkspaceMenuItem_Click);
			// 
			// myImportWindowMenuItem
			// 
			this.myImportWindowMenuItem.Index = 1;
			this.myImportWindowMenuItem.Text = "Window";
			this.myImportWindowMenuItem.Click += new System.EventHandler(this.myImportWindowMenuItem_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 2;
			this.menuItem8.Text = "-";
			// 
			// importUserDataMenuItem
			// 
			this.importUserDataMenuItem.Index = 3;
			this.importUserDataMenuItem.Text = "Import User Data";
			this.importUserDataMenuItem.Click += new System.EventHandler(this.importUserDataMenuItem_Click);
			// 
			// myExportMenuItem
			// 
			this.myExportMenuItem.Index = 17;
			this.myExportMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.myExportWorkspaceMenuItem,
																							  this.myExportWindowMenuItem,
																							  this.myExportImageMenuItem,
																							  this.myExportAllImagesMenuItem,
																							  this.myExportPluginStartTagMenuItem,
																							  this.myExportPluginEndTagMenuItem,
																							  this.menuItem1,
																							  this.myExportGUIMenuItem,
																							  this.exportUserDataMenuItem});
			this.myExportMenuItem.Text = "Export";
			this.myExportMenuItem.Popup += new System.EventHandler(this.myExportMenuItem_Popup);
			// 
			// myExportWorkspaceMenuItem
			// 
			this.myExportWorkspaceMenuItem.Index = 0;
			this.myExportWorkspaceMenuItem.Text = "Page";
			this.myExportWorkspaceMenuItem.Click += new System.EventHandler(this.myExportWorkspaceMenuItem_Click);
			// 
			// myExportWindowMenuItem
			// 
			this.myExportWindowMenuItem.Index = 1;
			this.myExportWindowMenuItem.Text = "Window";
			this.myExportWindowMenuItem.Click += new System.EventHandler(this.myExportWindowMenuItem_Click);
			// 
			// myExportImageMenuItem
			// 
			this.myExportImageMenuItem.Index = 2;
			this.myExportImageMenuItem.Text = "Image";
			this.myExportImageMenuItem.Click += new System.EventHandler(this.OnExportImageMenuItem_Click);
			// 
			// myExportAllImagesMenuItem
			// 
			this.myExportAllImagesMenuItem.Index = 3;
			this.myExportAllImagesMenuItem.Text = "All Images";
			this.myExportAllImagesMenuItem.Click += new System.EventHandler(this.myExportAllImagesMenuItem_Click);
			// 
			// myExportPluginStartTagMenuItem
			// 
			this.myExportPluginStartTagMenuItem.Index = 4;
			this.myExportPluginStartTagMenuItem.Text = "myExportPluginStartTagMenuItem";
			this.myExportPluginStartTagMenuItem.Visible = false;
			// 
			// myExportPluginEndTagMenuItem
			// 
			this.myExportPluginEndTagMenuItem.Index = 5;
			this.myExportPluginEndTagMenuItem.Text = "myExportPluginEndTagMenuItem";
			this.myExportPluginEndTagMenuItem.Visible = false;
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 6;
			this.menuItem1.Text = "-";
			// 
			// myExportGUIMenuItem
			// 
			this.myExportGUIMenuItem.Index = 7;
			this.myExportGUIMenuItem.Text = "Export &GUI";
			this.myExportGUIMenuItem.Click += new System.EventHandler(this.myExportGUIMenuItem_Click);
			// 
			// exportUserDataMenuItem
			// 
			this.exportUserDataMenuItem.Index = 8;
			this.exportUserDataMenuItem.Text = "Export User Data";
			this.exportUserDataMenuItem.Click += new System.EventHandler(this.exportUserDataMenuItem_Click);
			// 
			// myFilePluginStartTagMenuItem
			// 
			this.myFilePluginStartTagMenuItem.Index = 18;
			this.myFilePluginStartTagMenuItem.Text = "myFilePluginStartTagMenuItem";
			this.myFilePluginStartTagMenuItem.Visible = false;
			// 
			// myFilePluginEndTagMenuItem
			// 
			this.myFilePluginEndTagMenuItem.Index = 19;
			this.myFilePluginEndTagMenuItem.Text = "myFilePluginEndTagMenuItem";
			this.myFilePluginEndTagMenuItem.Visible = false;
			// 
			// myFileMenuSeparator4
			// 
			this.myFileMenuSeparator4.Index = 20;
			this.myFileMenuSeparator4.Text = "-";
			// 
			// myRecentWorkspacesStartTagMenuItem
			// 
			this.myRecentWorkspacesStartTagMenuItem.Index = 21;
			this.myRecentWorkspacesStartTagMenuItem.Text = "myRecentWorkspacesStartTagMenuItem";
			this.myRecentWorkspacesStartTagMenuItem.Visible = false;
			// 
			// myRecentWorkspacesEndTagMenuItem
			// 
			this.myRecentWorkspacesEndTagMenuItem.Index = 22;
			this.myRecentWorkspacesEndTagMenuItem.Text = "myRecentWorkspacesEndTagMenuItem";
			this.myRecentWorkspacesEndTagMenuItem.Visible = false;
			// 
			// myExitMenuItem
			// 
			this.myExitMenuItem.Index = 23;
			this.myExitMenuItem.Text = "E&xit";
			this.myExitMenuItem.Click += new System.EventHandler(this.OnMyExitMenuItem_Click);
			// 
			// myEditMenuItem
			// 
			this.myEditMenuItem.Index = 1;
			this.myEditMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							this.myUndoMenuItem,
																							this.myRedoMenuItem,
																							this.myEditMenuSeparator,
																							this.myEditPluginStartTagMenuItem,
																							this.myEditPluginEndTagMenuItem});
			this.myEditMenuItem.MergeOrder = 30;
			this.myEditMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
			this.myEditMenuItem.Text = "&Edit";
			this.myEditMenuItem.Popup += new System.EventHandler(this.OnMyEditMenuItem_Popup);
			// 
			// myUndoMenuItem
			// 
			this.myUndoMenuItem.Enabled = false;
			this.myUndoMenuItem.Index = 0;
			this.myUndoMenuItem.Text = "&Undo";
			this.myUndoMenuItem.Click += new System.EventHandler(this.myUndoMenuItem_Click);
			// 
			// myRedoMenuItem
			// 
			this.myRedoMenuItem.Enabled = false;
			this.myRedoMenuItem.Index = 1;
			this.myRedoMenuItem.Text = "&Redo";
			this.myRedoMenuItem.Click += new System.EventHandler(this.myRedoMenuItem_Click);
			// 
			// myEditMenuSeparator
			// 
			this.myEditMenuSeparator.Index = 2;
			this.myEditMenuSeparator.Text = "-";
			// 
			// myEditPluginStartTagMenuItem
			// 
			this.myEditPluginStartTagMenuItem.Index = 3;
			this.myEditPluginStartTagMenuItem.Text = "myEditPluginStartTagMenuItem";
			this.myEditPluginStartTagMenuItem.Visible = false;
			// 
			// myEditPluginEndTagMenuItem
			// 
			this.myEditPluginEndTagMenuItem.Index = 4;
			this.myEditPluginEndTagMenuItem.Text = "myEditPluginEndTagMenuItem";
			this.myEditPluginEndTagMenuItem.Visible = false;
			// 
			// myTemplateMenuStartTagMenuItem
			// 
			this.myTemplateMenuStartTagMenuItem.Index = 2;
			this.myTemplateMenuStartTagMenuItem.Text = "myTemplateMenuStartTagMenuItem";
			this.myTemplateMenuStartTagMenuItem.Visible = false;
			// 
			// myTemplateMenuEndTagMenuItem
			// 
			this.myTemplateMenuEndTagMenuItem.Index = 3;
			this.myTemplateMenuEndTagMenuItem.Text = "myTemplateMenuEndTagMenuItem";
			this.myTemplateMenuEndTagMenuItem.Visible = false;
			// 
			// myActivePluginStartTagMenuItem
			// 
			this.myActivePluginStartTagMenuItem.Index = 4;
			this.myActivePluginStartTagMenuItem.Text = "myActivePluginStartTagMenuItem";
			this.myActivePluginStartTagMenuItem.Visible = false;
			// 
			// myActivePluginEndTagMenuItem
			// 
			this.myActivePluginEndTagMenuItem.Index = 5;
			this.myActivePluginEndTagMenuItem.Text = "myActivePluginEndTagMenuItem";
			this.myActivePluginEndTagMenuItem.Visible = false;
			// 
			// myOptionsMenuItem
			// 
			this.myOptionsMenuItem.Index = 6;
			this.myOptionsMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							   this.myDataSourcePropertiesMenuItem,
																							   this.myAlertsNotificationPropertiesMenuItem,
																							   this.myDefaultAnalytics,
																							   this.myEditDefaultAnalyticsParameters,
																							   this.myValueDisplayFormat,
																							   this.myTimeDisplayFormat,
																							   this.myVolatilityInPercentsMenuItem,
																							   this.myGreekDisplayFormatMenuItem,
																							   this.myToolbarsMenuItem,
																							   this.myColorPrintingMenuItem,
																							   this.myGaplessIntradayChartsMenuItem,
																							   this.myCloseValueForDailyBarsMenuItem,
																							   this.myFixHighLowRangeMenuItem,
																							   this.myDefaultTrackingMenuItem,
																							   this.myViewStatusBarMenuItem,
																							   this.myExpressionMacrosMenuItem,
																							   this.myExternalDataMenuItem,
																							   this.myReplaceSymbolMenuItem,
																							   this.mySymbolLinkingMenuItem,
																							   this.mnuAutoRecovery,
																							   this.myPerformanceSettingsMenuItem,
																							   this.myHideClientAreaScrollbarsMenuItem,
																							   this.zeDataLoginMenuItem});
			this.myOptionsMenuItem.Text = "P&references";
			this.myOptionsMenuItem.Popup += new System.EventHandler(this.OnMyOptionsMenuItem_Popup);
			// 
			// myDataSourcePropertiesMenuItem
			// 
			this.myDataSourcePropertiesMenuItem.Index = 0;
			this.myDataSourcePropertiesMenuItem.Text = "&Login Parameters";
			this.myDataSourcePropertiesMenuItem.Click += new System.EventHandler(this.OnDataSourcePropertiesMenuItemClicked);
			// 
			// myAlertsNotificationPropertiesMenuItem
			// 
			this.myAlertsNotificationPropertiesMenuItem.Index = 1;
			this.myAlertsNotificationPropertiesMenuItem.Text = "A&lerts Options";
			this.myAlertsNotificationPropertiesMenuItem.Click += new System.EventHandler(this.OnAlertsNotificationPropertiesClicked);
			// 
			// myDefaultAnalytics
			// 
			this.myDefaultAnalytics.Index = 2;
			this.myDefaultAnalytics.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								this.myDummyMenuItem1});
			this.myDefaultAnalytics.Text = "Default &Model";
			this.myDefaultAnalytics.Popup += new System.EventHandler(this.myDefaultAnalytics_Popup);
			// 
			// myDummyMenuItem1
			// 
			this.myDummyMenuItem1.Index = 0;
			this.myDummyMenuItem1.Text = "Dummy";
			// 
			// myEditDefaultAnalyticsParameters
			// 
			this.myEditDefaultAnalyticsParameters.Index = 3;
			this.myEditDefaultAnalyticsParameters.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																											  this.menuItem14});
			this.myEditDefaultAnalyticsParameters.Text = "Edit Default Model Parameters";
			this.myEditDefaultAnalyticsParameters.Popup += new System.EventHandler(this.myEditDefaultAnalyticsParameters_Popup);
			// 
			// menuItem14
			// 
			this.menuItem14.Index = 0;
			this.menuItem14.Text = "Dummy";
			// 
			// myValueDisplayFormat
			// 
			this.myValueDisplayFormat.Index = 4;
			this.myValueDisplayFormat.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								  this.myDummyMenuItem2});
			this.myValueDisplayFormat.Text = "&Price Display Format";
			this.myValueDisplayFormat.Popup += new System.EventHandler(this.myValueDisplayFormat_Popup);
			// 
			// myDummyMenuItem2
			// 
			this.myDummyMenuItem2.Index = 0;
			this.myDummyMenuItem2.Text = "Dummy";
			// 
			// myTimeDisplayFormat
			// 
			this.myTimeDisplayFormat.Index = 5;
			this.myTimeDisplayFormat.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.myDummyMenuItem3});
			this.myTimeDisplayFormat.Text = "&Time Display Format";
			this.myTimeDisplayFormat.Popup += new System.EventHandler(this.myTimeDisplayFormat_Popup);
			// 
			// myDummyMenuItem3
			// 
			this.myDummyMenuItem3.Index = 0;
			this.myDummyMenuItem3.Text = "Dummy";
			// 
			// myVolatilityInPercentsMenuItem
			// 
			this.myVolatilityInPercentsMenuItem.Index = 6;
			this.myVolatilityInPercentsMenuItem.Text = "Volatility Display in Percents";
			this.myVolatilityInPercentsMenuItem.Click += new System.EventHandler(this.myVolatilityInPercentsMenuItem_Click);
			// 
			// myGreekDisplayFormatMenuItem
			// 
			this.myGreekDisplayFormatMenuItem.Index = 7;
			this.myGreekDisplayFormatMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																										  this.myDummyMenuItem5});
			this.myGreekDisplayFormatMenuItem.Text = "T&heta/Vega Display Format";
			this.myGreekDisplayFormatMenuItem.Popup += new System.EventHandler(this.myGreekDisplayFormatMenuItem_Popup);
			// 
			// myDummyMenuItem5
			// 
			this.myDummyMenuItem5.Index = 0;
			this.myDummyMenuItem5.Text = "Dummy";
			// 
			// myToolbarsMenuItem
			// 
			this.myToolbarsMenuItem.Index = 8;
			this.myToolbarsMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								this.myDummyMenuItem4});
			this.myToolbarsMenuItem.Text = "T&oolbars";
			this.myToolbarsMenuItem.Popup += new System.EventHandler(this.myToolbars_Popup);
			// 
			// myDummyMenuItem4
			// 
			this.myDummyMenuItem4.Index = 0;
			this.myDummyMenuItem4.Text = "Dummy";
			// 
			// myColorPrintingMenuItem
			// 
			this.myColorPrintingMenuItem.Index = 9;
			this.myColorPrintingMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																									 this.myColorPrintingOnMenuItem,
																									 this.myColorPrintingOffMenuItem,
																									 this.myColorPrintingAutoMenuItem});
			this.myColorPrintingMenuItem.Text = "&Color Printing";
			this.myColorPrintingMenuItem.Popup += new System.EventHandler(this.myColorPrintingMenuItem_Popup);
			// 
			// myColorPrintingOnMenuItem
			// 
			this.myColorPrintingOnMenuItem.Index = 0;
			this.myColorPrintingOnMenuItem.Text = "O&n";
			this.myColorPrintingOnMenuItem.Click += new System.EventHandler(this.myColorPrintingOnMenuItem_Click);
			// 
			// myColorPrintingOffMenuItem
			// 
			this.myColorPrintingOffMenuItem.Index = 1;
			this.myColorPrintingOffMenuItem.Text = "O&ff";
			this.myColorPrintingOffMenuItem.Click += new System.EventHandler(this.myColorPrintingOffMenuItem_Click);
			// 
			// myColorPrintingAutoMenuItem
			// 
			this.myColorPrintingAutoMenuItem.Index = 2;
			this.myColorPrintingAutoMenuItem.Text = "&Auto";
			this.myColorPrintingAutoMenuItem.Visible = false;
			this.myColorPrintingAutoMenuItem.Click += new System.EventHandler(this.myColorPrintingAutoMenuItem_Click);
			// 
			// myGaplessIntradayChartsMenuItem
			// 
			this.myGaplessIntradayChartsMenuItem.Index = 10;
			this.myGaplessIntradayChartsMenuItem.Text = "&Gapless Intraday Charts";
			this.myGaplessIntradayChartsMenuItem.Click += new System.EventHandler(this.myGaplessIntradayChartsMenuItem_Click);
			// 
			// myCloseValueForDailyBarsMenuItem
			// 
			this.myCloseValueForDailyBarsMenuItem.Index = 11;
			this.myCloseValueForDailyBarsMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																											  this.myUseSettleThenCloseMenuItem,
																											  this.myUseCloseOnlyMenuItem});
			this.myCloseValueForDailyBarsMenuItem.Text = "Close &Value for Daily Bars";
			// 
			// myUseSettleThenCloseMenuItem
			// 
			this.myUseSettleThenCloseMenuItem.Index = 0;
			this.myUseSettleThenCloseMenuItem.Text = "&Settle";
			this.myUseSettleThenCloseMenuItem.Click += new System.EventHandler(this.myUseSettleThenCloseMenuItem_Click);
			// 
			// myUseCloseOnlyMenuItem
			// 
			this.myUseCloseOnlyMenuItem.Index = 1;
			this.myUseCloseOnlyMenuItem.Text = "&Close";
			this.myUseCloseOnlyMenuItem.Click += new System.EventHandler(this.myUseCloseOnlyMenuItem_Click);
			// 
			// myFixHighLowRangeMenuItem
			// 
			this.myFixHighLowRangeMenuItem.Index = 12;
			this.myFixHighLowRangeMenuItem.Text = "&Adjust High/Low";
			this.myFixHighLowRangeMenuItem.Click += new System.EventHandler(this.myFixHighLowRangeMenuItem_Click);
			// 
			// myDefaultTrackingMenuItem
			// 
			this.myDefaultTrackingMenuItem.Index = 13;
			this.myDefaultTrackingMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																									   this.myNoTrackingMenuItem,
																									   this.myCrossTrackingMenuItem,
																									   this.myBarTrackingMenuItem,
																									   this.myDataTrackingMenuItem,
																									   this.myStickyTrackingMenuItem,
																									   this.myGlobalTrackingMenuItem});
			this.myDefaultTrackingMenuItem.Text = "Initial Chart Tracking";
			this.myDefaultTrackingMenuItem.Popup += new System.EventHandler(this.myDefaultTrackingMenuItem_Popup);
			// 
			// myNoTrackingMenuItem
			// 
			this.myNoTrackingMenuItem.Index = 0;
			this.myNoTrackingMenuItem.Text = "None";
			this.myNoTrackingMenuItem.Click += new System.EventHandler(this.OnDefaultTrackingChanged);
			// 
			// myCrossTrackingMenuItem
			// 
			this.myCrossTrackingMenuItem.Index = 1;
			this.myCrossTrackingMenuItem.Text = "Cross";
			this.myCrossTrackingMenuItem.Click += new System.EventHandler(this.OnDefaultTrackingChanged);
			// 
			// myBarTrackingMenuItem
			// 
			this.myBarTrackingMenuItem.Index = 2;
			this.myBarTrackingMenuItem.Text = "Bar";
			this.myBarTrackingMenuItem.Click += new System.EventHandler(this.OnDefaultTrackingChanged);
			// 
			// myDataTrackingMenuItem
			// 
			this.myDataTrackingMenuItem.Index = 3;
			this.myDataTrackingMenuItem.Text = "Cursor";
			this.myDataTrackingMenuItem.Click += new System.EventHandler(this.OnDefaultTrackingChanged);
			// 
			// myStickyTrackingMenuItem
			// 
			this.myStickyTrackingMenuItem.Index = 4;
			this.myStickyTrackingMenuItem.Text = "Sticky";
			this.myStickyTrackingMenuItem.Click += new System.EventHandler(this.OnDefaultTrackingChanged);
			// 
			// myGlobalTrackingMenuItem
			// 
			this.myGlobalTrackingMenuItem.Index = 5;
			this.myGlobalTrackingMenuItem.Text = "Global";
			this.myGlobalTrackingMenuItem.Click += new System.EventHandler(this.OnDefaultTrackingChanged);
			// 
			// myViewStatusBarMenuItem
			// 
			this.myViewStatusBarMenuItem.Index = 14;
			this.myViewStatusBarMenuItem.Text = "&StatusBar";
			this.myViewStatusBarMenuItem.Click += new System.EventHandler(this.OnMyViewStatusBarMenuItem_Click);
			// 
			// myExpressionMacrosMenuItem
			// 
			this.myExpressionMacrosMenuItem.Index = 15;
			this.myExpressionMacrosMenuItem.Text = "Expression Shortcuts...";
			this.myExpressionMacrosMenuItem.Click += new System.EventHandler(this.myExpressionMacrosMenuItem_Click);
			// 
			// myExternalDataMenuItem
			// 
			this.myExternalDataMenuItem.Index = 16;
			this.myExternalDataMenuItem.Text = "External &Data...";
			this.myExternalDataMenuItem.Click += new System.EventHandler(this.myExternalDataMenuItem_Click);
			// 
			// myReplaceSymbolMenuItem
			// 
			this.myReplaceSymbolMenuItem.Index = 17;
			this.myReplaceSymbolMenuItem.Text = "&Replace Symbols...";
			this.myReplaceSymbolMenuItem.Click += new System.EventHandler(this.myReplaceSymbolMenuItem_Click);
			// 
			// mySymbolLinkingMenuItem
			// 
			this.mySymbolLinkingMenuItem.Index = 18;
			this.mySymbolLinkingMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																									 this.mySymbolLinkingTriggerChoiceMenuItem,
																									 this.myCurrentPageSymbolLinkingMenuItem,
																									 this.myWholeWorkspaceSymbolLinkingMenuItem});
			this.mySymbolLinkingMenuItem.Text = "Symbol Lin&king";
			this.mySymbolLinkingMenuItem.Popup += new System.EventHandler(this.mySymbolLinkingMenuItem_Popup);
			// 
			// mySymbolLinkingTriggerChoiceMenuItem
			// 
			this.mySymbolLinkingTriggerChoiceMenuItem.Index = 0;
			this.mySymbolLinkingTriggerChoiceMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																												 this.mySymbolLinkTriggerClickMenuItem,
																												 this.mySymbolLinkTriggerDoubleClickMenuItem,
																												 this.mySymbolLinkTriggerAltClickMenuItem,
																												 this.mySymbolLinkTriggerOffMenuItem});
			this.mySymbolLinkingTriggerChoiceMenuItem.Text = "Default Send Linked Symbols On";
			this.mySymbolLinkingTriggerChoiceMenuItem.Popup += new System.EventHandler(this.mySymbolLinkingTriggerChoiceMenuItem_Popup);
			// 
			// mySymbolLinkTriggerClickMenuItem
			// 
			this.mySymbolLinkTriggerClickMenuItem.Index = 0;
			this.mySymbolLinkTriggerClickMenuItem.Text = "Click";
			this.mySymbolLinkTriggerClickMenuItem.Click += new System.EventHandler(this.mySymbolLinkTriggerClickMenuItem_Click);
			// 
			// mySymbolLinkTriggerDoubleClickMenuItem
			// 
			this.mySymbolLinkTriggerDoubleClickMenuItem.Index = 1;
			this.mySymbolLinkTriggerDoubleClickMenuItem.Text = "Double Click";
			this.mySymbolLinkTriggerDoubleClickMenuItem.Click += new System.EventHandler(this.mySymbolLinkTriggerDoubleClickMenuItem_Click);
			// 
			// mySymbolLinkTriggerAltClickMenuItem
			// 
			this.mySymbolLinkTriggerAltClickMenuItem.Index = 2;
			this.mySymbolLinkTriggerAltClickMenuItem.Text = "Alt + Click";
			this.mySymbolLinkTriggerAltClickMenuItem.Click += new System.EventHandler(this.mySymbolLinkTriggerAltClickMenuItem_Click);
			// 
			// mySymbolLinkTriggerOffMenuItem
			// 
			this.mySymbolLinkTriggerOffMenuItem.Index = 3;
			this.mySymbolLinkTriggerOffMenuItem.Text = "Off";
			this.mySymbolLinkTriggerOffMenuItem.Click += new System.EventHandler(this.mySymbolLinkTriggerOffMenuItem_Click);
			// 
			// myCurrentPageSymbolLinkingMenuItem
			// 
			this.myCurrentPageSymbolLinkingMenuItem.Index = 1;
			this.myCurrentPageSymbolLinkingMenuItem.Text = "Apply to Current Page";
			this.myCurrentPageSymbolLinkingMenuItem.Click += new System.EventHandler(this.myCurrentPageSymbolLinkingMenuItem_Click);
			// 
			// myWholeWorkspaceSymbolLinkingMenuItem
			// 
			this.myWholeWorkspaceSymbolLinkingMenuItem.Index = 2;
			this.myWholeWorkspaceSymbolLinkingMenuItem.Text = "Apply to All Visible Pages";
			this.myWholeWorkspaceSymbolLinkingMenuItem.Click += new System.EventHandler(this.myWholeWorkspaceSymbolLinkingMenuItem_Click);
			// 
			// mnuAutoRecovery
			// 
			this.mnuAutoRecovery.Index = 19;
			this.mnuAutoRecovery.Text = "Auto Re&covery Properties...";
			this.mnuAutoRecovery.Click += new System.EventHandler(this.mnuAutoRecovery_Click);
			// 
			// myPerformanceSettingsMenuItem
			// 
			this.myPerformanceSettingsMenuItem.Index = 20;
			this.myPerformanceSettingsMenuItem.Text = "Per&formance Optimization";
			this.myPerformanceSettingsMenuItem.Click += new System.EventHandler(this.myPerformanceSettingsMenuItem_Click);
			// 
			// myHideClientAreaScrollbarsMenuItem
			// 
			this.myHideClientAreaScrollbarsMenuItem.Index = 21;
			this.myHideClientAreaScrollbarsMenuItem.Text = "Hide Client Area Scrollbars";
			this.myHideClientAreaScrollbarsMenuItem.Click += new System.EventHandler(this.myHideClientAreaScrollbarsMenuItem_Click);
			// 
			// zeDataLoginMenuItem
			// 
			this.zeDataLoginMenuItem.Index = 22;
			this.zeDataLoginMenuItem.Text = "ZE Data Login Parameters";
			this.zeDataLoginMenuItem.Click += new System.EventHandler(this.zeDataLoginMenuItem_Click);
			// 
			// myWorkspaceMenuItem
			// 
			this.myWorkspaceMenuItem.Index = 7;
			this.myWorkspaceMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								this.myNewWorkspaceMenuItem,
																								this.myRenameWorkspaceMenuItem,
																								this.myDeleteWorkspaceMenuItem,
																								this.myClearWorkspaceMenuItem,
																								this.myWorkspaceMenuSeparator0,
																								this.myCutWorkspaceMenuItem,
																								this.myCopyWorkspaceMenuItem,
																								this.myPasteWorkspaceMenuItem,
																								this.myWorkspaceMenuSeparator1,
																								this.myHibernatePagesAfterMenuItem,
																								this.myNeverHibernateWorkspaceMenuItem,
																								this.myMenuF12MenuItem,
																								this.myWorkspaceMenuSeparator2,
																								this.myWorkspaceListStartMenuItem,
																								this.myWorkspaceListEndMenuItem});
			this.myWorkspaceMenuItem.Text = "&Page";
			this.myWorkspaceMenuItem.Popup += new System.EventHandler(this.OnMyWorkspaceMenuItem_Popup);
			// 
			// myNewWorkspaceMenuItem
			// 
			this.myNewWorkspaceMenuItem.Index = 0;
			this.myNewWorkspaceMenuItem.Text = "Add &New Page";
			this.myNewWorkspaceMenuItem.Click += new System.EventHandler(this.OnMyNewWorkspaceMenuItem_Click);
			// 
			// myRenameWorkspaceMenuItem
			// 
			this.myRenameWorkspaceMenuItem.Index = 1;
			this.myRenameWorkspaceMenuItem.Text = "&Rename Page";
			this.myRenameWorkspaceMenuItem.Click += new System.EventHandler(this.OnMyRenameWorkspaceMenuItem_Click);
			// 
			// myDeleteWorkspaceMenuItem
			// 
			this.myDeleteWorkspaceMenuItem.Index = 2;
			this.myDeleteWorkspaceMenuItem.Text = "&Delete Page";
			this.myDeleteWorkspaceMenuItem.Click += new System.EventHandler(this.OnMyDeleteWorkspaceMenuItem_Click);
			// 
			// myClearWorkspaceMenuItem
			// 
			this.myClearWorkspaceMenuItem.Index = 3;
			this.myClearWorkspaceMenuItem.Text = "C&lear Page";
			this.myClearWorkspaceMenuItem.Click += new System.EventHandler(this.OnMyClearWorkspaceMenuItem_Clicked);
			// 
			// myWorkspaceMenuSeparator0
			// 
			this.myWorkspaceMenuSeparator0.Index = 4;
			this.myWorkspaceMenuSeparator0.Text = "-";
			// 
			// myCutWorkspaceMenuItem
			// 
			this.myCutWorkspaceMenuItem.Index = 5;
			this.myCutWorkspaceMenuItem.Text = "Cu&t Page";
			this.myCutWorkspaceMenuItem.Click += new System.EventHandler(this.OnMyCutWorkspaceMenuItem_Click);
			// 
			// myCopyWorkspaceMenuItem
			// 
			this.myCopyWorkspaceMenuItem.Index = 6;
			this.myCopyWorkspaceMenuItem.Text = "&Copy Page";
			this.myCopyWorkspaceMenuItem.Click += new System.EventHandler(this.OnMyCopyWorkspaceMenuItem_Click);
			// 
			// myPasteWorkspaceMenuItem
			// 
			this.myPasteWorkspaceMenuItem.Index = 7;
			this.myPasteWorkspaceMenuItem.Text = "&Paste Page";
			this.myPasteWorkspaceMenuItem.Click += new System.EventHandler(this.OnMyPasteWorkspaceMenuItem_Click);
			// 
			// myWorkspaceMenuSeparator1
			// 
			this.myWorkspaceMenuSeparator1.Index = 8;
			this.myWorkspaceMenuSeparator1.Text = "-";
			// 
			// myHibernatePagesAfterMenuItem
			// 
			this.myHibernatePagesAfterMenuItem.Index = 9;
			this.myHibernatePagesAfterMenuItem.Text = "Hibernate Inactive Pages &After";
			// 
			// myNeverHibernateWorkspaceMenuItem
			// 
			this.myNeverHibernateWorkspaceMenuItem.Index = 10;
			this.myNeverHibernateWorkspaceMenuItem.Text = "Never &Hibernate This Page";
			this.myNeverHibernateWorkspaceMenuItem.Visible = false;
			this.myNeverHibernateWorkspaceMenuItem.Click += new System.EventHandler(this.OnMyNeverHibernateWorkspaceMenuItem_Click);
			// 
			// myMenuF12MenuItem
			// 
			this.myMenuF12MenuItem.Index = 11;
			this.myMenuF12MenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							   this.myF12WorkspaceListStartMenuItem,
																							   this.myF12WorkspaceListEndMenuItem});
			this.myMenuF12MenuItem.Text = "Menu  F12";
			this.myMenuF12MenuItem.Popup += new System.EventHandler(this.OnMenuF12MenuItem_Popup);
			// 
			// myF12WorkspaceListStartMenuItem
			// 
			this.myF12WorkspaceListStartMenuItem.Index = 0;
			this.myF12WorkspaceListStartMenuItem.Text = "myF12WorkspaceListStartMenuItem";
			this.myF12WorkspaceListStartMenuItem.Visible = false;
			// 
			// myF12WorkspaceListEndMenuItem
			// 
			this.myF12WorkspaceListEndMenuItem.Index = 1;
			this.myF12WorkspaceListEndMenuItem.Text = "myF12WorkspaceListEndMenuItem";
			this.myF12WorkspaceListEndMenuItem.Visible = false;
			// 
			// myWorkspaceMenuSeparator2
			// 
			this.myWorkspaceMenuSeparator2.Index = 12;
			this.myWorkspaceMenuSeparator2.Text = "-";
			// 
			// myWorkspaceListStartMenuItem
			// 
			this.myWorkspaceListStartMenuItem.Index = 13;
			this.myWorkspaceListStartMenuItem.Text = "myWorkspaceListStartMenuItem";
			this.myWorkspaceListStartMenuItem.Visible = false;
			// 
			// myWorkspaceListEndMenuItem
			// 
			this.myWorkspaceListEndMenuItem.Index = 14;
			this.myWorkspaceListEndMenuItem.Text = "myWorkspaceListEndMenuItem";
			this.myWorkspaceListEndMenuItem.Visible = false;
			// 
			// myWindowMenuItem
			// 
			this.myWindowMenuItem.Index = 8;
			this.myWindowMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.myWindowTitleBarMenuItem,
																							  this.myAllWindowsTitleBarMenuItem,
																							  this.myWindowRenameMenuItem,
																							  this.myWindowMenuSeparator1,
																							  this.myCutWindowMenuItem,
																							  this.myCopyWindowMenuItem,
																							  this.myPasteWindowMenuItem,
																							  this.myDuplicateWindowMenuItem,
																							  this.myWindowMenuSeparator2,
																							  this.myTileHorizontallyMenuItem,
																							  this.myTileVerticallyMenuItem,
																							  this.myCascadeMenuItem,
																							  this.myWindowActionsStartTagMenuItem,
																							  this.myWindowActionsEndTagMenuItem});
			this.myWindowMenuItem.MergeOrder = 40;
			this.myWindowMenuItem.MergeType = System.Windows.Forms.MenuMerge.MergeItems;
			this.myWindowMenuItem.Text = "&Window";
			this.myWindowMenuItem.Popup += new System.EventHandler(this.OnWindowMenu_Popup);
			// 
			// myWindowTitleBarMenuItem
			// 
			this.myWindowTitleBarMenuItem.Index = 0;
			this.myWindowTitleBarMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																									  this.myWindowTitleBarNormalMenuItem,
																									  this.myWindowTitleBarSmallMenuItem,
																									  this.myWindowTitleBarHiddenMenuItem});
			this.myWindowTitleBarMenuItem.Text = "Title Bar";
			this.myWindowTitleBarMenuItem.Popup += new System.EventHandler(this.myWindowTitleBarMenuItem_Popup);
			// 
			// myWindowTitleBarNormalMenuItem
			// 
			this.myWindowTitleBarNormalMenuItem.Index = 0;
			this.myWindowTitleBarNormalMenuItem.RadioCheck = true;
			this.myWindowTitleBarNormalMenuItem.Text = "Normal";
			this.myWindowTitleBarNormalMenuItem.Click += new System.EventHandler(this.OnSetNormalTitleBar);
			// 
			// myWindowTitleBarSmallMenuItem
			// 
			this.myWindowTitleBarSmallMenuItem.Index = 1;
			this.myWindowTitleBarSmallMenuItem.RadioCheck = true;
			this.myWindowTitleBarSmallMenuItem.Text = "Small";
			this.myWindowTitleBarSmallMenuItem.Click += new System.EventHandler(this.OnSetSmallTitleBar);
			// 
			// myWindowTitleBarHiddenMenuItem
			// 
			this.myWindowTitleBarHiddenMenuItem.Index = 2;
			this.myWindowTitleBarHiddenMenuItem.RadioCheck = true;
			this.myWindowTitleBarHiddenMenuItem.Text = "Hidden";
			this.myWindowTitleBarHiddenMenuItem.Click += new System.EventHandler(this.OnHideTitleBar);
			// 
			// myAllWindowsTitleBarMenuItem
			// 
			this.myAllWindowsTitleBarMenuItem.Index = 1;
			this.myAllWindowsTitleBarMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																										  this.myAllWindowsTitleBarNormalMenuItem,
																										  this.myAllWindowsTitleBarSmallMenuItem,
																										  this.myAllWindowsTitleBarHiddenMenuItem});
			this.myAllWindowsTitleBarMenuItem.Text = "Make All Title Bars";
			this.myAllWindowsTitleBarMenuItem.Popup += new System.EventHandler(this.myAllWindowsTitleBarMenuItem_Popup);
			// 
			// myAllWindowsTitleBarNormalMenuItem
			// 
			this.myAllWindowsTitleBarNormalMenuItem.Index = 0;
			this.myAllWindowsTitleBarNormalMenuItem.RadioCheck = true;
			this.myAllWindowsTitleBarNormalMenuItem.Text = "Normal";
			this.myAllWindowsTitleBarNormalMenuItem.Click += new System.EventHandler(this.OnSetNormalTitleBarForAllWindows);
			// 
			// myAllWindowsTitleBarSmallMenuItem
			// 
			this.myAllWindowsTitleBarSmallMenuItem.Index = 1;
			this.myAllWindowsTitleBarSmallMenuItem.RadioCheck = true;
			this.myAllWindowsTitleBarSmallMenuItem.Text = "Small";
			this.myAllWindowsTitleBarSmallMenuItem.Click += new System.EventHandler(this.OnSetSmallTitleBarForAllWindows);
			// 
			// myAllWindowsTitleBarHiddenMenuItem
			// 
			this.myAllWindowsTitleBarHiddenMenuItem.Index = 2;
			this.myAllWindowsTitleBarHiddenMenuItem.RadioCheck = true;
			this.myAllWindowsTitleBarHiddenMenuItem.Text = "Hidden";
			this.myAllWindowsTitleBarHiddenMenuItem.Click += new System.EventHandler(this.OnHideTitleBarForAllWindows);
			// 
			// myWindowRenameMenuItem
			// 
			this.myWindowRenameMenuItem.Index = 2;
			this.myWindowRenameMenuItem.Text = "Rename";
			this.myWindowRenameMenuItem.Click += new System.EventHandler(this.OnMyWindowRenameMenuItem_Click);
			// 
			// myWindowMenuSeparator1
			// 
			this.myWindowMenuSeparator1.Index = 3;
			this.myWindowMenuSeparator1.Text = "-";
			// 
			// myCutWindowMenuItem
			// 
			this.myCutWindowMenuItem.Index = 4;
			this.myCutWindowMenuItem.Text = "Cut Window";
			this.myCutWindowMenuItem.Click += new System.EventHandler(this.OnMyCutWindowMenuItem_Click);
			// 
			// myCopyWindowMenuItem
			// 
			this.myCopyWindowMenuItem.Index = 5;
			this.myCopyWindowMenuItem.Text = "Copy Window";
			this.myCopyWindowMenuItem.Click += new System.EventHandler(this.OnCopyWindow);
			// 
			// myPasteWindowMenuItem
			// 
			this.myPasteWindowMenuItem.Index = 6;
			this.myPasteWindowMenuItem.Text = "Paste Window";
			this.myPasteWindowMenuItem.Click += new System.EventHandler(this.OnMyPasteMenuItem_Click);
			// 
			// myDuplicateWindowMenuItem
			// 
			this.myDuplicateWindowMenuItem.Index = 7;
			this.myDuplicateWindowMenuItem.Text = "&Duplicate Window";
			this.myDuplicateWindowMenuItem.Click += new System.EventHandler(this.OnMyDuplicateWindowMenuItem_Click);
			// 
			// myWindowMenuSeparator2
			// 
			this.myWindowMenuSeparator2.Index = 8;
			this.myWindowMenuSeparator2.Text = "-";
			// 
			// myTileHorizontallyMenuItem
			// 
			this.myTileHorizontallyMenuItem.Index = 9;
			this.myTileHorizontallyMenuItem.Text = "Tile &Horizontally";
			this.myTileHorizontallyMenuItem.Click += new System.EventHandler(this.OnMyTileHorizontallyMenuItem_Click);
			// 
			// myTileVerticallyMenuItem
			// 
			this.myTileVerticallyMenuItem.Index = 10;
			this.myTileVerticallyMenuItem.Text = "Tile &Vertically";
			this.myTileVerticallyMenuItem.Click += new System.EventHandler(this.OnMyTileVerticallyMenuItem_Click);
			// 
			// myCascadeMenuItem
			// 
			this.myCascadeMenuItem.Index = 11;
			this.myCascadeMenuItem.Text = "C&ascade";
			this.myCascadeMenuItem.Click += new System.EventHandler(this.myCascadeMenuItem_Click);
			// 
			// myWindowActionsStartTagMenuItem
			// 
			this.myWindowActionsStartTagMenuItem.Index = 12;
			this.myWindowActionsStartTagMenuItem.Text = "myWindowActionsStartTagMenuItem";
			this.myWindowActionsStartTagMenuItem.Visible = false;
			// 
			// myWindowActionsEndTagMenuItem
			// 
			this.myWindowActionsEndTagMenuItem.Index = 13;
			this.myWindowActionsEndTagMenuItem.Text = "myWindowActionsEndTagMenuItem";
			this.myWindowActionsEndTagMenuItem.Visible = false;
			// 
			// myHelpMenuItem
			// 
			this.myHelpMenuItem.Index = 9;
			this.myHelpMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							this.myDallezoHelp,
																							this.myHelpQuickStart,
																							this.menuItem4,
																							this.myExcelTemplatesMenuItem,
																							this.myHelpMenuSeparator3,
																							this.myDalleZoOnTheWeb,
																							this.myUserFeedbackMenuItem,
																							this.myCheckForUpdates,
																							this.myHelpMenuSeparator1,
																							this.MyAccountMenuItem,
																							this.mySystemInformationMenuItem,
																							this.myHelpMenuSeparator2,
																							this.myTrainingVideosMenuItem,
																							this.myKnowledgeBaseMenuItem,
																							this.menuItem3,
																							this.myRemoteSupportMenuItem,
																							this.myHelpMenuSeparator4,
																							this.myAboutMenuItem});
			this.myHelpMenuItem.MergeOrder = 50;
			this.myHelpMenuItem.Text = "&Help";
			// 
			// myDallezoHelp
			// 
			this.myDallezoHelp.Index = 0;
			this.myDallezoHelp.Shortcut = System.Windows.Forms.Shortcut.F1;
			this.myDallezoHelp.Text = "Tradewell &Help";
			this.myDallezoHelp.Click += new System.EventHandler(this.DisplayFSHelp);
			// 
			// myHelpQuickStart
			// 
			this.myHelpQuickStart.Index = 1;
			this.myHelpQuickStart.Text = "Quick Start Guide";
			this.myHelpQuickStart.Click += new System.EventHandler(this.DisplayFSQuickStart);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 2;
			this.menuItem4.Text = "eSignal Symbol &List";
			this.menuItem4.Visible = false;
			this.menuItem4.Click += new System.EventHandler(this.OnShowESignalSymbolList);
			// 
			// myExcelTemplatesMenuItem
			// 
			this.myExcelTemplatesMenuItem.Index = 3;
			this.myExcelTemplatesMenuItem.Text = "Excel &Templates";
			this.myExcelTemplatesMenuItem.Click += new System.EventHandler(this.myExcelTemplatesMenuItem_Click);
			// 
			// myHelpMenuSeparator3
			// 
			this.myHelpMenuSeparator3.Index = 4;
			this.myHelpMenuSeparator3.Text = "-";
			// 
			// myDalleZoOnTheWeb
			// 
			this.myDalleZoOnTheWeb.Index = 5;
			this.myDalleZoOnTheWeb.Text = "Tradewell on the Web";
			this.myDalleZoOnTheWeb.Visible = false;
			this.myDalleZoOnTheWeb.Click += new System.EventHandler(this.GoToOwnerURL);
			// 
			// myUserFeedbackMenuItem
			// 
			this.myUserFeedbackMenuItem.Index = 6;
			this.myUserFeedbackMenuItem.Text = "User Feedback";
			this.myUserFeedbackMenuItem.Visible = false;
			this.myUserFeedbackMenuItem.Click += new System.EventHandler(this.myUserFeedbackMenuItem_Click);
			// 
			// myCheckForUpdates
			// 
			this.myCheckForUpdates.Index = 7;
			this.myCheckForUpdates.Text = "Check For Updates";
			this.myCheckForUpdates.Click += new System.EventHandler(this.OnCheckForUpdatesClicked);
			// 
			// myHelpMenuSeparator1
			// 
			this.myHelpMenuSeparator1.Index = 8;
			this.myHelpMenuSeparator1.Text = "-";
			// 
			// MyAccountMenuItem
			// 
			this.MyAccountMenuItem.Index = 9;
			this.MyAccountMenuItem.Text = "&My Account";
			this.MyAccountMenuItem.Click += new System.EventHandler(this.MyAccountMenuItem_Click);
			// 
			// mySystemInformationMenuItem
			// 
			this.mySystemInformationMenuItem.Index = 10;
			this.mySystemInformationMenuItem.Text = "System Information";
			this.mySystemInformationMenuItem.Click += new System.EventHandler(this.mySystemInformationMenuItem_Click);
			// 
			// myHelpMenuSeparator2
			// 
			this.myHelpMenuSeparator2.Index = 11;
			this.myHelpMenuSeparator2.Text = "-";
			// 
			// myTrainingVideosMenuItem
			// 
			this.myTrainingVideosMenuItem.Index = 12;
			this.myTrainingVideosMenuItem.Text = "Training Videos";
			this.myTrainingVideosMenuItem.Click += new System.EventHandler(this.myTrainingVideosMenuItem_Click);
			// 
			// myKnowledgeBaseMenuItem
			// 
			this.myKnowledgeBaseMenuItem.Index = 13;
			this.myKnowledgeBaseMenuItem.Text = "Knowledge Base";
			this.myKnowledgeBaseMenuItem.Click += new System.EventHandler(this.myKnowledgeBaseMenuItem_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 14;
			this.menuItem3.Text = "&Online Training";
			this.menuItem3.Click += new System.EventHandler(this.OnMenuOnlineTraining);
			// 
			// myRemoteSupportMenuItem
			// 
			this.myRemoteSupportMenuItem.Index = 15;
			this.myRemoteSupportMenuItem.Text = "Remote Support";
			this.myRemoteSupportMenuItem.Click += new System.EventHandler(this.myRemoteSupportMenuItem_Click);
			// 
			// myHelpMenuSeparator4
			// 
			this.myHelpMenuSeparator4.Index = 16;
			this.myHelpMenuSeparator4.Text = "-";
			// 
			// myAboutMenuItem
			// 
			this.myAboutMenuItem.Index = 17;
			this.myAboutMenuItem.Text = "&About Program...";
			this.myAboutMenuItem.Click += new System.EventHandler(this.myAboutMenuItem_Click);
			// 
			// myDebugMenuItem
			// 
			this.myDebugMenuItem.Enabled = false;
			this.myDebugMenuItem.Index = 10;
			this.myDebugMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.myDebugExecuteMenuItem,
																							 this.myDebugSkipMenuItem,
																							 this.myDebugSeparator1,
																							 this.myDebugPlaybackMenuItem,
																							 this.myDebugSaveAsMenuItem,
																							 this.myDebugShowPerformanceCountersMenuItem,
																							 this.miDebugOptionsCalculator,
																							 this.menuItem5,
																							 this.miDebugShowSymbolConversionMapping,
																							 this.miDebugShowConvertedSymbols,
																							 this.menuItem6,
																							 this.miDebugFuturesChainFacetTest,
																							 this.miDebugChains,
																							 this.menuItem7,
																							 this.miClearSavedBrandFromRegistry,
																							 this.miSetSavedBrand,
																							 this.menuItem9});
			this.myDebugMenuItem.Text = "&Debug";
			this.myDebugMenuItem.Visible = false;
			this.myDebugMenuItem.Popup += new System.EventHandler(this.myDebugMenuItem_Popup);
			// 
			// myDebugExecuteMenuItem
			// 
			this.myDebugExecuteMenuItem.Index = 0;
			this.myDebugExecuteMenuItem.Text = "Execute";
			this.myDebugExecuteMenuItem.Visible = false;
			this.myDebugExecuteMenuItem.Click += new System.EventHandler(this.myDebugExecuteMenuItem_Click);
			// 
			// myDebugSkipMenuItem
			// 
			this.myDebugSkipMenuItem.Index = 1;
			this.myDebugSkipMenuItem.Text = "Skip";
			this.myDebugSkipMenuItem.Visible = false;
			this.myDebugSkipMenuItem.Click += new System.EventHandler(this.myDebugSkipMenuItem_Click);
			// 
			// myDebugSeparator1
			// 
			this.myDebugSeparator1.Index = 2;
			this.myDebugSeparator1.Text = "-";
			this.myDebugSeparator1.Visible = false;
			// 
			// myDebugPlaybackMenuItem
			// 
			this.myDebugPlaybackMenuItem.Index = 3;
			this.myDebugPlaybackMenuItem.Text = "Playback...";
			this.myDebugPlaybackMenuItem.Visible = false;
			this.myDebugPlaybackMenuItem.Click += new System.EventHandler(this.myDebugPlaybackMenuItem_Click);
			// 
			// myDebugSaveAsMenuItem
			// 
			this.myDebugSaveAsMenuItem.Index = 4;
			this.myDebugSaveAsMenuItem.Text = "Save As";
			this.myDebugSaveAsMenuItem.Visible = false;
			this.myDebugSaveAsMenuItem.Click += new System.EventHandler(this.myDebugSaveAsMenuItem_Click);
			// 
			// myDebugShowPerformanceCountersMenuItem
			// 
			this.myDebugShowPerformanceCountersMenuItem.Index = 5;
			this.myDebugShowPerformanceCountersMenuItem.Text = "Show Performance Counters";
			this.myDebugShowPerformanceCountersMenuItem.Click += new System.EventHandler(this.myDebugShowPerformanceCountersMenuItem_Click);
			// 
			// miDebugOptionsCalculator
			// 
			this.miDebugOptionsCalculator.Index = 6;
			this.miDebugOptionsCalculator.Text = "Options Calculator";
			this.miDebugOptionsCalculator.Click += new System.EventHandler(this.miDebugOptionsCalculator_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 7;
			this.menuItem5.Text = "-";
			// 
			// miDebugShowSymbolConversionMapping
			// 
			this.miDebugShowSymbolConversionMapping.Index = 8;
			this.miDebugShowSymbolConversionMapping.Text = "Show Complete Symbol Conversion Map";
			this.miDebugShowSymbolConversionMapping.Click += new System.EventHandler(this.OnShowSymbolConversionMap);
			// 
			// miDebugShowConvertedSymbols
			// 
			this.miDebugShowConvertedSymbols.Index = 9;
			this.miDebugShowConvertedSymbols.Text = "Show Converted Symbols";
			this.miDebugShowConvertedSymbols.Click += new System.EventHandler(this.OnShowConvertedSymbols);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 10;
			this.menuItem6.Text = "-";
			// 
			// miDebugFuturesChainFacetTest
			// 
			this.miDebugFuturesChainFacetTest.Index = 11;
			this.miDebugFuturesChainFacetTest.Text = "Test IFuturesChainFacet";
			this.miDebugFuturesChainFacetTest.Click += new System.EventHandler(this.miDebugFuturesChainFacetTest_Click);
			// 
			// miDebugChains
			// 
			this.miDebugChains.Index = 12;
			this.miDebugChains.Text = "Debug Chains";
			this.miDebugChains.Click += new System.EventHandler(this.miDebugChains_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 13;
			this.menuItem7.Text = "-";
			// 
			// miClearSavedBrandFromRegistry
			// 
			this.miClearSavedBrandFromRegistry.Index = 14;
			this.miClearSavedBrandFromRegistry.Text = "Clear Saved Brand From Registry";
			this.miClearSavedBrandFromRegistry.Click += new System.EventHandler(this.miClearSavedBrandFromRegistry_Click);
			// 
			// miSetSavedBrand
			// 
			this.miSetSavedBrand.Index = 15;
			this.miSetSavedBrand.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.menuItem10});
			this.miSetSavedBrand.Text = "Set Saved Brand In Registry";
			this.miSetSavedBrand.Popup += new System.EventHandler(this.miSetSavedBrand_Popup);
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 0;
			this.menuItem10.Text = "dummy";
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 16;
			this.menuItem9.Text = "-";
			// 
			// myWorkspaceTabs
			// 
			this.myWorkspaceTabs.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.myWorkspaceTabs.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.myWorkspaceTabs.HotTrack = true;
			this.myWorkspaceTabs.Location = new System.Drawing.Point(0, -32);
			this.myWorkspaceTabs.Name = "myWorkspaceTabs";
			this.myWorkspaceTabs.PageDragEnabled = false;
			this.myWorkspaceTabs.ShowArrows = true;
			this.myWorkspaceTabs.ShrinkPagesToFit = false;
			this.myWorkspaceTabs.Size = new System.Drawing.Size(960, 32);
			this.myWorkspaceTabs.TabIndex = 10;
			this.myWorkspaceTabs.ClosePressed += new System.EventHandler(this.OnMyDeleteWorkspaceMenuItem_Click);
			this.myWorkspaceTabs.SelectionChanged += new System.EventHandler(this.OnMyWorkspaceTabsSelectionChanged);
			this.myWorkspaceTabs.DoubleClickTab += new Crownwood.Magic.Controls.TabControl.DoubleClickTabHandler(this.OnMyWorkspaceTabs_DoubleClickTab);
			this.myWorkspaceTabs.TabPageIPEStarted += new Crownwood.Magic.Controls.TabControl.TabPageIPEHandler(this.OnMyWorkspaceTabs_TabPageIPEStarted);
			this.myWorkspaceTabs.TabPageIPECanceled += new Crownwood.Magic.Controls.TabControl.TabPageIPEHandler(this.OnMyWorkspaceTabs_TabPageIPECanceled);
			this.myWorkspaceTabs.TabPageIPERenamed += new Crownwood.Magic.Controls.TabControl.TabPageIPERenamedHandler(this.OnMyWorkspaceTabs_TabPageIPERenamed);
			this.myWorkspaceTabs.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMyWorkspaceTabs_MouseUp);
			// 
			// MainForm
			// 
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(960, 0);
			this.Controls.Add(this.myWorkspaceTabs);
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.IsMdiContainer = true;
			this.Menu = this.myMainMenu;
			this.Name = "MainForm";
			this.Text = "Tradewell";
			this.ResumeLayout(false);

		}
    }
}
