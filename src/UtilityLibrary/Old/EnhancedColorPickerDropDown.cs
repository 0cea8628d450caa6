/*
 * A tool window that paints forty preset colours as an eight-column grid and maps mouse-up points
 * back to them by integer division. Below the grid sit a hidden opacity slider and a button that
 * opens the standard colour dialog. Picks from the grid and from the dialog both end in Pick,
 * which hides the window before raising ColorChanged. Turning ShowAlphaSlider on moves the button
 * down and grows the window by the slider's height, and turning it off undoes the same shift.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UtilityLibrary.Old
{
	/// <summary>
	/// Borderless palette window: a grid of colour swatches, an optional opacity slider and a
	/// "More Colors..." button that opens the standard colour dialog. A pick raises ColorChanged
	/// and hides the window; losing activation hides it too. The owner shows it where it likes.
	/// </summary>
	public class EnhancedColorPickerDropDown : Form
	{
		public delegate void ColorChangeEventHandler(object sender, Color c);

		public event ColorChangeEventHandler ColorChanged;

		/// <summary>
		/// Each cell advances SWATCH plus GAP, 18 pixels, with one GAP of margin at the left and
		/// top.
		/// </summary>
		private const int SWATCH = 16;
		private const int GAP = 2;
		private const int COLUMNS = 8;

		private static readonly Color[] ourPalette = new Color[] {
			Color.Black, Color.Brown, Color.DarkOliveGreen, Color.DarkGreen, Color.DarkSlateBlue, Color.Navy, Color.Indigo, Color.DimGray,
			Color.DarkRed, Color.DarkOrange, Color.Olive, Color.Green, Color.Teal, Color.Blue, Color.SlateGray, Color.Gray,
			Color.Red, Color.Orange, Color.YellowGreen, Color.SeaGreen, Color.MediumTurquoise, Color.RoyalBlue, Color.Purple, Color.DarkGray,
			Color.Magenta, Color.Gold, Color.Yellow, Color.Lime, Color.Cyan, Color.DeepSkyBlue, Color.DarkOrchid, Color.Silver,
			Color.Pink, Color.Tan, Color.LightYellow, Color.LightGreen, Color.LightCyan, Color.LightSkyBlue, Color.Lavender, Color.White
		};

		private TrackBar myAlphaSlider;
		private Button myMoreColorsButton;
		private bool myShowAlphaSlider = false;

		public EnhancedColorPickerDropDown()
		{
			FormBorderStyle = FormBorderStyle.FixedSingle;
			ControlBox = false;
			Text = "";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			BackColor = SystemColors.Control;

			// Rows round up: (40 + 7) / 8 gives 5. The grid is then 8 × 18 + 2 = 146 wide, and the
			// controls start at y 5 × 18 + 2 = 92.
			int rows = (ourPalette.Length + COLUMNS - 1) / COLUMNS;
			int gridWidth = COLUMNS * (SWATCH + GAP) + GAP;
			int top = rows * (SWATCH + GAP) + GAP;

			myAlphaSlider = new TrackBar();
			myAlphaSlider.Minimum = 0;
			myAlphaSlider.Maximum = 255;
			myAlphaSlider.Value = 255;
			myAlphaSlider.TickStyle = TickStyle.None;
			// The slider and the button start at the same top. The slider stays hidden until
			// ShowAlphaSlider moves the button below it.
			myAlphaSlider.SetBounds(GAP, top, gridWidth - 2 * GAP, 24);
			myAlphaSlider.Visible = false;
			Controls.Add(myAlphaSlider);

			myMoreColorsButton = new Button();
			myMoreColorsButton.Text = "More Colors...";
			myMoreColorsButton.SetBounds(GAP, top, gridWidth - 2 * GAP, 22);
			myMoreColorsButton.Click += new EventHandler(OnMoreColorsClick);
			Controls.Add(myMoreColorsButton);

			ClientSize = new Size(gridWidth, top + myMoreColorsButton.Height + GAP);
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
		}

		/// <summary>
		/// Shows a slider that sets the opacity of the picked colour.
		/// </summary>
		public bool ShowAlphaSlider
		{
			get { return myShowAlphaSlider; }
			set
			{
				// The early return matters because applying the shift twice would move the button
				// and resize the window twice.
				if (myShowAlphaSlider == value)
					return;
				myShowAlphaSlider = value;
				myAlphaSlider.Visible = value;
				int shift = value ? myAlphaSlider.Height + GAP : -(myAlphaSlider.Height + GAP);
				myMoreColorsButton.Top += shift;
				ClientSize = new Size(ClientSize.Width, ClientSize.Height + shift);
			}
		}

		/// <summary>
		/// Index of the swatch under a client point, or -1.
		/// </summary>
		private int SwatchAt(Point p)
		{
			// Division truncates, so the 2-pixel gap to the right of or below a swatch counts as
			// that swatch. Example: the point (40, 21) gives column 38 / 18 = 2 and row 19 / 18 =
			// 1, so index 10. Points below the last row give an index of 40 or more and return -1.
			int col = (p.X - GAP) / (SWATCH + GAP);
			int row = (p.Y - GAP) / (SWATCH + GAP);
			if (p.X < GAP || p.Y < GAP || col >= COLUMNS)
				return -1;
			int index = row * COLUMNS + col;
			return index < ourPalette.Length ? index : -1;
		}

		private Rectangle SwatchRect(int index)
		{
			return new Rectangle(GAP + (index % COLUMNS) * (SWATCH + GAP), GAP + (index / COLUMNS) * (SWATCH + GAP), SWATCH, SWATCH);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			for (int i = 0; i < ourPalette.Length; i++)
			{
				Rectangle r = SwatchRect(i);
				using (Brush b = new SolidBrush(ourPalette[i]))
					e.Graphics.FillRectangle(b, r);
				e.Graphics.DrawRectangle(SystemPens.ControlDark, r);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			int index = SwatchAt(new Point(e.X, e.Y));
			if (index >= 0)
				Pick(ourPalette[index]);
		}

		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);
			Hide();
		}

		private void OnMoreColorsClick(object sender, EventArgs e)
		{
			using (ColorDialog dlg = new ColorDialog())
			{
				dlg.FullOpen = true;
				if (dlg.ShowDialog() == DialogResult.OK)
					Pick(dlg.Color);
			}
		}

		/// <summary>
		/// The slider's opacity applies only while it is shown.
		/// </summary>
		private void Pick(Color c)
		{
			// Because the window is hidden first, an owner that checks visibility inside
			// ColorChanged already sees it closed.
			Hide();
			// FromArgb keeps the red, green and blue of c and uses the slider value as alpha; the
			// slider starts at 255, which is fully opaque.
			Color picked = myShowAlphaSlider ? Color.FromArgb(myAlphaSlider.Value, c) : c;
			if (ColorChanged != null)
				ColorChanged(this, picked);
		}
	}
}
