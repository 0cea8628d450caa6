/*
 * A button that fills the whole control shows the current color and lets the user change it. The
 * color lives only in the button's BackColor. A click opens a ColorDialog that starts at that
 * color. Choosing OK in the dialog, or assigning Color in code, goes through the same setter. The
 * setter picks black or white button text for contrast and raises ColorChanged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DalleZo.Avalanche
{
    /// <summary>
    /// Summary description for ColorPickerControl.
    /// </summary>
    public class ColorPickerControl : System.Windows.Forms.UserControl
    {
        public delegate void ColorChangedEventHandler(object sender, ColorChangedArgs args);

        #region inner classes
        public class ColorChangedArgs : EventArgs
        {
            private Color myColor;

            public ColorChangedArgs(Color newColor) : base()
            {
                myColor = newColor;
            }
            public Color Color
            {
                get
                {
                    return myColor;
                }
            }
        }
        #endregion

        #region events
        public event ColorChangedEventHandler ColorChanged;
        #endregion

        /// <summary>
        /// There is no separate backing field: the getter reads the button's BackColor. The setter
        /// raises ColorChanged on every assignment, even when the new value equals the old one.
        /// </summary>
        public Color Color
        {
            get
            {
                return btnPickColor.BackColor;
            }
            set
            {
                btnPickColor.BackColor = value;
                // Keeps the caption readable by choosing black or white text from the brightness
                // of the new background.
                btnPickColor.ForeColor = calcOppositeColor(value);
                OnColorChanged(new ColorChangedArgs(value));
            }
        }

        public string Caption
        {
            get
            {
                return btnPickColor.Text;
            }
            set
            {
                btnPickColor.Text = value;
            }
        }


        private System.Windows.Forms.Button btnPickColor;        
  
        

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Constructor
        /// </summary>
        public ColorPickerControl()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        public ColorPickerControl(Color color)
        {
            InitializeComponent();
            // Assigns through the property so the text color is computed as well. ColorChanged
            // fires here too, but nothing can have subscribed yet inside the constructor.
            Color = color;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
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
            btnPickColor = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnPickColor
            // 
            btnPickColor.BackColor = System.Drawing.Color.White;
            btnPickColor.Dock = System.Windows.Forms.DockStyle.Fill;
            btnPickColor.Name = "btnPickColor";
            btnPickColor.Size = new System.Drawing.Size(40, 32);
            btnPickColor.TabIndex = 0;
            btnPickColor.Click += new System.EventHandler(this.btnPickColor_Click);

            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                    this.btnPickColor});
            this.Name = "ColorPickerControl";

            this.Size = new System.Drawing.Size(40, 32);

            this.ResumeLayout(false);
        }
        #endregion
        #region Core methods
        protected void OnColorChanged(ColorChangedArgs args)
        {
            // The null check skips raising the event when no handler is attached.
            if (ColorChanged != null)
                ColorChanged(this, args);
        }
       
        
        private void btnPickColor_Click(object sender, System.EventArgs e)
        {
            ColorDialog dlg = new ColorDialog();
			dlg.Color = Color;
            // Only OK applies the chosen color, through the Color setter, so ColorChanged fires.
            // Cancel leaves the color and raises nothing.
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
				Color = dlg.Color;
            };
        }
        #endregion

		/// <summary>
		/// The threshold 3 * 255 / 2 uses integer division and equals 382. Gray (128,128,128) sums
		/// to 384, so it gets black text. Gray (127,127,127) sums to 381, so it gets white text.
		/// </summary>
		private Color calcOppositeColor(Color fromColor)
		{
			// if sum of R,G,B is more than half of maximum value - using black
			if ( (fromColor.R + fromColor.G + fromColor.B) > (3 * 255 / 2))
				return Color.Black;
			return Color.White;

		}

    }

}
