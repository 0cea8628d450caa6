namespace DalleZo.Avalanche.TimeSeriesSuite.Studies {
    public class HistoricImpliedVolatilityPropertiesDialog : System.Windows.Forms.Form {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TextBox txtDividendRate;
        private System.Windows.Forms.CheckBox chkDividendRate;
        private System.Windows.Forms.CheckBox chkInterestRate;
        private System.Windows.Forms.TextBox txtInterestRate;
        private System.Windows.Forms.Label label86;
        private System.Windows.Forms.Label label85;
        private string lastGoodInterestRate = "0";
        private string lastGoodDividendRate = "0";
        private System.Windows.Forms.Button myCancelButton;
        private System.Windows.Forms.Button myOkButton;

        public HistoricImpliedVolatilityPropertiesDialog() {
            InitializeComponent();
        }

        public double InterestRate {
            get {
                return double.Parse(this.txtInterestRate.Text);
            }

            set {
                this.txtInterestRate.Text = value.ToString();
                this.lastGoodInterestRate = this.txtInterestRate.Text;
            }
        }

        public double DividendRate {
            get {
                return double.Parse(this.txtDividendRate.Text);
            }

            set {
                this.txtDividendRate.Text = value.ToString();
                this.lastGoodDividendRate = this.txtDividendRate.Text;
            }
        }

        public bool UseDefaultDividendRate {
            get {
                return chkDividendRate.Checked;            }

            set {
                chkDividendRate.Checked = value;
            }
        }

        public bool UseDefaultInterestRate {
            get {
                return this.chkInterestRate.Checked;
            }

            set {
                chkInterestRate.Checked = value;
            }
        } 
        #region Private Methods

        private void chkInterestRate_CheckedChanged (object sender, System.EventArgs e) {
            this.txtInterestRate.Enabled = !chkInterestRate.Checked;
        }

        private void chkDividendRate_CheckedChanged(object sender, System.EventArgs e) {
            this.txtDividendRate.Enabled = !chkDividendRate.Checked;
        }

        private void txtInterestRate_Validating (object sender, System.ComponentModel.CancelEventArgs e) {
            double d;
            if (!double.TryParse(this.txtInterestRate.Text, out d)) {
                this.txtInterestRate.Text = this.lastGoodInterestRate;
            }
        }

        private void txtDividendRate_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
            double d;
            if (!double.TryParse(this.txtDividendRate.Text, out d)) {
                this.txtDividendRate.Text = this.lastGoodDividendRate;
            }
        } 
        #endregion
        #region Windows Custom Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose (bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent () {
            this.txtDividendRate = new System.Windows.Forms.TextBox();
            this.chkDividendRate = new System.Windows.Forms.CheckBox();
            this.chkInterestRate = new System.Windows.Forms.CheckBox();
            this.txtInterestRate = new System.Windows.Forms.TextBox();
            this.label86 = new System.Windows.Forms.Label();
            this.label85 = new System.Windows.Forms.Label();
            this.myCancelButton = new System.Windows.Forms.Button();
            this.myOkButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtDividendRate
            // 
            this.txtDividendRate.Enabled = false;
            this.txtDividendRate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtDividendRate.Location = new System.Drawing.Point(109, 36);
            this.txtDividendRate.Name = "txtDividendRate";
            this.txtDividendRate.Size = new System.Drawing.Size(80, 21);
            this.txtDividendRate.TabIndex = 183;
            this.txtDividendRate.Text = "1";
            this.txtDividendRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtDividendRate.Validating += new System.ComponentModel.CancelEventHandler(this.txtDividendRate_Validating);
            // 
            // chkDividendRate
            // 
            this.chkDividendRate.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkDividendRate.Checked = true;
            this.chkDividendRate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDividendRate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkDividendRate.Location = new System.Drawing.Point(197, 36);
            this.chkDividendRate.Name = "chkDividendRate";
            this.chkDividendRate.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.chkDividendRate.Size = new System.Drawing.Size(88, 24);
            this.chkDividendRate.TabIndex = 184;
            this.chkDividendRate.Text = "Use Default";
            this.chkDividendRate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkDividendRate.CheckedChanged += new System.EventHandler(this.chkDividendRate_CheckedChanged);
            // 
            // chkInterestRate
            // 
            this.chkInterestRate.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkInterestRate.Checked = true;
            this.chkInterestRate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkInterestRate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkInterestRate.Location = new System.Drawing.Point(197, 12);
            this.chkInterestRate.Name = "chkInterestRate";
            this.chkInterestRate.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.chkInterestRate.Size = new System.Drawing.Size(88, 24);
            this.chkInterestRate.TabIndex = 182;
            this.chkInterestRate.Text = "Use Default";
            this.chkInterestRate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkInterestRate.CheckedChanged += new System.EventHandler(this.chkInterestRate_CheckedChanged);
            // 
            // txtInterestRate
            // 
            this.txtInterestRate.Enabled = false;
            this.txtInterestRate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtInterestRate.Location = new System.Drawing.Point(109, 12);
            this.txtInterestRate.Name = "txtInterestRate";
            this.txtInterestRate.Size = new System.Drawing.Size(80, 21);
            this.txtInterestRate.TabIndex = 181;
            this.txtInterestRate.Text = "1";
            this.txtInterestRate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtInterestRate.Validating += new System.ComponentModel.CancelEventHandler(this.txtInterestRate_Validating);
            // 
            // label86
            // 
            this.label86.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label86.Location = new System.Drawing.Point(2, 36);
            this.label86.Name = "label86";
            this.label86.Size = new System.Drawing.Size(100, 23);
            this.label86.TabIndex = 186;
            this.label86.Text = "Dividend Rate:";
            this.label86.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label85
            // 
            this.label85.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label85.Location = new System.Drawing.Point(3, 12);
            this.label85.Name = "label85";
            this.label85.Size = new System.Drawing.Size(100, 23);
            this.label85.TabIndex = 185;
            this.label85.Text = "Interest Rate:";
            this.label85.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // myCancelButton
            // 
            this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.myCancelButton.Location = new System.Drawing.Point(169, 108);
            this.myCancelButton.Name = "myCancelButton";
            this.myCancelButton.Size = new System.Drawing.Size(75, 23);
            this.myCancelButton.TabIndex = 188;
            this.myCancelButton.Text = "Cancel";
            // 
            // myOkButton
            // 
            this.myOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.myOkButton.Location = new System.Drawing.Point(73, 108);
            this.myOkButton.Name = "myOkButton";
            this.myOkButton.Size = new System.Drawing.Size(75, 23);
            this.myOkButton.TabIndex = 187;
            this.myOkButton.Text = "OK";
            // 
            // HistoricImpliedVolatilityPropertiesDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(316, 143);
            this.Controls.Add(this.myCancelButton);
            this.Controls.Add(this.myOkButton);
            this.Controls.Add(this.txtDividendRate);
            this.Controls.Add(this.chkDividendRate);
            this.Controls.Add(this.chkInterestRate);
            this.Controls.Add(this.txtInterestRate);
            this.Controls.Add(this.label86);
            this.Controls.Add(this.label85);
            this.Name = "HistoricImpliedVolatilityPropertiesDialog";
            this.Text = "HistoricImpliedVolatilityPropertiesDialog";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
