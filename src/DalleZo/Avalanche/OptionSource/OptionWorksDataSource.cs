/*
 * Meets IOSDataSource for the browser-based page while offering nothing to print or edit.
 * HasDataToPrint reports false and BeginPrint cancels the job. PrintPage reports no further pages,
 * and the editor and end-print calls do nothing.
 */
using System.Drawing.Printing;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.Printing;
using Microsoft.Win32;

namespace DalleZo.Avalanche.OptionSource
{
    public class OptionWorksDataSource : IOSDataSource 
    {
        private OptionWorksControl myControl;

        /// <summary>
        /// Creates a data source for the given control
        /// </summary>
        /// <param name="ctrl"></param>
        public OptionWorksDataSource(OptionWorksControl ctrl)
        {
            myControl = ctrl;
        }

        public bool HasDataToPrint(WSPrintFlags wsPrintFlags)
        {
            return false;
        }

        public void BeginPrint(PrintEventArgs e, bool isSingleDataSourcePrint)
        {
            // Cancelling here stops the print job before any page is requested.
            e.Cancel = true;
        }

        public void PrintPage(PrintPageEventArgs e)
        {
            e.HasMorePages = false;

        }

        public void EndPrint(PrintEventArgs e)
        {
            //do nothing
        }

        public void CloseInPlaceEditor(bool isCanceled)
        {
        }

    }
}
