/*
 * A dialog where the user picks automatic or manual scaling for a chart's value axis, with min/max
 * bounds and a lock flag. The caller passes the current settings and a format definition to Init,
 * shows the dialog, and after OK reads the choices back through the Get methods. The format
 * definition turns the range into text for the boxes and parses the text back into numbers. Radio
 * changes enable or disable the manual fields, and OK checks manual entries before the dialog
 * closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Utility;

namespace Avalanche.Application.Charts
{
    /// <summary>
    /// Summary description for ValueScaleSettingsDlg.
    /// </summary>
    public class ValueScaleSettingsDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.RadioButton myAutoScaleRadio;
        private System.Windows.Forms.RadioButton myManualScale;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox myScaleMax;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox myScaleMin;
        private System.Windows.Forms.CheckBox myIsScaleLocked;
        private System.Windows.Forms.Button myOkButton;
        private System.Windows.Forms.Button myCancelButton;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Set only by Init and used to parse the boxes, so Init must run before the Get price
        /// methods or before OK is pressed with manual scaling chosen.
        /// </summary>
        private FormatDefinition myFormatDef;

        public ValueScaleSettingsDlg()
        {
            // Required designer support.
            InitializeComponent();            
        }

        public void Init(bool autoscale, DoubleRange range, bool locked, FormatDefinition formatDef)
        {
            myFormatDef = formatDef;

            // Both radios start unchecked, so exactly one of these two assignments flips a value
            // and fires CheckedChanged, which updates enablement. With autoscale false, only the
            // second assignment raises the event.
            myAutoScaleRadio.Checked = autoscale;
            myManualScale.Checked = !autoscale;
            myIsScaleLocked.Checked = locked;            

            myScaleMin.Text = formatDef.Format(range.From);
            myScaleMax.Text = formatDef.Format(range.To);
        }

        /// <summary>
        /// The bound boxes and the lock box are usable only in manual mode, since auto-scaling
        /// ignores them.
        /// </summary>
        private void UpdateControlEnablements()
        {
            myIsScaleLocked.Enabled = myManualScale.Checked;
            myScaleMin.Enabled = myManualScale.Checked;
            myScaleMax.Enabled = myManualScale.Checked;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {                
                // prevent the finalizer from on this object calling dispose on the 
                // non-managed resources (the window handle)
                GC.SuppressFinalize(this);
            }
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.myAutoScaleRadio = new System.Windows.Forms.RadioButton();
            this.myManualScale = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.myScaleMax = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.myScaleMin = new System.Windows.Forms.TextBox();
            this.myIsScaleLocked = new System.Windows.Forms.CheckBox();
            this.myOkButton = new System.Windows.Forms.Button();
            this.myCancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // myAutoScaleRadio
            // 
            this.myAutoScaleRadio.Location = new System.Drawing.Point(16, 16);
            this.myAutoScaleRadio.Name = "myAutoScaleRadio";
            this.myAutoScaleRadio.Size = new System.Drawing.Size(176, 16);
            this.myAutoScaleRadio.TabIndex = 0;
            this.myAutoScaleRadio.TabStop = true;
            this.myAutoScaleRadio.Text = "Auto-Scale";
            this.myAutoScaleRadio.CheckedChanged += new System.EventHandler(this.OnRadiosChanged);
            // 
            // myManualScale
            // 
            this.myManualScale.Location = new System.Drawing.Point(16, 48);
            this.myManualScale.Name = "myManualScale";
            this.myManualScale.Size = new System.Drawing.Size(176, 16);
            this.myManualScale.TabIndex = 1;
            this.myManualScale.TabStop = true;
            this.myManualScale.Text = "Manual Scale Settings:";
            this.myManualScale.CheckedChanged += new System.EventHandler(this.OnRadiosChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(32, 72);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(40, 20);
            this.label1.TabIndex = 2;
            this.label1.Text = "Max:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // myScaleMax
            // 
            this.myScaleMax.Location = new System.Drawing.Point(80, 72);
            this.myScaleMax.Name = "myScaleMax";
            this.myScaleMax.TabIndex = 3;
            this.myScaleMax.Text = "";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(32, 104);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(40, 20);
            this.label2.TabIndex = 4;
            this.label2.Text = "Min:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // myScaleMin
            // 
            this.myScaleMin.Location = new System.Drawing.Point(80, 104);
            this.myScaleMin.Name = "myScaleMin";
            this.myScaleMin.TabIndex = 5;
            this.myScaleMin.Text = "";
            // 
            // myIsScaleLocked
            // 
            this.myIsScaleLocked.Location = new System.Drawing.Point(32, 136);
            this.myIsScaleLocked.Name = "myIsScaleLocked";
            this.myIsScaleLocked.Size = new System.Drawing.Size(168, 24);
            this.myIsScaleLocked.TabIndex = 6;
            this.myIsScaleLocked.Text = "Lock Scale";
            // 
            // myOkButton
            // 
            this.myOkButton.Location = new System.Drawing.Point(232, 16);
            this.myOkButton.Name = "myOkButton";
            this.myOkButton.TabIndex = 7;
            this.myOkButton.Text = "OK";
            this.myOkButton.Click += new System.EventHandler(this.OnOkButtonClicked);
            // 
            // myCancelButton
            // 
            this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.myCancelButton.Location = new System.Drawing.Point(232, 48);
            this.myCancelButton.Name = "myCancelButton";
            this.myCancelButton.TabIndex = 8;
            this.myCancelButton.Text = "Cancel";
            // 
            // ValueScaleSettingsDlg
            // 
            this.AcceptButton = this.myOkButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.myCancelButton;
            this.ClientSize = new System.Drawing.Size(322, 184);
            this.ControlBox = false;
            this.Controls.Add(this.myCancelButton);
            this.Controls.Add(this.myOkButton);
            this.Controls.Add(this.myIsScaleLocked);
            this.Controls.Add(this.myScaleMin);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.myScaleMax);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.myManualScale);
            this.Controls.Add(this.myAutoScaleRadio);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ValueScaleSettingsDlg";
            this.ShowInTaskbar = false;
            this.Text = "Value Scale Settings";
            this.ResumeLayout(false);
        }
        #endregion

        private void OnRadiosChanged(object sender, System.EventArgs e)
        {
            UpdateControlEnablements();
        }

        /// <summary>
        /// Parsing returns a decimal that is cast to double here, so a bad entry or a cast failure
        /// surfaces as an exception to the caller.
        /// </summary>
        public double GetMinPrice()
        {
            return (double)myFormatDef.ParsePrice(myScaleMin.Text); 
        }

        public double GetMaxPrice()
        {
            return (double)myFormatDef.ParsePrice(myScaleMax.Text);
        }

        /// <summary>
        /// The two radios share a container, so manual mode is simply the negation of this value.
        /// </summary>
        public bool GetAutoScale()
        {
            return myAutoScaleRadio.Checked;
        }

        public bool GetLocked()
        {
            return myIsScaleLocked.Checked;
        }

        private void OnOkButtonClicked(object sender, System.EventArgs args)
        {
            // In auto mode the text boxes are not validated at all, and the dialog closes with OK
            // whatever they contain.
            if (myManualScale.Checked)
            {
                // ParsePrice works on decimal, but there are possible decimal values which can't
                // be double values, which could lead to double overflow
                double minPrice;
                try
                {
                    minPrice = GetMinPrice();
                    if (Value.IsUndefined(minPrice))
                    {
                        // Routes an undefined parse result into the same error path as a parse
                        // exception.
                        throw (new Exception());
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show(this, "Invalid min price", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    // Returning without setting DialogResult leaves the dialog open so the user
                    // can correct the entry.
                    return;
                }

                // ParsePrice works on decimal, but there are possible decimal values which can't
                // be double values, which could lead to double overflow
                double maxPrice;
                try
                {
                    maxPrice = GetMaxPrice();
                    if (Value.IsUndefined(maxPrice))
                    {
                        throw (new Exception());
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show(this, "Invalid max price", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                // An empty or reversed range is rejected. For example, min 10 and max 10 fail,
                // while min 10 and max 10.5 pass.
                if (minPrice >= maxPrice)
                {
                    MessageBox.Show(this, "Max cannot be smaller or equal to min", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }
  
            // The OK button has no DialogResult of its own, unlike Cancel, so the dialog ends with
            // OK only once every check above has passed.
            DialogResult = DialogResult.OK;
            Close();
        }                     
    }
}
