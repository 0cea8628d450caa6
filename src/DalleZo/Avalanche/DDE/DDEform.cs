using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.DDE
{
	/// <summary>
	/// The one window of the DDE server: it owns the DDE data provider for one service and topic
	/// and its tray icon. It is shown only when the program runs for DDE alone; then closing it, or
	/// the provider losing its last conversation, ends the program.
	/// </summary>
	public class DDEform : Form
	{
		#region Fields
		private static DDEform ourInstance = null;

		private readonly DDEDataProvider myProvider;
		private readonly NotifyIcon myNotifyIcon;
		private readonly Label myStatusLabel;
		private bool myIsExiting;
		#endregion // Fields

		#region Creation
		public static void CreateInstance(string serverName, string topicName)
		{
			if (ourInstance == null)
			{
				ourInstance = new DDEform(serverName, topicName);
			}
		}

		public static DDEform Instance
		{
			get { return ourInstance; }
		}

		private DDEform(string serverName, string topicName)
		{
			myProvider = new DDEDataProvider(serverName, topicName);

			Text = serverName + " DDE Server";
			ClientSize = new Size(300, 60);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.CenterScreen;
			myStatusLabel = new Label();
			myStatusLabel.Dock = DockStyle.Fill;
			myStatusLabel.TextAlign = ContentAlignment.MiddleCenter;
			myStatusLabel.Text = "Serving topic " + topicName + " of " + serverName;
			Controls.Add(myStatusLabel);

			myNotifyIcon = new NotifyIcon();
			myNotifyIcon.Icon = SystemIcons.Application;
			myNotifyIcon.Text = Text;
			myNotifyIcon.DoubleClick += new EventHandler(OnNotifyIconDoubleClick);
			// The handle is made now, so the form can serve DDE without ever being shown.
			CreateHandle();
		}
		#endregion // Creation

		#region Server
		public bool DDEStart()
		{
			return myProvider.Start();
		}

		public bool DDEStop()
		{
			return myProvider.Stop();
		}

		/// <summary>
		/// When set, the program ends as soon as the last DDE conversation ends.
		/// </summary>
		public bool AutoStop
		{
			get { return myProvider.AutoClose; }
			set { myProvider.AutoClose = value; }
		}

		public DdeEnablements DdeEnabled
		{
			get { return myProvider.Enabled; }
			set { myProvider.Enabled = value; }
		}

		public bool HasConnections
		{
			get { return myProvider.Connections > 0; }
		}

		public bool IconVisible
		{
			get { return myNotifyIcon.Visible; }
			set { myNotifyIcon.Visible = value; }
		}
		#endregion // Server

		#region Window
		private void OnNotifyIconDoubleClick(object sender, EventArgs e)
		{
			Show();
			Activate();
		}

		/// <summary>
		/// While other windows keep the program running the form only hides; when DDE is all that
		/// runs, closing it stops the server and ends the program. Mono's Application.Exit closes
		/// this form again, which then only closes.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (myIsExiting)
				return;
			if (!AutoStop)
			{
				e.Cancel = true;
				Hide();
				return;
			}
			DDEStop();
			IconVisible = false;
			myIsExiting = true;
			Application.Exit();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				myNotifyIcon.Dispose();
				myProvider.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion // Window
	}
}
