/*
 * Connects the main form's toolbar buttons to the same click handlers as the form's commands, and
 * keeps each button's enabled state in step with the active window, the number of open main forms
 * and the installed printers. InitializeToolbarControls builds one named proxy per button,
 * collects them into myProxies, attaches the Click handlers and sets the starting undo and redo
 * state. The print handlers go through the PrintManager singleton. Print and PrintAll refresh its
 * targets just before printing, while the preview handlers use whatever the last UpdateTargets
 * call set. SetToolbarItemEnablements calls SetPrintToolbarItemEnablements, which also refreshes
 * the targets, so the print buttons reflect the current window whenever enablements are
 * recalculated.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Threading;
using System.Windows.Forms;

using LorleZo;


using DalleZo.Avalanche;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Toolbars;

using DalleZo.Avalanche.ExpressionFunctions;

using DalleZo.Avalanche.Printing;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;
using Timer = System.Threading.Timer;

namespace AvalancheUI
{
	public partial class MainForm : Form, DomObjectContainer, DomObject, IToolbarSource
	{
        #region ToolbarProxies

        private void InitializeToolbarControls()
        {
            // Each proxy takes a string matching its field name; the enablement methods below
            // dereference these fields, so this method has to run before either of them.
            myNewTopLevelWindowButton = new ToolbarButtonProxy("NewTopLevelWindowButton");
            myNewWorkspaceButton = new ToolbarButtonProxy("NewWorkspaceButton");
            myOpenWorkspaceButton = new ToolbarButtonProxy("OpenWorkspaceButton");
            myCloseWorkspaceButton = new ToolbarButtonProxy("CloseWorkspaceButton");
            mySaveWorkspaceButton = new ToolbarButtonProxy("SaveWorkspaceButton");
            myPageSetupButton = new ToolbarButtonProxy("PageSetupButton");
            myPrintButton = new ToolbarButtonProxy("PrintButton");
            myPrintPreviewButton = new ToolbarButtonProxy("PrintPreviewButton");
            myPrintAllButton = new ToolbarButtonProxy("PrintAllButton");
            myPrintPreviewAllButton = new ToolbarButtonProxy("PrintPreviewAllButton");
            myPrintPageButton = new ToolbarButtonProxy("PrintPageButton");
            myPrintPreviewPageButton = new ToolbarButtonProxy("PrintPreviewPageButton");
            myEMailWindowButton = new ToolbarButtonProxy("EMailWindowButton");
            myImportPageButton = new ToolbarButtonProxy("ImportPageButton");
            myImportWindowButton = new ToolbarButtonProxy("ImportWindowButton");
            myExportPageButton = new ToolbarButtonProxy("ExportPageButton");
            myExportWindowButton = new ToolbarButtonProxy("ExportWindowButton");
            myExportImageButton = new ToolbarButtonProxy("ExportImageButton");
            myExportGUIButton = new ToolbarButtonProxy("ExportGUIButton");
            myUndoButton = new ToolbarButtonProxy("UndoButton");
            myRedoButton = new ToolbarButtonProxy("RedoButton");
            // Gathers the same 21 proxies into a single array so they can be handled as a group
            // apart from their individual fields.
            myProxies = new IToolbarItemProxy[]
                {
                    myNewTopLevelWindowButton, 
                    myNewWorkspaceButton,
                    myOpenWorkspaceButton,
                    myCloseWorkspaceButton,
                    mySaveWorkspaceButton,
                    myPageSetupButton,
                    myPrintButton,
                    myPrintPreviewButton,
                    myPrintAllButton,
                    myPrintPreviewAllButton,
                    myPrintPageButton,
                    myPrintPreviewPageButton,
                    myEMailWindowButton,
                    myImportPageButton,
                    myImportWindowButton,
                    myExportPageButton,
                    myExportWindowButton,
                    myExportImageButton,
                    myExportGUIButton,
                    myUndoButton,
                    myRedoButton
                };

            // Most buttons reuse handlers named for menu items, so the button and its command
            // share one code path; page setup and the four print buttons use the dedicated
            // handlers defined below instead.
            myNewTopLevelWindowButton.Click += myNewTopLevelWindowMenuItem_Click;
            myNewWorkspaceButton.Click += OnMyNewDocumentMenuItem_Click;
            myOpenWorkspaceButton.Click += OnMyOpenMenuItem_Click;
            myCloseWorkspaceButton.Click += OnMyCloseDocumentMenuItem_Click;
            mySaveWorkspaceButton.Click += OnMySaveMenuItem_Click;
            myPageSetupButton.Click += myPageSetupButton_Click;
            myPrintButton.Click += myPrintButton_Click;
            myPrintPreviewButton.Click += myPrintPreviewButton_Click;
            myPrintAllButton.Click += myPrintAllButton_Click;
            myPrintPreviewAllButton.Click += myPrintPreviewAllButton_Click;
            myPrintPageButton.Click += myPrintPageImageMenuItem_Click;
            myPrintPreviewPageButton.Click += myPreviewPageImageMenuItem_Click;
            myEMailWindowButton.Click += OnEmailWindowImage;
            myImportPageButton.Click += myImportWorkspaceMenuItem_Click;
            myImportWindowButton.Click += myImportWindowMenuItem_Click;
            myExportPageButton.Click += myExportWorkspaceMenuItem_Click;
            myExportWindowButton.Click += myExportWindowMenuItem_Click;
			myExportImageButton.Click += OnExportImageMenuItem_Click;
			myExportGUIButton.Click += myExportGUIMenuItem_Click;
			myUndoButton.Click += myUndoMenuItem_Click;
			myRedoButton.Click += myRedoMenuItem_Click;
			// Runs after the handlers are attached so the undo and redo buttons start out matching
			// the current undo state.
			UpdateUndoRedoButtons();
		}

        #region Printing Toolbar stuff

        private void myPageSetupButton_Click(object sender, EventArgs e)
        {
            //set up the page settings for the Pages that we want to print
            PrintManager.Instance.PageSetup();
        }

        private void myPrintButton_Click(object sender, EventArgs e)
        {
            // Targets are taken from the active MDI child, which may be null, plus the full target
            // list, refreshed immediately before printing so the output follows the window in
            // front now.
            PrintManager.Instance.UpdateTargets(ActiveMdiChild, GetAllPrintTargets());
            PrintManager.Instance.Print();

        }

        private void myPrintPreviewButton_Click(object sender, EventArgs e)
        {

            // Does not refresh targets itself; it relies on the most recent UpdateTargets call,
            // such as the one made when enablements were last set.
            PrintManager.Instance.PrintPreview();
        }

        private void myPrintAllButton_Click(object sender, EventArgs e)
        {
            PrintManager.Instance.UpdateTargets(ActiveMdiChild, GetAllPrintTargets());
            PrintManager.Instance.PrintAll();
        }

        private void myPrintPreviewAllButton_Click(object sender, EventArgs e)
        {
            PrintManager.Instance.PrintPreviewAll();
        }



		#endregion

		private void SetToolbarItemEnablements()
		{
            // Enabled only while open main forms are below the allowed maximum, for example with a
            // limit of 3 and 3 forms open, 3 < 3 is false and the button is disabled.
            myNewTopLevelWindowButton.Enabled = ApplicationMain.MainForms.Count < EnablementsHandler.Instance.MaxAllowedTopLevelWindows;
            // Printing Related items should also be set.
            SetPrintToolbarItemEnablements();
            // Email and Export Image should be set.
            AvalancheForm avalancheForm = ActiveAvalancheForm;
		    // Email needs an active form that is not marked INonExportableAsImage and is not
		    // minimized; unlike the export buttons below, it reads ActiveAvalancheForm rather than
		    // ActiveMdiChild.
		    myEMailWindowButton.Enabled = avalancheForm != null && !(avalancheForm is INonExportableAsImage) && avalancheForm.WindowState != FormWindowState.Minimized;
			var avalancheMdiChild = ActiveMdiChild as AvalancheForm;
            myExportWindowButton.Enabled = avalancheMdiChild != null;
            // Export image needs the same AvalancheForm child as export window, and additionally
            // that the child does not implement INonExportableAsImage.
            myExportImageButton.Enabled = avalancheMdiChild != null && ActiveMdiChild as INonExportableAsImage == null;


		}
        private void SetPrintToolbarItemEnablements()
        {
            // Refreshing first makes IsTargetOk and AreAllTargetsOk, read below, describe the
            // current active child and target list.
            PrintManager.Instance.UpdateTargets(ActiveMdiChild, GetAllPrintTargets());

            //check if we have valid printers
            bool printersOk = PrinterSettings.InstalledPrinters.Count > 0;
            // Page setup depends only on at least one printer being installed, not on whether any
            // target can be printed.
            if (!printersOk)
            {
                myPageSetupButton.Enabled = false;
            }
            else
            {
                myPageSetupButton.Enabled = true;
            }

            //stuff after this must also check if they are actually able to print that way
            //Print and Print Preview
            if (!PrintManager.Instance.IsTargetOk || !printersOk)
            {
                // Print and Print Preview need both a usable active target and an installed
                // printer; failing either disables both together.
                myPrintButton.Enabled = false;
                myPrintPreviewButton.Enabled = false;
            }
            else
            {
                myPrintButton.Enabled = true;
                myPrintPreviewButton.Enabled = true;
            }

            //Print and Print Preview All
            if (!PrintManager.Instance.AreAllTargetsOk || !printersOk)
            {
                // The All variants require every target to be usable, so one bad target disables
                // both, even when the active target alone would print.
                myPrintAllButton.Enabled = false;
                myPrintPreviewAllButton.Enabled = false;
            }
            else
            {
                myPrintAllButton.Enabled = true;
                myPrintPreviewAllButton.Enabled = true;
            }
            
        }
        
        #endregion
    }
}
