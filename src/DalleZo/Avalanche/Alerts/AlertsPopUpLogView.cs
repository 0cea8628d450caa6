using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AvalancheResources;

namespace DalleZo.Avalanche.Alerts{
	/// <summary>
	/// This form contains a list of the alerts that have been triggered.
	/// </summary>
	public class AlertsPopUpLogView : Form	{
		private Button myRecognizeButton;
		private AlertsPopUpLogDisplay myAlertsPopUpLogDisplay;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Constructor
		/// </summary>
		public AlertsPopUpLogView(){
			InitializeComponent();
			Icon = AvalancheIcons.PlugInIcons.Alerts;
			if(AlertsManager.Instance.AlertsLog.Count>0){
				if(AlertsManager.Instance.AlarmSounding)
					myRecognizeButton.Visible = true;
				AlertLogEntry entry = AlertsManager.Instance.AlertsLog[0];
				myAlertsPopUpLogDisplay.AddItem(entry .Time, entry .Message,entry.Note,entry.BoundEntry,entry .NewsStory,entry.Symbol);
			}
			AlertsManager.Instance.LogChangedEvent += new LogChanged(OnLogChanged);
			AlertsManager.Instance.EntryEnablementChangedEvent += new EntryEnablementChanged(OnEnablementChanged);
			AlertsManager.Instance.EntryDeletedEvent += new EntryDeleted(OnEntryDeleted);
		}
		/// <summary>
		/// Dispose of objects.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing ){
			if( disposing && components != null ){
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Position child controls. 
		/// </summary>
		/// <param name="levent"></param>
		protected override void OnLayout(LayoutEventArgs levent){
			base.OnLayout (levent);
			myRecognizeButton.Width = ClientSize.Width;
			// With the 24-pixel button showing in a 136x54 client area, the display starts at y=24
			// and is 30 high; without the button it fills all 54.
			myAlertsPopUpLogDisplay.Bounds = new Rectangle(0,myRecognizeButton.Visible?myRecognizeButton.Bottom:0,
			ClientSize.Width,ClientSize.Height-(myRecognizeButton.Visible?myRecognizeButton.Height:0));
		}
		private void InitializeComponent(){
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AlertsPopUpLogView));
			this.myRecognizeButton = new System.Windows.Forms.Button();
			this.myAlertsPopUpLogDisplay = new DalleZo.Avalanche.Alerts.AlertsPopUpLogDisplay();
			this.SuspendLayout();
			// 
			// myRecognizeButton
			// 
			this.myRecognizeButton.Name = "myRecognizeButton";
			this.myRecognizeButton.Size = new System.Drawing.Size(80, 24);
			this.myRecognizeButton.Text = "Recognize";
			this.myRecognizeButton.TabIndex = 0;
			this.myRecognizeButton.Visible = false;
			this.myRecognizeButton.Click += new System.EventHandler(this.OnRecognizeButtonClick);
			// 
			// myAlertsPopUpLogDisplay
			// 
			this.myAlertsPopUpLogDisplay.Name = "myAlertsPopUpLogDisplay";
			this.myAlertsPopUpLogDisplay.Size = new System.Drawing.Size(136, 54);
			this.myAlertsPopUpLogDisplay.TabIndex = 0;
			// 
			// AlertsPopUpLogView
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(136, 54);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.myRecognizeButton,
																		  this.myAlertsPopUpLogDisplay});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(144, 80);
			this.Name = "AlertsPopUpLogView";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Alerts Notification";
			this.ResumeLayout(false);

		}
		/// <summary>
		/// Hide the form, and clear it's log view.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosing(CancelEventArgs e){
			base.OnClosing (e);
			// Closing the window also silences the alarm.
			AlertsManager.Instance.StopSoundingAlarm();
			Hide();
			myAlertsPopUpLogDisplay.Clear();
			// Cancelling the close keeps this form and its AlertsManager subscriptions alive, so
			// it can be shown again; closing only hides it and empties the list.
			e.Cancel = true;
		}

		protected override void OnActivated(System.EventArgs e) {
			base.OnActivated(e);
			// Drops the top-most state on the first activation, so the window stops staying above
			// others.
			if (TopMost) {
				TopMost = false;
			}
		}
    /// <summary>
    /// Log changed event handler.  
    /// </summary>
		private void OnLogChanged(){
			if(AlertsManager.Instance.AlertsLog.Count!=0){
				if(AlertsManager.Instance.AlarmSounding && !myRecognizeButton.Visible)
					myRecognizeButton.Visible = true;
				// Only entry 0 is added, so each log change adds one row.
				AlertLogEntry entry = AlertsManager.Instance.AlertsLog[0];
				myAlertsPopUpLogDisplay.AddItem(entry .Time, entry .Message,entry.Note,entry.BoundEntry,entry .NewsStory,entry.Symbol);
			}
		}
    /// <summary>
    /// Entry enablement changed event handler.  Invalidate the drawing of the log view, as an alert may have been 
    /// disabled.
    /// </summary>
    /// <param name="ent"></param>
    /// <param name="val"></param>
		private void OnEnablementChanged(AlertEntry ent, bool val){
			myAlertsPopUpLogDisplay.Invalidate();
		}
    /// <summary>
    /// Entry deleted event handler.  Remove the alert entry from the log view if an alert was deleted.
    /// </summary>
    /// <param name="ent"></param>
		private void OnEntryDeleted(AlertEntry ent){
			myAlertsPopUpLogDisplay.ObjectDeleted(ent);
		}

    /// <summary>
    /// Stop the alarm from sounding, remove the button.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnRecognizeButtonClick(object sender, System.EventArgs e)
    {
      AlertsManager.Instance.StopSoundingAlarm();
      myRecognizeButton.Visible = false;
      // Re-runs OnLayout, which reads the button's visibility, so the display takes back the
      // button's strip.
      PerformLayout();
    }
  }
}
