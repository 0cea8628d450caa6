/*
 * Builds the splash layout from resources and sets the label text from the mode, both in the
 * constructor. ShowInProgress shows step 1, repaints at once, and hands the supplied work to
 * Synchronizer.Context, with a flag so it is posted only once; ShowCompletion then moves the bar
 * to step 2. OnLayout keeps the inner panel centred on every layout pass.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QUAREVIA.Trader.Core.ComponentFramework;
using Syncfusion.Windows.Forms.Tools;
using ProgressBar = QUAREVIA.Framework.UI.Controls.ProgressBar.ProgressBar;

namespace QUAREVIA.Trader.ComponentController.SplashControl
{
    /// <summary>
    /// Splash screen with a two-step progress bar: step 1 while loading or logging off, step 2 once
    /// that work completes.
    /// </summary>
    public sealed class SplashControl : UserControl
    {
        /// <summary>
        /// Maximum is set twice in InitializeComponent; the later value of 2 takes effect, so the
        /// two steps fill the bar.
        /// </summary>
        private ProgressBar _progressBar;
        private Panel _panelControls;
        private readonly Action _backgroungWork;
        private Label _lblProgress;
        /// <summary>
        /// Set only after a successful Post, so this guards against posting the work twice.
        /// </summary>
        private bool _isBackgroungWorkRun;
        private System.Resources.ResourceManager _resources;

        public SplashControl(SplashControlMode splashControlMode, Action backgroungWork) 
        {
            // Must run first, because changeText reads _resources and _lblProgress, which are
            // created here.
            InitializeComponent();
            _backgroungWork = backgroungWork;
            changeText(splashControlMode);
        }

        private void InitializeComponent()
        {
            this._resources = new System.Resources.ResourceManager(typeof (SplashControl));
            GradientPanel panelSplash = new GradientPanel();
            _panelControls = new System.Windows.Forms.Panel();
            _progressBar = new ProgressBar();
            _lblProgress = new Label();
            panelSplash.SuspendLayout();
            _panelControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelSplash
            // 
            panelSplash.AccessibleDescription = this._resources.GetString("panelSplash.AccessibleDescription");
            panelSplash.AccessibleName = this._resources.GetString("panelSplash.AccessibleName");
            panelSplash.Anchor = ((System.Windows.Forms.AnchorStyles) (this._resources.GetObject("panelSplash.Anchor")));
            panelSplash.AutoScroll = ((bool) (this._resources.GetObject("panelSplash.AutoScroll")));
            panelSplash.AutoScrollMargin = ((System.Drawing.Size) (this._resources.GetObject("panelSplash.AutoScrollMargin")));
            panelSplash.AutoScrollMinSize = ((System.Drawing.Size) (this._resources.GetObject("panelSplash.AutoScrollMinSize")));
            panelSplash.BackgroundImage = ((System.Drawing.Image) (this._resources.GetObject("panelSplash.BackgroundImage")));
            panelSplash.BorderColor = Color.Black;
            panelSplash.CausesValidation = false;
            panelSplash.Controls.Add(this._panelControls);
            panelSplash.Dock = ((System.Windows.Forms.DockStyle) (this._resources.GetObject("panelSplash.Dock")));
            panelSplash.Enabled = ((bool) (this._resources.GetObject("panelSplash.Enabled")));
            panelSplash.Font = ((System.Drawing.Font) (this._resources.GetObject("panelSplash.Font")));
            panelSplash.GradientBackground = true;
            panelSplash.GradientColors = QUAREVIA.Trader.UI.Controls.Utility.UIUtility.GRADIENT_COLOR;
            panelSplash.ImeMode = ((System.Windows.Forms.ImeMode) (this._resources.GetObject("panelSplash.ImeMode")));
            panelSplash.Location = ((System.Drawing.Point) (this._resources.GetObject("panelSplash.Location")));
            panelSplash.Name = "panelSplash";
            panelSplash.RightToLeft = ((System.Windows.Forms.RightToLeft) (this._resources.GetObject("panelSplash.RightToLeft")));
            panelSplash.Size = ((System.Drawing.Size) (this._resources.GetObject("panelSplash.Size")));
            panelSplash.TabIndex = ((int) (this._resources.GetObject("panelSplash.TabIndex")));
            panelSplash.Text = this._resources.GetString("panelSplash.Text");
            panelSplash.VerticalGradient = true;
            panelSplash.Visible = ((bool) (this._resources.GetObject("panelSplash.Visible")));
            // 
            // _panelControls
            // 
            this._panelControls.AccessibleDescription = this._resources.GetString("_panelControls.AccessibleDescription");
            this._panelControls.AccessibleName = this._resources.GetString("_panelControls.AccessibleName");
            this._panelControls.Anchor = ((System.Windows.Forms.AnchorStyles) (this._resources.GetObject("_panelControls.Anchor")));
            this._panelControls.AutoScroll = ((bool) (this._resources.GetObject("_panelControls.AutoScroll")));
            this._panelControls.AutoScrollMargin = ((System.Drawing.Size) (this._resources.GetObject("_panelControls.AutoScrollMargin")));
            this._panelControls.AutoScrollMinSize = ((System.Drawing.Size) (this._resources.GetObject("_panelControls.AutoScrollMinSize")));
            this._panelControls.BackColor = Color.Transparent;
            this._panelControls.BackgroundImage = ((System.Drawing.Image) (this._resources.GetObject("_panelControls.BackgroundImage")));
            this._panelControls.Controls.Add(this._progressBar);
            this._panelControls.Controls.Add(this._lblProgress);
            this._panelControls.Dock = ((System.Windows.Forms.DockStyle) (this._resources.GetObject("_panelControls.Dock")));
            this._panelControls.Enabled = ((bool) (this._resources.GetObject("_panelControls.Enabled")));
            this._panelControls.Font = ((System.Drawing.Font) (this._resources.GetObject("_panelControls.Font")));
            this._panelControls.ImeMode = ((System.Windows.Forms.ImeMode) (this._resources.GetObject("_panelControls.ImeMode")));
            this._panelControls.Location = ((System.Drawing.Point) (this._resources.GetObject("_panelControls.Location")));
            this._panelControls.Name = "_panelControls";
            this._panelControls.RightToLeft = ((System.Windows.Forms.RightToLeft) (this._resources.GetObject("_panelControls.RightToLeft")));
            this._panelControls.Size = ((System.Drawing.Size) (this._resources.GetObject("_panelControls.Size")));
            this._panelControls.TabIndex = ((int) (this._resources.GetObject("_panelControls.TabIndex")));
            this._panelControls.Text = this._resources.GetString("_panelControls.Text");
            this._panelControls.Visible = ((bool) (this._resources.GetObject("_panelControls.Visible")));
            // 
            // _progressBar
            // 
            this._progressBar.AccessibleDescription = this._resources.GetString("_progressBar.AccessibleDescription");
            this._progressBar.AccessibleName = this._resources.GetString("_progressBar.AccessibleName");
            this._progressBar.Anchor = ((System.Windows.Forms.AnchorStyles) (this._resources.GetObject("_progressBar.Anchor")));
            this._progressBar.BackgroundImage = ((System.Drawing.Image) (this._resources.GetObject("_progressBar.BackgroundImage")));
            this._progressBar.Dock = ((System.Windows.Forms.DockStyle) (this._resources.GetObject("_progressBar.Dock")));
            this._progressBar.Enabled = ((bool) (this._resources.GetObject("_progressBar.Enabled")));
            this._progressBar.Font = ((System.Drawing.Font) (this._resources.GetObject("_progressBar.Font")));
            this._progressBar.ImeMode = ((System.Windows.Forms.ImeMode) (this._resources.GetObject("_progressBar.ImeMode")));
            this._progressBar.Location = ((System.Drawing.Point) (this._resources.GetObject("_progressBar.Location")));
            this._progressBar.Maximum = 50;
            this._progressBar.Name = "_progressBar";
            this._progressBar.RightToLeft = ((System.Windows.Forms.RightToLeft) (this._resources.GetObject("_progressBar.RightToLeft")));
            this._progressBar.Size = ((System.Drawing.Size) (this._resources.GetObject("_progressBar.Size")));
            this._progressBar.Step = 1;
            this._progressBar.TabIndex = ((int) (this._resources.GetObject("_progressBar.TabIndex")));
            this._progressBar.Text = this._resources.GetString("_progressBar.Text");
            this._progressBar.Visible = ((bool) (this._resources.GetObject("_progressBar.Visible")));
            this._progressBar.Maximum = 2;
            // 
            // _lblProgress
            // 
            this._lblProgress.AccessibleDescription = this._resources.GetString("_lblProgress.ccessibleDescription");
            this._lblProgress.AccessibleName = this._resources.GetString("_lblProgress.AccessibleName");
            this._lblProgress.Anchor = ((System.Windows.Forms.AnchorStyles) (this._resources.GetObject("_lblProgress.Anchor")));
            this._lblProgress.AutoSize = ((bool) (this._resources.GetObject("_lblProgress.AutoSize")));
            this._lblProgress.BackColor = Color.Transparent;
            this._lblProgress.Dock = ((System.Windows.Forms.DockStyle) (this._resources.GetObject("_lblProgress.Dock")));
            this._lblProgress.Enabled = ((bool) (this._resources.GetObject("_lblProgress.Enabled")));
            this._lblProgress.Font = ((System.Drawing.Font) (this._resources.GetObject("_lblProgress.Font")));
            this._lblProgress.Image = ((System.Drawing.Image) (this._resources.GetObject("_lblProgress.Image")));
            this._lblProgress.ImageAlign = ((System.Drawing.ContentAlignment) (this._resources.GetObject("_lblProgress.ImageAlign")));
            this._lblProgress.ImageIndex = ((int) (this._resources.GetObject("_lblProgress.ImageIndex")));
            this._lblProgress.ImeMode = ((System.Windows.Forms.ImeMode) (this._resources.GetObject("_lblProgress.ImeMode")));
            this._lblProgress.Location = ((System.Drawing.Point) (this._resources.GetObject("_lblProgress.Location")));
            this._lblProgress.Name = "_lblProgress";
            this._lblProgress.RightToLeft = ((System.Windows.Forms.RightToLeft) (this._resources.GetObject("_lblProgress.RightToLeft")));
            this._lblProgress.TabIndex = ((int) (this._resources.GetObject("_lblProgress.TabIndex")));
            this._lblProgress.Text = this._resources.GetString("_lblProgress.Text");
            this._lblProgress.TextAlign = ((System.Drawing.ContentAlignment) (this._resources.GetObject("_lblProgress.TextAlign")));
            this._lblProgress.Visible = ((bool) (this._resources.GetObject("_lblProgress.Visible")));
            this._lblProgress.AutoSize = true;
            // 
            // SplashControl
            // 
            this.AccessibleDescription = this._resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = this._resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool) (this._resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size) (this._resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size) (this._resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image) (this._resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = ((System.Drawing.Size) (this._resources.GetObject("$this.ClientSize")));
            this.Controls.Add(panelSplash);
            this.Enabled = ((bool) (this._resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font) (this._resources.GetObject("$this.Font")));
            this.BorderStyle = BorderStyle.None;
            this.ImeMode = ((System.Windows.Forms.ImeMode) (this._resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point) (this._resources.GetObject("$this.Location")));
            this.MaximumSize = ((System.Drawing.Size) (this._resources.GetObject("$this.MaximumSize")));
            this.MinimumSize = ((System.Drawing.Size) (this._resources.GetObject("$this.MinimumSize")));
            this.Name = "SplashControl";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft) (this._resources.GetObject("$this.RightToLeft")));
            this.Text = this._resources.GetString("$this.Text");

            this.Size = ((System.Drawing.Size) (this._resources.GetObject("$this.Size")));
            this.Dock = ((System.Windows.Forms.DockStyle) (this._resources.GetObject("$this.Dock")));
            this.AutoSize = ((bool) (this._resources.GetObject("$this.AutoSize")));
            this.AutoSizeMode = ((System.Windows.Forms.AutoSizeMode) (this._resources.GetObject("$this.AutoSizeMode")));
            panelSplash.ResumeLayout(false);
            this._panelControls.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public void ShowInProgress()
        {
            // Repaint at once so step 1 is visible before the posted background work takes over
            // the UI thread.
            _progressBar.Value = 1;
            this.Invalidate(true);
            this.Update();
            // The work is posted at most once per instance, so repeated calls only repaint the
            // progress.
            if (_backgroungWork != null && !_isBackgroungWorkRun)
            {
                // Posting rather than calling lets this method return and the splash show before
                // the work runs.
                Synchronizer.Context.Post(args => _backgroungWork(), null);
               // If Post throws, this line is skipped and a later call tries to post again.
               _isBackgroungWorkRun = true;
            }
        }

        public void ShowCompletion()
        {
            // Unlike ShowInProgress, this does not force a repaint.
            _progressBar.Value = 2;
        }

        /// <summary>
        /// Keeps the inner panel centred; e.g. client width 400 and panel width 200 give x = 100.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            // Integer division truncates, so odd differences lose half a pixel.
            var x = this.ClientSize.Width / 2 - _panelControls.Width / 2;
            var y = this.ClientSize.Height / 2 - _panelControls.Height / 2;
            // Layout is suspended so that SetBounds does not start a layout pass on the panel
            // itself.
            _panelControls.SuspendLayout();
            _panelControls.SetBounds(x, y, _panelControls.Width, _panelControls.Height);
            _panelControls.ResumeLayout();
            base.OnLayout(levent);
        }

        /// <summary>
        /// Any mode other than LoggingOff shows the default loading text.
        /// </summary>
        private void changeText(SplashControlMode splashControlMode)
        {
            switch (splashControlMode)
            {
                case SplashControlMode.LoggingOff:
                    this._lblProgress.Text = _resources.GetString("_lblProgress.Text.LoggingOff");
                    break;
                default:
                    // This resource key is the one InitializeComponent already used for the label.
                    this._lblProgress.Text = _resources.GetString("_lblProgress.Text");
                    break;
            }

            return;
        }
    }
}
