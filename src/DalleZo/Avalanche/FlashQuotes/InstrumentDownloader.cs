/*
 * Downloads an instrument set for the given symbols while showing a modal progress dialog, and
 * returns the set once no instrument is busy. The constructor fills an InstrumentSet and listens
 * to its status changes, and each change refreshes the dialog. The dialog closes with OK when all
 * instruments are done. Execute runs one download and hands the set to the caller only on OK.
 * ExecuteWithRetry repeats Execute while the user chooses Retry after failures.
 */
using System.Collections;
using System.Windows.Forms;
using System.Text;

using DalleZo.Avalanche.InstrumentSuite;

namespace DalleZo.Avalanche.FlashQuotes
{
	public class InstrumentDownloader
	{
		public InstrumentDownloader(
			InstrumentSource instrumentSource, string[] symbolNames)
		{
			myInstrumentSet = new InstrumentSet(instrumentSource);
			myInstrumentSet.AddRange(symbolNames);
			myInstrumentSet.StatusChangedEvent += new StatusChanged(OnStatusChanged);
		}
		/// <summary>
		/// Each field is set to null after disposal, so a second call does nothing; a set released
		/// by KeepInstrumentSet is not disposed here.
		/// </summary>
		public void Dispose()
		{
			if (myInstrumentSet != null)
			{                
				myInstrumentSet.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
				myInstrumentSet.Dispose();
				myInstrumentSet = null;
			}
			if (myProgressDialog != null)
			{
				myProgressDialog.Dispose();
				myProgressDialog = null;
			}
		}
		/// <summary>
		/// Detaches from the set and drops the reference, so Dispose leaves the set alive and the
		/// caller must dispose it.
		/// </summary>
		public void KeepInstrumentSet()
		{
			if (myInstrumentSet != null)
			{
				myInstrumentSet.StatusChangedEvent -= new StatusChanged(OnStatusChanged);
				myInstrumentSet = null;
			}
		}
		public InstrumentSet Download(string dialogCaption)
		{
			return Download(dialogCaption, null);
		}
		/// <summary>
		/// Returns at once when nothing is busy. Otherwise SetProgress(false) fills the dialog
		/// without closing it, and status events later close it with OK once all instruments are
		/// done. Any other dialog result returns null. Without a parent control the dialog is made
		/// TopMost.
		/// </summary>
		public InstrumentSet Download(string dialogCaption, Control dlgParentControl)
		{
			// CountStatuses gives the OK, busy and error counts in that order, so notDownloaded and
			// statusOk below hold the OK and error counts: OK and failed instruments count as done,
			// and this is true once none is busy. For example, 0 busy, 3 errors and 5 OK gives 8 of
			// 8, and no dialog is shown.
			if (IsDownloaded())
			{
				return myInstrumentSet;
			}
			myProgressDialog = new ProgressDialog();
			myProgressDialog.Text = dialogCaption;
			SetProgress(false);
			myProgressDialog.StartPosition = FormStartPosition.CenterParent;
			if (dlgParentControl == null)
			{
				myProgressDialog.TopMost = true;
			}
			DialogResult dr = myProgressDialog.ShowDialog(dlgParentControl);
			if (dr == DialogResult.OK)
			{
				return myInstrumentSet;
			}
			return null;
		}
		private bool IsDownloaded()
		{
			int notDownloaded;
			int errorStatus;
			int statusOk;
			myInstrumentSet.CountStatuses(out notDownloaded, out errorStatus, out statusOk);

			// For example, 3 OK, 2 busy and 1 failed give a total of 6 and 4 done, so the method
			// returns false.
			int totalCnt = notDownloaded + errorStatus + statusOk;
			int downloadedCnt = notDownloaded + statusOk;

			return totalCnt == downloadedCnt;
		}
		private void SetProgress(bool closeIfFinished)
		{
			if (myProgressDialog == null)
			{
				return;
			}
			int notDownloaded;
			int errorStatus;
			int statusOk;
			myInstrumentSet.CountStatuses(out notDownloaded, out errorStatus, out statusOk);
			
			int totalCnt = notDownloaded + errorStatus + statusOk;
			int downloadedCnt = notDownloaded + statusOk;

			// Each property is written only when it differs from its current value.
			if (myProgressDialog.Minimum != 0)
			{
				myProgressDialog.Minimum = 0;
			}
			if (myProgressDialog.Maximum != totalCnt)
			{
				myProgressDialog.Maximum = totalCnt;
			}
			if (myProgressDialog.Value != downloadedCnt)
			{
				myProgressDialog.Value = downloadedCnt;
			}
			myProgressDialog.Label.Text = "Downloaded " + downloadedCnt + " of " + totalCnt;

			// Only status events pass true, and closing with OK is what makes Download return the
			// set.
			if (closeIfFinished && (totalCnt == downloadedCnt))
			{
				myProgressDialog.Close(DialogResult.OK);
			}
		}
		private void OnStatusChanged(StatusSource statusSource)
		{
			SetProgress(true);
		}

		/// <summary>
		/// Collects the symbols of failed instruments in set order and stops at maxCnt. A maxCnt of
		/// zero or less never matches the pre-incremented count, so every failed symbol is then
		/// taken.
		/// </summary>
		private static string[] GetErrorStatusSymbols(InstrumentSet instrumentSet, int maxCnt)
		{
			int cnt = 0;
			ArrayList list = new ArrayList();
			Instrument[] instruments = instrumentSet.GetAllInstruments();

			foreach (Instrument instrument in instruments)
			{
				if (instrument.StatusCode == StatusCode.Error)
				{
					list.Add(instrument.Symbol);
					if (++cnt == maxCnt)
					{
						break;
					}
				}
			}
			return (string[]) list.ToArray(typeof(string));
		}
		/// <summary>
		/// Asks for one symbol more than it shows so it can tell when more exist: if A to E failed,
		/// the result is "A, B, C, D, ..."; if only A and B failed, it is "A, B".
		/// </summary>
		private static string GetErrorStatusSymbolsString(InstrumentSet instrumentSet)
		{
			int maxCount = 4;
			string[] errorStatusSymbols = GetErrorStatusSymbols(instrumentSet, maxCount + 1);
			StringBuilder sb = new StringBuilder();
			int count = 0;
			foreach (string symbol in errorStatusSymbols)
			{
				if (count > 0)
				{
					sb.Append(", ");
				}
				if (count == maxCount)
				{
					if (errorStatusSymbols.Length > maxCount)
					{
						sb.Append("...");
						break;
					}
					else
					{
						sb.Append(symbol);
						break;
					}
				}
				sb.Append(symbol);
				count++;
			}
			return sb.ToString();
		}

		/// <summary>
		/// The downloader is disposed on every return, which also disposes the set when the dialog
		/// was not closed with OK.
		/// </summary>
		public static InstrumentSet Execute(
			InstrumentSource instrumentSource, string[] symbolNames, 
			string dlgCaption, Control dlgParentControl)
		{
			InstrumentDownloader instrumentDownloader =
				new InstrumentDownloader(instrumentSource, symbolNames);
			InstrumentSet instrumentSet = 
				instrumentDownloader.Download(dlgCaption, dlgParentControl);
			if (instrumentSet != null)
			{
				instrumentDownloader.KeepInstrumentSet();
			}
			instrumentDownloader.Dispose();
			return instrumentSet;
		}

		/// <summary>
		/// Each Retry disposes the current set and starts a fresh download of all the symbols.
		/// Abort returns null, and so does leaving the progress dialog other than with OK.
		/// </summary>
		public static InstrumentSet ExecuteWithRetry(
			InstrumentSource instrumentSource, string[] symbolNames, 
			string dlgCaption, Control dlgParentControl)
		{
			while (true)
			{
				InstrumentSet instrumentSet = 
					InstrumentDownloader.Execute(
					instrumentSource, symbolNames, 
					dlgCaption, dlgParentControl);

				if (instrumentSet == null)
				{
					return null;
				}
				int notDownloaded;
				int errorCount;
				int statusOk;
				instrumentSet.CountStatuses(out notDownloaded, out statusOk, out errorCount);

				// notDownloaded holds the OK count here too: with no instrument OK, none could be
				// downloaded. In this branch Ignore returns the set as it is.
				if (notDownloaded == 0)
				{
					string msg = "Instruments (" + 
						InstrumentDownloader.GetErrorStatusSymbolsString(instrumentSet) + 
						") could not be downloaded at the moment";
					DialogResult dr = MessageBox.Show(
						msg, dlgCaption, MessageBoxButtons.AbortRetryIgnore);
					if (dr == DialogResult.Retry)
					{
						instrumentSet.Dispose();
						continue;
					}
					else if (dr == DialogResult.Abort)
					{
						return null;
					}
					else
					{
						return instrumentSet;
					}
				}

				// Some instruments failed but at least one is OK. Retry and Abort act as above,
				// while Ignore falls through and returns the partial set.
				if (errorCount > 0)
				{
					string msg = "Some instruments (" + 
						InstrumentDownloader.GetErrorStatusSymbolsString(instrumentSet) + 
						") could not be downloaded at the moment";
					DialogResult dr = MessageBox.Show(
						msg, dlgCaption, MessageBoxButtons.AbortRetryIgnore);
					if (dr == DialogResult.Retry)
					{
						instrumentSet.Dispose();
						continue;
					}
					else if (dr == DialogResult.Abort)
					{
						return null;
					}
				}
				return instrumentSet;
			}
		}
		
		ProgressDialog myProgressDialog;
		InstrumentSet myInstrumentSet;
	}
}
