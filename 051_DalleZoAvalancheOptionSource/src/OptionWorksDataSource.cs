using System.Drawing.Printing;
using DalleZo.Avalanche.AvalancheDictionary;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.Grid.KeyEvents;
using DalleZo.Avalanche.Grid.Views;
using DalleZo.Avalanche.Printing;
using DalleZo.Utility.Logging;
using DalleZo.Avalanche.OptionSource.Utility.Generator;
using DalleZo.Avalanche.OptionSource.Serialization;
using DalleZo.Avalanche.Print;
using DalleZo.Avalanche.ValueLinkConnection;
using DalleZo.Avalanche.OptionSource.Print;
using Microsoft.Win32;
using DalleZo.Avalanche.OptionSource.Utility;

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

        /// <summary>
        /// This tab never prints; BeginPrint cancels any print job that starts anyway.
        /// </summary>
        public bool HasDataToPrint(WSPrintFlags wsPrintFlags)
        {
            return false;
        }

        public void BeginPrint(PrintEventArgs e, bool isSingleDataSourcePrint)
        {
            // Cancelling here stops the job before any page is requested.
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
