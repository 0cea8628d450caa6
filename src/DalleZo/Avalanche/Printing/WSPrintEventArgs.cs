using System.Text;
using System.Drawing.Printing;
using System.Drawing;

namespace DalleZo.Avalanche.Printing
{
    /// <summary>
    /// Stores extra print flags
    /// </summary>
    public class WSPrintFlags
    {
        /// <summary>
        /// True asks for everything to be printed.
        /// </summary>
        public bool IsPrintAll = false;
    }

    /// <summary>
    /// A subclass of PrintEventArgs that stores extra flags
    /// </summary>
    public class WSPrintEventArgs : PrintEventArgs
    {
        internal WSPrintFlags wsPrintFlags = new WSPrintFlags();

        public WSPrintEventArgs() : base()
        {
        }

        /// <summary>
        /// Copies this object's state into b
        /// </summary>
        public void CopyTo(PrintEventArgs b)
        {
            // Only Cancel is copied; the extra flags stay on this object.
            b.Cancel = this.Cancel;
        }

        public WSPrintFlags WSPrintFlags {
            get { return wsPrintFlags; }
        }
    }

    /// <summary>
    /// A subclass of PrintPageEventArgs
    /// </summary>
    public class WSPrintPageEventArgs : PrintPageEventArgs
    {
        internal WSPrintFlags wsPrintFlags = new WSPrintFlags();

        public WSPrintPageEventArgs(Graphics graphics, Rectangle marginBounds, Rectangle pageBounds, PageSettings pageSettings) : base(graphics, marginBounds, pageBounds, pageSettings)
        {
        }

        /// <summary>
        /// Constructs an equivalent instance based on the parameter
        /// </summary>
        public WSPrintPageEventArgs(PrintPageEventArgs b) : base(b.Graphics, b.MarginBounds, b.PageBounds, b.PageSettings)
        { }

        /// <summary>
        /// Copies this object's state into b
        /// </summary>
        public void CopyTo(PrintPageEventArgs b)
        {
            // HasMorePages is copied back as well, so the base handler knows whether to keep
            // printing.
            b.Cancel = this.Cancel;
            b.HasMorePages = this.HasMorePages;
        }

        /// <summary>
        /// Returns a string with information about the printers color support_
        /// </summary>
        public static string DescribePrinterColors(PrintPageEventArgs ea)
        {
            // Settings of a printer that is not valid are not queried; a fixed text comes back.
            if (!ea.PageSettings.PrinterSettings.IsValid)
                return "Invalid printer";
            System.Text.StringBuilder sb = new StringBuilder();
            sb.Append("Printer Name: " + ea.PageSettings.PrinterSettings.PrinterName);
            sb.Append("\nSupports Colors: " + ea.PageSettings.PrinterSettings.SupportsColor.ToString());
            sb.Append("\nUse Colors: " + ea.PageSettings.Color);
            return sb.ToString();
        }

        /// <summary>
        /// Return true if the current printer settings and page settings indicate that the
        /// printer should printer black and white
        /// </summary>
        public static bool ShouldPrintBW(PageSettings pageSettings)
        {
            // The printer settings are taken from the page settings themselves.
            return PrintManager.ShouldPrintBW(pageSettings,pageSettings.PrinterSettings);
        }

        /// <summary>
        /// Returns true if this.PageSettings indicate black and white printing
        /// </summary>
        public bool IsForcedBW
        {
            get
            {
                return ShouldPrintBW(this.PageSettings);
            }
        }

        public WSPrintFlags WSPrintFlags
        {
            get { return this.wsPrintFlags; }
        }

        private static void DebugMessageBox(string message, string caption)
        {
        }
    }
}
