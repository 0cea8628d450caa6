/*
 * Edits a bar count and a line colour in a small modal dialog. The caller sets NumBars and Color
 * before showing it and reads them back, together with SaveSettingsAsDefault, after OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies {
    /// <summary>
    /// Asks for the number of bars and the line colour of a single-line study, and whether these
    /// become the defaults for new studies of the kind.
    /// </summary>
    public class PeriodAndColorPropertiesDialog : Form {
        private NumericUpDown myNumBars;
        private Button myColorButton;
        private CheckBox mySaveAsDefault;
        private Button myOkButton;
        private Button myCancelButton;

        public PeriodAndColorPropertiesDialog() {
            InitializeComponent();
        }

        public int NumBars {
            get {
                return (int)myNumBars.Value;
            }
            set {
                // NumericUpDown throws on a value outside the 1 to 10000 range set in
                // InitializeComponent, so callers must stay within it.
                myNumBars.Value = value;
            }
        }

        public Color Color {
            get {
                // The chosen colour is stored only as the button's background, so the button also
                // serves as the colour swatch.
                return myColorButton.BackColor;
            }
            set {
                myColorButton.BackColor = value;
            }
        }

        public bool SaveSettingsAsDefault {
            get {
                return mySaveAsDefault.Checked;
            }
        }

        private void OnColorButtonClick(object sender, System.EventArgs e) {
            using (ColorDialog dlg = new ColorDialog()) {
                dlg.Color = myColorButton.BackColor;
                // Cancelling the colour dialog keeps the previous colour.
                if (dlg.ShowDialog(this) == DialogResult.OK) {
                    myColorButton.BackColor = dlg.Color;
                }
            }
        }

        private void InitializeComponent() {
            Label numBarsLabel = new Label();
            Label colorLabel = new Label();
            this.myNumBars = new NumericUpDown();
            this.myColorButton = new Button();
            this.mySaveAsDefault = new CheckBox();
            this.myOkButton = new Button();
            this.myCancelButton = new Button();
            numBarsLabel.Location = new Point(8, 12);
            numBarsLabel.Size = new Size(100, 20);
            numBarsLabel.Text = "Number of bars:";
            this.myNumBars.Location = new Point(112, 10);
            this.myNumBars.Size = new Size(72, 20);
            this.myNumBars.Minimum = 1;
            this.myNumBars.Maximum = 10000;
            colorLabel.Location = new Point(8, 42);
            colorLabel.Size = new Size(100, 20);
            colorLabel.Text = "Color:";
            this.myColorButton.Location = new Point(112, 38);
            this.myColorButton.Size = new Size(72, 23);
            this.myColorButton.Click += new System.EventHandler(this.OnColorButtonClick);
            this.mySaveAsDefault.Location = new Point(8, 70);
            this.mySaveAsDefault.Size = new Size(180, 20);
            this.mySaveAsDefault.Text = "Save settings as default";
            this.myOkButton.DialogResult = DialogResult.OK;
            this.myOkButton.Location = new Point(200, 8);
            this.myOkButton.Text = "OK";
            this.myCancelButton.DialogResult = DialogResult.Cancel;
            this.myCancelButton.Location = new Point(200, 38);
            this.myCancelButton.Text = "Cancel";
            this.AcceptButton = this.myOkButton;
            this.CancelButton = this.myCancelButton;
            this.ClientSize = new Size(284, 100);
            this.Controls.AddRange(new Control[] { numBarsLabel, this.myNumBars, colorLabel, this.myColorButton, this.mySaveAsDefault, this.myOkButton, this.myCancelButton });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Study Properties";
        }
    }
}
