using System;
using System.Drawing;
using System.Windows.Forms;

using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.TimeSeriesGUIUtils
{
	/// <summary>
	/// Waits, showing how far it got, until a time series holds the rows a caller is about to
	/// read: the last N rows before a time, the rows back to a from-time, or all rows before a
	/// time. Walking an iterator back makes the series ask its server for older history; the
	/// dialog closes with OK once enough rows are there, or once the series has no more to give
	/// (at its head, not downloading, and no new rows since the last look). Rows that the filter
	/// hides do not count.
	/// </summary>
	public class TimeSeriesDownloadProgress : Form
	{
		private const int CHECK_INTERVAL_MS = 500;

		private readonly string myTitle;
		private readonly TimeSeries mySeries;
		private readonly StatusSource myStatus;
		private readonly FilterDataDelegateType myFilter;
		private readonly bool myUseLastTime;
		private readonly DateTime myTo;
		private readonly int myRecords;
		private readonly bool myHasFrom;
		private readonly DateTime myFrom;

		private int myLastCount = -1;
		private Label myProgressLabel;
		private Button myCancelButton;
		private Timer myTimer;

		#region Construction

		/// <summary>
		/// The last <paramref name="records"/> rows of the series.
		/// </summary>
		public TimeSeriesDownloadProgress(string title, TimeSeries series, int records, CompositeStatus status)
			: this(title, series, records, status, null)
		{
		}

		public TimeSeriesDownloadProgress(string title, TimeSeries series, int records, CompositeStatus status, FilterDataDelegateType filter)
			: this(title, series, true, DateTime.MaxValue, records, false, DateTime.MinValue, status, filter)
		{
		}

		/// <summary>
		/// <paramref name="records"/> rows up to <paramref name="to"/>.
		/// </summary>
		public TimeSeriesDownloadProgress(string title, TimeSeries series, DateTime to, int records, CompositeStatus status)
			: this(title, series, to, records, status, null)
		{
		}

		public TimeSeriesDownloadProgress(string title, TimeSeries series, DateTime to, int records, CompositeStatus status, FilterDataDelegateType filter)
			: this(title, series, false, to, records, false, DateTime.MinValue, status, filter)
		{
		}

		/// <summary>
		/// The rows from <paramref name="from"/> to <paramref name="to"/>.
		/// </summary>
		public TimeSeriesDownloadProgress(string title, TimeSeries series, DateTime to, DateTime from, CompositeStatus status)
			: this(title, series, to, from, status, null)
		{
		}

		public TimeSeriesDownloadProgress(string title, TimeSeries series, DateTime to, DateTime from, CompositeStatus status, FilterDataDelegateType filter)
			: this(title, series, false, to, 0, true, from, status, filter)
		{
		}

		/// <summary>
		/// All rows up to <paramref name="to"/>.
		/// </summary>
		public TimeSeriesDownloadProgress(string title, TimeSeries series, DateTime to, CompositeStatus status)
			: this(title, series, false, to, 0, false, DateTime.MinValue, status, null)
		{
		}

		private TimeSeriesDownloadProgress(string title, TimeSeries series, bool useLastTime, DateTime to, int records,
			bool hasFrom, DateTime from, StatusSource status, FilterDataDelegateType filter)
		{
			myTitle = title;
			mySeries = series;
			myUseLastTime = useLastTime;
			myTo = to;
			myRecords = records;
			myHasFrom = hasFrom;
			myFrom = from;
			myStatus = status != null ? status : series;
			myFilter = filter;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			myProgressLabel = new Label();
			myProgressLabel.Location = new Point(12, 12);
			myProgressLabel.Size = new Size(276, 36);
			myProgressLabel.Text = "Downloading " + myTitle + " data...";

			myCancelButton = new Button();
			myCancelButton.Location = new Point(213, 56);
			myCancelButton.Size = new Size(75, 24);
			myCancelButton.Text = "Cancel";
			myCancelButton.DialogResult = DialogResult.Cancel;

			myTimer = new Timer();
			myTimer.Interval = CHECK_INTERVAL_MS;
			myTimer.Tick += new EventHandler(OnTimerTick);

			SuspendLayout();
			Controls.Add(myProgressLabel);
			Controls.Add(myCancelButton);
			CancelButton = myCancelButton;
			ClientSize = new Size(300, 92);
			Font = new Font("Tahoma", 8.25F);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = myTitle;
			ResumeLayout(false);
		}

		#endregion

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			myTimer.Start();
			Check();
		}

		protected override void OnClosed(EventArgs e)
		{
			myTimer.Stop();
			base.OnClosed(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				myTimer.Dispose();
			base.Dispose(disposing);
		}

		private void OnTimerTick(object sender, EventArgs e)
		{
			Check();
		}

		private void Check()
		{
			if (IsDataComplete())
			{
				myTimer.Stop();
				DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// Counts the rows that are there now, walking back from the end of the range, and tells
		/// whether the caller has all it asked for.
		/// </summary>
		private bool IsDataComplete()
		{
			if (myStatus.StatusCode == StatusCode.Error)
			{
				myProgressLabel.Text = myStatus.StatusDescription != null ? myStatus.StatusDescription.ToString() : "Error";
				return false;
			}

			TimeSeriesIterator it = mySeries.GetSmallerOrEqualIterator(myUseLastTime ? mySeries.LastTime : myTo);
			int count = 0;
			while (!it.IsAtHead())
			{
				if (myFilter == null || !myFilter(it))
					count++;
				if (myRecords > 0 && count >= myRecords)
					return true;
				if (myHasFrom && it.Time <= myFrom)
					return true;
				it.Decrement();
			}

			myProgressLabel.Text = "Downloading " + myTitle + " data: " + count + (myRecords > 0 ? " of " + myRecords : "") + " records";
			// At the head: done when the series is not downloading and brought no new rows since
			// the last look.
			bool noMoreComing = count == myLastCount && myStatus.StatusCode != StatusCode.Downloading;
			myLastCount = count;
			return noMoreComing;
		}
	}
}
