/*
 * Prints or previews a single image, scaled as large as possible within the page margins. Each
 * static entry point creates a new instance and stores the image in it, so concurrent calls do not
 * share state. The page handler reads that stored image when the document renders. The
 * PrintDocument takes its page and printer settings from PrintManager's shared settings. The page
 * handler is attached only for the duration of one print or preview.
 */
using System;

using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using AvalancheResources;

namespace DalleZo.Avalanche.Printing
{
    public class ImagePrinter
    {
        private Image myImage;

        /// <summary>
        /// Sizes the preview dialog. It uses the active form's client area when there is one,
        /// otherwise 75% of the primary screen's working area, otherwise a fixed 500 by 300.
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
                // work around for Microsoft tablet PC bug; set to 75% of working area
                Size workingAreaSize = screen.WorkingArea.Size;
                // The multiply comes before the integer divide, so a 1920x1040 working area gives
                // 1440x780 without losing precision early.
                return new Size(workingAreaSize.Width * 3/4, workingAreaSize.Height * 3/4);
            }

            return new Size(500, 300);
        }

        private void doPrint(Image imageToPrint)
        {
            using (PrintDocument printDocument = createPrintDocument())
            {
                using (PrintDialog printDialog = new PrintDialog())
                {
                    printDialog.Document = printDocument;
                    if (printDialog.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                    {
                        // The image is stored only after the user accepts the dialog, just before
                        // the page handler that reads it is attached.
                        myImage = imageToPrint;
                        printDocument.PrintPage += new PrintPageEventHandler(printDocument_PrintPage);
                        try
                        {
                            // Print errors are swallowed so that the handler below is always
                            // detached.
                            printDocument.Print();
                        }
                        catch (Exception) { }
                        printDocument.PrintPage -= new PrintPageEventHandler(printDocument_PrintPage);
                    }
                }
            }
        }
        private void doPrintPreview(Image imageToPrint)
        {
            this.myImage = imageToPrint;
            using (PrintPreviewDialog dlg = new PrintPreviewDialog())
            {
                Size screenSize = CalcPrintPreviewSize();
                dlg.Height = screenSize.Height;
                dlg.Width = screenSize.Width;

                dlg.Icon = AvalancheIcons.PlugInIcons.Print;
                
                // This document is not in a using block. It is disposed explicitly after the
                // handler is detached, and the catch above guarantees that line is reached.
                PrintDocument printDocument = createPrintDocument();
                dlg.Document = printDocument;
                printDocument.PrintPage += new PrintPageEventHandler(printDocument_PrintPage);
                try
                {
                    dlg.ShowDialog(Form.ActiveForm);
                }
                catch (Exception) { }
                printDocument.PrintPage -= new PrintPageEventHandler(printDocument_PrintPage);
                printDocument.Dispose();

            }
        }

        /// <summary>
        /// Scales the image uniformly to fit the margin box and centres it horizontally only. It
        /// stays at the top margin. For example, with margins of 650x900 and a 1300x900 image, the
        /// width scale is 0.5 and the height scale is 1.0. The smaller value, 0.5, gives a 650x450
        /// draw at the left margin.
        /// </summary>
        private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            Size printSize = e.MarginBounds.Size;

            Size imageSize = this.myImage.Size;
            double scaleWidth = (double)printSize.Width / imageSize.Width;
            double scaleHeight = (double)printSize.Height / imageSize.Height;

            double scale = Math.Min(scaleWidth, scaleHeight);

            Size effectivePageSize = new Size((int)Math.Round(scale * imageSize.Width), (int)Math.Round(scale * imageSize.Height));

            int xMargin = e.MarginBounds.Left + (printSize.Width - effectivePageSize.Width)/2;

            int yMargin = e.MarginBounds.Top;
            Rectangle destRect = new Rectangle(new Point(xMargin, yMargin), effectivePageSize);
            e.Graphics.DrawImage(this.myImage,  destRect,
                                                0, 
                                                0, imageSize.Width, imageSize.Height,  
                                                GraphicsUnit.Pixel);
            // The image always fits on one sheet, so the job ends after this page.
            e.HasMorePages = false;

        }

        private PrintDocument createPrintDocument()
        {
            // Reading PrintManager's static settings creates its singleton if none exists yet.
            return new PrintDocument() { DefaultPageSettings = PrintManager.PageSettings, PrinterSettings = PrintManager.PrinterSettings };

        }

        public static void Print(Image imageToPrint)
        {
            ImagePrinter myInstance = new ImagePrinter();
            myInstance.doPrint(imageToPrint);
        }
        public static void PrintPreview(Image imageToPrint)
        {
            ImagePrinter myInstance = new ImagePrinter();
            myInstance.doPrintPreview(imageToPrint);
        }

    }
}
