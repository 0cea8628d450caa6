/*
 * Declares the printing side of one tab's data, plus a way to end an in-place edit. A caller can
 * test HasDataToPrint with the print flags first; BeginPrint, PrintPage and EndPrint follow the
 * matching events of one print job in that order, and PrintPage may run several times, as
 * HasMorePages in its event args asks. CloseInPlaceEditor takes a flag telling whether the edit is
 * canceled.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Serialization;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.EasyBookmark;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Grid.Utilities;
using DalleZo.Avalanche.OptionSourceAnalytics;
using DalleZo.Avalanche.OptionSourceAnalyticsValueLinks;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Utility.CrashReporting;
using DalleZo.Windows.UsefulFunctions;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// The data behind one option source tab: a position grid, a summary or an option works page.
	/// </summary>
	public interface IOSDataSource
	{
		bool HasDataToPrint(WSPrintFlags wsPrintFlags);
		void BeginPrint(PrintEventArgs e, bool isSingleDataSourcePrint);
		void PrintPage(PrintPageEventArgs e);
		void EndPrint(PrintEventArgs e);
		void CloseInPlaceEditor(bool isCanceled);
	}
}
