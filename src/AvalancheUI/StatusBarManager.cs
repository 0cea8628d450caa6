/*
 * Owns a status bar and keeps it attached to whichever form is assigned. It shows two panels:
 * connection status, pushed by the source's change event, and traffic statistics, pulled by a
 * one-second timer. Assigning a source unsubscribes from the old one, subscribes to the new one
 * and refreshes the panel at once. The timer runs only while a statistics source is set. The
 * context menu only raises HideStatusBarRequested, leaving the hiding to the listener. Dispose
 * stops the timer, drops the status subscription and detaches from the form before disposing the
 * bar.
 */
using System;
using System.Windows.Forms;
using DalleZo.Avalanche.KitSupport;

namespace AvalancheUI
{
	/// <summary>
	/// The status bar of a main window: the kit's connection status, and its message and byte
	/// counts refreshed every second. Its context menu asks the main window to hide the status
	/// bars.
	/// </summary>
	public class StatusBarManager : IDisposable
	{
		#region Fields
		private readonly StatusBar myStatusBar;
		private readonly StatusBarPanel myConnectionPanel;
		private readonly StatusBarPanel myStatisticsPanel;
		/// <summary>
		/// This is a Windows Forms timer, so ticks arrive on the UI thread and ShowStatistics can
		/// touch the panel directly.
		/// </summary>
		private readonly Timer myStatisticsTimer;
		private Form myForm;
		private IConnectionStatus myConnectionStatusSource;
		private IConnectionStatistics myConnectionStatisticsSource;
		#endregion // Fields

		public event DalleZo.Utility.VoidFunction HideStatusBarRequested;

		public StatusBarManager()
		{
			myStatusBar = new StatusBar();
			myStatusBar.ShowPanels = true;
			myStatusBar.Dock = DockStyle.Bottom;
			myConnectionPanel = new StatusBarPanel();
			// The connection panel takes the spare width, while the statistics panel sizes itself
			// to its text.
			myConnectionPanel.AutoSize = StatusBarPanelAutoSize.Spring;
			myStatisticsPanel = new StatusBarPanel();
			myStatisticsPanel.AutoSize = StatusBarPanelAutoSize.Contents;
			myStatusBar.Panels.AddRange(new StatusBarPanel[] { myConnectionPanel, myStatisticsPanel });
			myStatusBar.ContextMenu = new ContextMenu(new MenuItem[] { new MenuItem("Hide Status Bar", new EventHandler(OnHideMenuItem)) });

			myStatisticsTimer = new Timer();
			myStatisticsTimer.Interval = 1000;
			myStatisticsTimer.Tick += new EventHandler(OnStatisticsTimer);
		}

		#region Properties
		public Form Form
		{
			get { return myForm; }
			set
			{
				if (myForm != null)
					myForm.Controls.Remove(myStatusBar);
				myForm = value;
				if (myForm != null)
					myForm.Controls.Add(myStatusBar);
			}
		}

		public IConnectionStatus ConnectionStatusSource
		{
			get { return myConnectionStatusSource; }
			set
			{
				if (myConnectionStatusSource != null)
					myConnectionStatusSource.ConnectionStatusChanged -= new ConnectionStatusChangedEvent(OnConnectionStatusChanged);
				myConnectionStatusSource = value;
				if (myConnectionStatusSource != null)
					myConnectionStatusSource.ConnectionStatusChanged += new ConnectionStatusChangedEvent(OnConnectionStatusChanged);
				ShowConnectionStatus();
			}
		}

		public IConnectionStatistics ConnectionStatisticsSource
		{
			get { return myConnectionStatisticsSource; }
			set
			{
				myConnectionStatisticsSource = value;
				myStatisticsTimer.Enabled = value != null;
				ShowStatistics();
			}
		}

		public bool Visible
		{
			get { return myStatusBar.Visible; }
			set { myStatusBar.Visible = value; }
		}
		#endregion // Properties

		#region Updating
		private void OnConnectionStatusChanged(IConnectionStatus source, EConnectionStatus status)
		{
			// The status event may arrive on another thread; then the panel update is marshalled
			// to the UI thread without waiting. Before the bar's handle exists nothing can be
			// marshalled, so the update runs directly.
			if (myStatusBar.IsHandleCreated && myStatusBar.InvokeRequired)
			{
				myStatusBar.BeginInvoke(new DalleZo.Utility.VoidFunction(ShowConnectionStatus));
				return;
			}
			ShowConnectionStatus();
		}

		private void ShowConnectionStatus()
		{
			if (myConnectionStatusSource == null)
			{
				myConnectionPanel.Text = "";
				myConnectionPanel.ToolTipText = "";
				return;
			}
			myConnectionPanel.Text = myConnectionStatusSource.ConnectionStatusString;
			myConnectionPanel.ToolTipText = myConnectionStatusSource.ConnectionStatusDescription;
		}

		private void OnStatisticsTimer(object sender, EventArgs e)
		{
			ShowStatistics();
		}

		private void ShowStatistics()
		{
			if (myConnectionStatisticsSource == null)
			{
				myStatisticsPanel.Text = "";
				return;
			}
			SConnectionStatistics statistics = myConnectionStatisticsSource.ConnectionStatistics;
			myStatisticsPanel.Text = "In: " + statistics.InMessages + " msgs, " + statistics.InBytes / 1024 + " KB  " +
				"Out: " + statistics.OutMessages + " msgs, " + statistics.OutBytes / 1024 + " KB";
		}

		private void OnHideMenuItem(object sender, EventArgs e)
		{
			if (HideStatusBarRequested != null)
				HideStatusBarRequested();
		}
		#endregion // Updating

		public void Dispose()
		{
			myStatisticsTimer.Dispose();
			// Assigning null runs the property setter, which removes the event subscription and
			// clears the connection panel.
			ConnectionStatusSource = null;
			Form = null;
			myStatusBar.Dispose();
		}
	}
}
