/*
 * Holds the application's shared print state: a single PrintDocument, the page settings loaded
 * from and saved to XML, the printer settings, a header and footer font, and a current target plus
 * an optional list of targets. Print, preview and page setup entry points re-apply the current
 * settings to the document, show a dialog, and ask targets to create a snapshot before printing
 * and drop it afterwards. The document's BeginPrint, PrintPage and EndPrint events all go to this
 * class. It draws a footer, and a header when the target provides one, on every sheet, then passes
 * the remaining area to the target. In print-all mode the handlers walk the target list by index,
 * so several targets can share one print job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Xml.Serialization;
using AvalancheResources;

namespace DalleZo.Avalanche.Printing
{
	public class PrintManager : IDisposable
	{
		private PrintDocument myPrintDocument;
		private PageSettings myPageSettings;
		private PrinterSettings myPrinterSettings;
		private Font myHeaderFooterFont;

		/// <summary>
		/// These are derived from myTarget by the Target setter and must only be changed through
		/// it, so that IsTargetOk and the custom dialog choice stay consistent.
		/// </summary>
		private IPrintable myToPrint;
		private ICustomPrinting myCustPrint;
		private object myTarget;
		private object[] myAllTargets;
		/// <summary>
		/// The position in myAllTargets of the target currently printing during print-all. It is
		/// reset to 0 when each job begins.
		/// </summary>
		private int myCurPrintAllIndex = -1;
		/// <summary>
		/// Set only between BeginPrintAll and EndPrintAll. All three document handlers switch to
		/// walking the target list while it is true.
		/// </summary>
		private bool myInPrintAll = false;

		public PrintManager()
		{
			Init();
		}

		public void Dispose()
		{
			Deinit();
		}


		/// <summary>
		/// Builds the print menu and, as a side effect, records the targets the menu acts on. Every
		/// item is disabled when no printer is installed. Print and Preview also need an IPrintable
		/// target, and the "All" items need a non-empty target list.
		/// </summary>
		public MenuItem[] GetMenuItems(object target, object[] allTargets)
		{
			Target = target;
			myAllTargets = allTargets;
			
			MenuItem pageSetupItem = new MenuItem("Page Set&up...", pageSetupMenuItem_Click);
			pageSetupItem.Enabled = PrinterSettings.InstalledPrinters.Count != 0;

            MenuItem printItem = new MenuItem("&Print...", printMenuItem_Click, Shortcut.CtrlP);
			printItem.Enabled = IsTargetOk && PrinterSettings.InstalledPrinters.Count != 0;

            MenuItem printPreviewItem = new MenuItem("Print Pre&view...", printPreviewMenuItem_Click);
			printPreviewItem.Enabled = IsTargetOk && PrinterSettings.InstalledPrinters.Count != 0;

            MenuItem printAllItem = new MenuItem("Print All Windows In Page...", printAllMenuItem_Click);
			printAllItem.Enabled = PrinterSettings.InstalledPrinters.Count != 0 && myAllTargets != null && myAllTargets.Length > 0;

            MenuItem printPreviewAllItem = new MenuItem("Print Preview All Windows In Page...", printPreviewAllMenuItem_Click);
			printPreviewAllItem.Enabled = PrinterSettings.InstalledPrinters.Count != 0 && myAllTargets != null && myAllTargets.Length > 0;
			return new MenuItem[] {pageSetupItem, printItem, printPreviewItem, printAllItem, printPreviewAllItem };
		}

		public void UpdateTargets(object target, object[] allTargets)
		{
			Target = target;
			myAllTargets = allTargets;
		}

		private void LoadPageSettings()
		{
            myPageSettings = PrintManagerXmlUtility.LoadPageSettings();
		}

		private void SavePageSettings()
		{
            PrintManagerXmlUtility.SavePageSettings(myPageSettings);
		}

		private void Init()
		{
			// The page settings must be loaded before InitDocument, because InitDocument assigns
			// them to the new document.
			LoadPageSettings();
			myPrinterSettings = new PrinterSettings();
			InitDocument();
			if(myHeaderFooterFont == null)
			{
				myHeaderFooterFont = new Font("Courier New", 7, FontStyle.Bold);
			}
		}

		private void Deinit()
		{
			if(myHeaderFooterFont != null)
			{
				myHeaderFooterFont.Dispose();
				myHeaderFooterFont = null;
			}
			DeinitDocument();
		}

		/// <summary>
		/// The handlers are attached once here and stay attached until Deinit, so every print and
		/// preview run by this instance goes through them.
		/// </summary>
		private void InitDocument()
		{
			myPrintDocument = new PrintDocument();
			myPrintDocument.DefaultPageSettings = myPageSettings;
			myPrintDocument.PrinterSettings = myPrinterSettings;
			myPrintDocument.BeginPrint += new PrintEventHandler(printDoc_BeginPrint);
			myPrintDocument.PrintPage += new PrintPageEventHandler(printDoc_PrintPage);
			myPrintDocument.EndPrint += new PrintEventHandler(printDoc_EndPrint);
		}

		private void DeinitDocument()
		{
			if(myPrintDocument == null)
			{
				return;
			}
			myPrintDocument.BeginPrint -= new PrintEventHandler(printDoc_BeginPrint);
			myPrintDocument.PrintPage -= new PrintPageEventHandler(printDoc_PrintPage);
			myPrintDocument.EndPrint -= new PrintEventHandler(printDoc_EndPrint);
			myPrintDocument.Dispose();
			myPrintDocument = null;
		}

		

		/// <summary>
		/// An IPrintable target must already be set, because ToPrint is used without a check once
		/// the dialog returns OK. The settings are re-applied first because PageSetup may have
		/// replaced the objects.
		/// </summary>
		public void Print()
		{
			WSPrintFlags wsPrintFlags = new WSPrintFlags();
			wsPrintFlags.IsPrintAll = false;
            myPrintDocument.DefaultPageSettings = myPageSettings;
            myPrintDocument.PrinterSettings = myPrinterSettings;
            if (myCustPrint == null)
            {
                DialogResult result = new PrintDialog() { Document = myPrintDocument }.ShowDialog(Form.ActiveForm);

                if (result == DialogResult.OK)
                {
                    ToPrint.CreateSnapshot(wsPrintFlags);
                    try
                    {
                        // Errors from printing are ignored so that DropSnapshot still runs.
                        myPrintDocument.Print();
                    }
                    catch { }
                    ;
                    ToPrint.DropSnapshot();
                }
            }
            else
            {
                DialogResult result = myCustPrint.ShowCustomPrintDialog(myPrintDocument);
                if (result == DialogResult.OK)
                {
                    ToPrint.CreateSnapshot(wsPrintFlags);
                    try
                    {
                        myPrintDocument.Print();
                    }
                    catch { }
                    ;
                    ToPrint.DropSnapshot();
                }
            }
            // The target is cleared after every call, so IsTargetOk stays false until GetMenuItems
            // or UpdateTargets runs again.
            Target = null;
		}

		/// <summary>
		/// myAllTargets must be non-null here, because the snapshot loops iterate it without a
		/// check. Unlike PrintPreviewAll, this method also clears the target list when it finishes.
		/// </summary>
		public void PrintAll()
		{
            myPrintDocument.DefaultPageSettings = myPageSettings;
            myPrintDocument.PrinterSettings = myPrinterSettings;
            PrintDialog dialog = new PrintDialog();
			dialog.Document = myPrintDocument;
			if(dialog.ShowDialog(Form.ActiveForm) == DialogResult.OK)
			{
				BeginPrintAll();
				try
				{
					myPrintDocument.Print();
				}
				catch{};
				EndPrintAll();
			}
			dialog.Dispose();
			Target = null;
			myAllTargets = null;
		}

		private void BeginPrintAll()
		{
            // The flag is set before the snapshots are made and before Print starts, so
            // printDoc_BeginPrint sees print-all mode.
            myInPrintAll = true;
			CreateAllSnapshots();
		}

		private void EndPrintAll()
		{
			DropAllSnapshots();
			myInPrintAll = false;
		}

		private void CreateAllSnapshots()
		{
			WSPrintFlags wsPrintFlags = new WSPrintFlags();
			wsPrintFlags.IsPrintAll = true;
			foreach(object target in myAllTargets)
			{
				// Targets that are not IPrintable are skipped here and also when pages are
				// printed.
				IPrintable toPrint = target as IPrintable;
				if(toPrint != null)
					toPrint.CreateSnapshot(wsPrintFlags);
			}
		}

		private void DropAllSnapshots()
		{
			foreach(object target in myAllTargets)
			{
				IPrintable toPrint = target as IPrintable;
				if(toPrint != null)
					toPrint.DropSnapshot();
			}

		}

		public void PrintPreviewAll()
		{
            Size size = CalcPrintPreviewSize();
            myPrintDocument.DefaultPageSettings = myPageSettings;
            myPrintDocument.PrinterSettings = myPrinterSettings;
            using(PrintPreviewDialog dialog = new PrintPreviewDialog())
			{
                dialog.Height = size.Height;
                dialog.Width = size.Width;
                dialog.Document = myPrintDocument;
                dialog.Icon = AvalancheIcons.PlugInIcons.Print;

                BeginPrintAll();
                try
                {
                    dialog.ShowDialog(Form.ActiveForm);
				}
				catch(Exception){}
				EndPrintAll();
			}
			Target = null;
		}

        /// <summary>
        /// Same fallback chain as ImagePrinter, but it uses half the working area; 1920x1040 gives
        /// 960x520.
        /// </summary>
        private Size CalcPrintPreviewSize()
        {
            Form form = Form.ActiveForm;
            if (form != null)
            {
                return form.ClientSize;
            }

            Screen screen = Screen.PrimaryScreen;
            if (screen != null)
            {
                // work around for Microsoft tablet PC bug; set to 50% of working area
                Size workingAreaSize = screen.WorkingArea.Size;
                return new Size(workingAreaSize.Width / 2, workingAreaSize.Height / 2);
            }

            return new Size(500, 300);
        }


		public void PrintPreview()
		{
            Size size = CalcPrintPreviewSize();
            myPrintDocument.DefaultPageSettings = myPageSettings;
            myPrintDocument.PrinterSettings = myPrinterSettings;
            if (myCustPrint != null)
            {
                // A cancelled options dialog returns before any snapshot is taken. In that case
                // the target is not cleared.
                DialogResult result = myCustPrint.ShowCustomPrintOptionsDialog(myPrintDocument);
                if (result != DialogResult.OK)
                {
                    return;
                }
            }
            using(PrintPreviewDialog dialog = new PrintPreviewDialog())
			{
                dialog.Height = size.Height;
                dialog.Width = size.Width;
                dialog.Document = myPrintDocument;
                dialog.Icon = AvalancheIcons.PlugInIcons.Print;

                WSPrintFlags wsPrintFlags = new WSPrintFlags();
                wsPrintFlags.IsPrintAll = false;
                ToPrint.CreateSnapshot(wsPrintFlags);
                try
                {
                    dialog.ShowDialog(Form.ActiveForm);
				}
				catch(Exception){}
				ToPrint.DropSnapshot();
			}
			Target = null;
		}

		/// <summary>
		/// Scales each margin by 2.54 and rounds. For example, a left margin of 39 becomes
		/// Math.Round(99.06), which is 99.
		/// </summary>
		private void convertMetricToUs(Margins m)
		{
			// MS bug: page setup dialog keep values in 1 inch (Us measurement) for metric systesm (the .MOD file always in inches)
			m.Bottom = (int)Math.Round(m.Bottom * 2.54);
			m.Top = (int)Math.Round(m.Top * 2.54);
			m.Left = (int)Math.Round(m.Left * 2.54);
			m.Right = (int)Math.Round(m.Right * 2.54);
		}

		private bool isMicrosoftPageSetupDialogBugActive()
		{
			// The correction is chosen solely by whether the current region uses the metric
			// system, not by anything the dialog reports.
			return System.Globalization.RegionInfo.CurrentRegion.IsMetric;
		}

		private void fixMarginsAfterPageSetupDialog()
		{
			if(isMicrosoftPageSetupDialogBugActive())
			{
				convertMetricToUs(myPageSettings.Margins);
			}

		}

		/// <summary>
		/// On OK, the dialog's settings objects replace the stored ones, the margin correction is
		/// applied, and the page settings are saved. Later print calls pick up the new objects
		/// because each one re-applies them to the document.
		/// </summary>
		public void PageSetup()
		{
			using(PageSetupDialog dialog = new PageSetupDialog())
			{
				dialog.AllowPaper = true;
				dialog.AllowOrientation = true;
				dialog.AllowMargins = true;
				dialog.PrinterSettings = myPrinterSettings;
				dialog.PageSettings = myPageSettings;
				if(dialog.ShowDialog(Form.ActiveForm) == DialogResult.OK)
				{
					myPageSettings = dialog.PageSettings;
					myPrinterSettings = dialog.PrinterSettings;
					this.fixMarginsAfterPageSetupDialog();
					SavePageSettings();
				}
				Target = null;
			}
		}

		/// <summary>
		/// Scans forward from the current index to the first target that is IPrintable and does not
		/// cancel in BeginPrint. It leaves both Target and the index on that target. For example,
		/// with the list [non-printable, cancels, accepts] starting at 0, it returns true with the
		/// index at 2. Returns false when the end of the list is reached.
		/// </summary>
		private bool beginPrintCurTarget()
		{
			if(!myInPrintAll || myAllTargets == null)
				return false;

			for(; myCurPrintAllIndex < myAllTargets.Length; ++myCurPrintAllIndex)
			{
				Target = myAllTargets[myCurPrintAllIndex];
				if(ToPrint == null)
					continue;

				WSPrintEventArgs args = new WSPrintEventArgs();
				args.wsPrintFlags.IsPrintAll = true;
				ToPrint.BeginPrint(args);
				if(!args.Cancel)
					return true;
			}
			return false;
		}

		private void endPrintCurTarget()
		{
			WSPrintEventArgs args = new WSPrintEventArgs();
			args.wsPrintFlags.IsPrintAll = true;
			ToPrint.EndPrint(args);
		}

		private bool beginPrintFirstTarget()
		{
			myCurPrintAllIndex = 0;
			return beginPrintCurTarget();
		}

		private bool beginPrintNextTarget()
		{
			++myCurPrintAllIndex;
			return beginPrintCurTarget();
		}
		
		/// <summary>
		/// Fills one sheet during print-all. If the target cancels a page, the next target is
		/// started and prints on the same sheet. If the target has more pages, the job continues
		/// with it. Otherwise the target gets EndPrint, the next one begins, and HasMorePages is
		/// forced to true so a new sheet follows. A cancelled target receives no EndPrint call.
		/// </summary>
		private bool printNextPage(WSPrintPageEventArgs e, Rectangle headerBounds, Rectangle marginBoundsWithHeader)
		{
			for(;;)
			{
				IPrintableHeader printableWithHeader = ToPrint as IPrintableHeader;
				if(printableWithHeader != null)
				{
					StringFormat format = new StringFormat();
			
					e.Graphics.DrawString(printableWithHeader.PrintHeaderText(PrintHeaderTextPosition.Left), myHeaderFooterFont, Brushes.Black, headerBounds, format);
					format.Alignment = StringAlignment.Center;
					e.Graphics.DrawString(printableWithHeader.PrintHeaderText(PrintHeaderTextPosition.Center), myHeaderFooterFont, Brushes.Black, headerBounds, format);
					format.Alignment = StringAlignment.Far;
					e.Graphics.DrawString(printableWithHeader.PrintHeaderText(PrintHeaderTextPosition.Right), myHeaderFooterFont, Brushes.Black, headerBounds, format);
	
					// The target draws into the area below the header, and its Cancel and
					// HasMorePages results are copied back into e for the checks that follow.
					WSPrintPageEventArgs e2 = new WSPrintPageEventArgs(e.Graphics, marginBoundsWithHeader, e.PageBounds, e.PageSettings);
					ToPrint.PrintPage(e2);
					e2.CopyTo(e);
				}
				else
				{
					ToPrint.PrintPage(e);
				}
				if(e.Cancel)
				{
					if(!beginPrintNextTarget())
						return false;
					e.Cancel = false;
					continue; // and print another page for current target
				}
				if(e.HasMorePages)
				{
					return true;
				}
				endPrintCurTarget();
				if(!beginPrintNextTarget())
				{
					return false;
				}
				e.HasMorePages = true;
				return true;
			}
		}

		private void printDoc_BeginPrint(object sender, PrintEventArgs e)
		{
			WSPrintEventArgs args = new WSPrintEventArgs();
			args.wsPrintFlags.IsPrintAll = myInPrintAll;
			if(myInPrintAll)
			{
				// If no target in the list accepts BeginPrint, the whole job is cancelled before
				// any page is printed.
				args.Cancel = !beginPrintFirstTarget();
			}
			else if(IsTargetOk)
			{
				ToPrint.BeginPrint(args);
			}
			args.CopyTo(e);
		}

		/// <summary>
		/// Reserves space for the header and footer using the height of one line of the font. For
		/// example, with margins at top 100, height 900 and a line height of 12, the footer
		/// occupies 988 to 1000. A target without a header gets top 100 and height 876. A target
		/// with a header gets top 124 and height 852, below the header strip at 100 to 112.
		/// </summary>
		private void printDoc_PrintPage(object sender, PrintPageEventArgs e)
		{
			Rectangle marginBounds = e.MarginBounds;
			int headerHeight = e.Graphics.MeasureString("H", myHeaderFooterFont).ToSize().Height;

			Rectangle headerBounds = new Rectangle(marginBounds.Left, marginBounds.Top, marginBounds.Width, headerHeight);
			Rectangle footerBounds = new Rectangle(marginBounds.Left, marginBounds.Bottom - headerHeight, marginBounds.Width, headerHeight);
			Rectangle marginBoundsWithoutHeaders = new Rectangle(e.MarginBounds.Left, e.MarginBounds.Top, e.MarginBounds.Width, e.MarginBounds.Height - 2 * headerHeight);
			Rectangle marginBoundsWithHeader = new Rectangle(e.MarginBounds.Left, e.MarginBounds.Top + 2 * headerHeight, e.MarginBounds.Width, e.MarginBounds.Height - 4 * headerHeight);
			
			WSPrintPageEventArgs args = new WSPrintPageEventArgs(e.Graphics, marginBoundsWithoutHeaders, e.PageBounds, e.PageSettings);
			args.wsPrintFlags.IsPrintAll = myInPrintAll;
			StringFormat format = new StringFormat();
			


			string fullCaption = AvalancheResources.CompanyInfo.FullProductName + " - Copyright © " + AvalancheResources.CompanyInfo.CompanyName;
			e.Graphics.DrawString(fullCaption, myHeaderFooterFont, Brushes.Black, footerBounds, format);
			format.Alignment = StringAlignment.Far;
			// Format "D" is the long date of the current culture, followed by a 12-hour time with
			// an AM/PM marker.
			e.Graphics.DrawString(DateTime.Now.ToString("D") + " " + DateTime.Now.ToString("hh:mm tt") , myHeaderFooterFont, Brushes.Black, footerBounds, format);
			// Draws a rule 2 units above the footer strip, across the full margin width.
			e.Graphics.DrawLine(Pens.Black, e.MarginBounds.Left, e.MarginBounds.Bottom - headerHeight - 2, e.MarginBounds.Right, e.MarginBounds.Bottom - headerHeight - 2);


			if(myInPrintAll)
			{
				printNextPage(args, headerBounds, marginBoundsWithHeader);
			}
			else if(IsTargetOk)
			{
				IPrintableHeader printableWithHeader = ToPrint as IPrintableHeader;
				if(printableWithHeader != null)
				{
					StringFormat format2 = new StringFormat();
			
					e.Graphics.DrawString(printableWithHeader.PrintHeaderText(PrintHeaderTextPosition.Left), myHeaderFooterFont, Brushes.Black, headerBounds, format2);
					format2.Alignment = StringAlignment.Center;
					e.Graphics.DrawString(printableWithHeader.PrintHeaderText(PrintHeaderTextPosition.Center), myHeaderFooterFont, Brushes.Black, headerBounds, format2);
					format2.Alignment = StringAlignment.Far;
					e.Graphics.DrawString(printableWithHeader.PrintHeaderText(PrintHeaderTextPosition.Right), myHeaderFooterFont, Brushes.Black, headerBounds, format2);
	
					WSPrintPageEventArgs e2 = new WSPrintPageEventArgs(e.Graphics, marginBoundsWithHeader, e.PageBounds, e.PageSettings);	
					e2.wsPrintFlags.IsPrintAll = myInPrintAll;
					ToPrint.PrintPage(e2);
					e2.CopyTo(args);
				}
				else
				{
					ToPrint.PrintPage(args);
				}
			}
			// Carries the target's HasMorePages and Cancel results back to the PrintDocument,
			// which decides from them whether another sheet follows.
			args.CopyTo(e);
		}
		
		private void printDoc_EndPrint(object sender, PrintEventArgs e)
		{
			WSPrintEventArgs args = new WSPrintEventArgs();
			args.wsPrintFlags.IsPrintAll = myInPrintAll;
			// In print-all mode, EndPrint has already been sent to each target by printNextPage,
			// so it is not repeated here.
			if(!myInPrintAll && IsTargetOk)
			{
				ToPrint.EndPrint(args);
			}
			args.CopyTo(e);
		}

		private void pageSetupMenuItem_Click(object sender, EventArgs e)
		{
			PageSetup();
		}

		private void printPreviewMenuItem_Click(object sender, EventArgs e)
		{
			PrintPreview();
		}

		private void printPreviewAllMenuItem_Click(object sender, EventArgs e)
		{
			PrintPreviewAll();
		}

		private void printMenuItem_Click(object sender, EventArgs e)
		{
			Print();
		}


		private void printAllMenuItem_Click(object sender, EventArgs e)
		{
			PrintAll();
		}

		private bool InPrintAll
		{
			get
			{
				return myInPrintAll;
			}
		}

		/// <summary>
		/// Every target assignment goes through this setter, which keeps myToPrint and myCustPrint
		/// in step with the object. They are null when it does not implement the interface.
		/// </summary>
		private object Target
		{
			get
			{
				return myTarget;
			}
			set
			{
				myTarget = value;
				myToPrint = myTarget as IPrintable;
				myCustPrint = myTarget as ICustomPrinting;
			}
		}

		private IPrintable ToPrint
		{
			get
			{
				return myToPrint;
			}
		}

		private ICustomPrinting CustPrint
		{
			get
			{
				return myCustPrint;
			}
		}

		public bool IsTargetOk
		{
			get
			{
				return myToPrint != null;
			}
		}

		public bool AreAllTargetsOk
		{
			get
			{
				return myAllTargets != null && myAllTargets.Length > 0;
			}
		}

		static private PrintManager ourInstance = null;
		/// <summary>
		/// The instance is created on first access and then shared by the static helpers and
		/// ImagePrinter.
		/// </summary>
		public static PrintManager Instance
		{
			get
			{
				if(ourInstance == null)
				{
					ourInstance = new PrintManager();
				}
				return ourInstance;
			}
		}

		/// <summary>
		/// Builds menu items with no targets, so Print and Preview come out disabled. The previous
		/// targets are then restored so that the shared instance's state is unchanged.
		/// </summary>
		public static MenuItem[] DefaultMenuItems
		{
			get
			{
				object oldTarget = Instance.Target;
				object[] oldAllTargets = Instance.myAllTargets;
				MenuItem[] rv = Instance.GetMenuItems(null, null);
				Instance.Target = oldTarget;
				Instance.myAllTargets = oldAllTargets;
				return rv;
			}
		}
		public static bool CanPrintNow(object obj)
		{
			IPrintable printable = obj as IPrintable;
			return printable != null && PrinterSettings.InstalledPrinters.Count != 0;
		}
		/// <summary>
		/// Print clears the target, so the previous target is restored afterwards.
		/// </summary>
		public static void PrintNow(object obj)
		{
			object oldTarget = Instance.Target;
			Instance.Target = obj;
			Instance.Print();
			Instance.Target = oldTarget;
		}

        public static PageSettings PageSettings
        {
            get
            {
                 return Instance.myPageSettings;
            }
        }
        public static PrinterSettings PrinterSettings
        {
            get
            {
                 return Instance.myPrinterSettings;
            }
        }

        public static void ShowPrinterColorInfo(PageSettings pageSettings, PrinterSettings printerSettings)
        {
        }

        private static E3State ourColorPrintingOption;

		public static E3State ColorPrintingOption
		{
			get
			{
				return ourColorPrintingOption;
			}
			set
			{
				ourColorPrintingOption = value;
			}
		}

        /// <summary>
        /// An invalid printer gives colour. A printer without colour support, or page settings with
        /// colour turned off, gives black and white.
        /// </summary>
        private static bool CalcShouldPrintBW(PageSettings pageSettings, PrinterSettings printerSettings)
        {
            if (!pageSettings.PrinterSettings.IsValid)
            {
                return false;
            }

            if (!pageSettings.PrinterSettings.SupportsColor)
            {
                return true;
            }

            if (!pageSettings.Color)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// On forces colour and Off forces black and white. Any other value falls back to what the
        /// printer and page settings support.
        /// </summary>
        public static bool ShouldPrintBW(PageSettings pageSettings, PrinterSettings printerSettings)
        {
            switch (ourColorPrintingOption)
            {
                case E3State.On:
                    return false;
                case E3State.Off:
                    return true;
                default:
                    return CalcShouldPrintBW(pageSettings, printerSettings);
            }
        }

		/// <summary>
		/// The option is written inside a NamedValues bag named "PrintManager"; LoadSettings reads
		/// the same key back.
		/// </summary>
		static private void SaveSettings(System.Runtime.Serialization.IFormatter formatter, Stream stream)
		{
			DalleZo.Utility.Serialization.NamedValues nv = new DalleZo.Utility.Serialization.NamedValues("PrintManager");
			nv["ColorPrintingOption"] = ourColorPrintingOption;
			formatter.Serialize(stream, nv);
		}

		static private void LoadSettings(System.Runtime.Serialization.IFormatter formatter, Stream stream)
		{
			DalleZo.Utility.Serialization.NamedValues nv = (DalleZo.Utility.Serialization.NamedValues)formatter.Deserialize(stream);
			ourColorPrintingOption = (E3State)nv["ColorPrintingOption"];
            // A loaded Auto is mapped to Off, so the computed colour check in ShouldPrintBW runs
            // only if the option is set at runtime.
            if (ourColorPrintingOption == E3State.Auto)
            {
                ourColorPrintingOption = E3State.Off;
            }

        }
		static private void ResetSettings()
		{
			ourColorPrintingOption = E3State.Off;
		}


	}
}
