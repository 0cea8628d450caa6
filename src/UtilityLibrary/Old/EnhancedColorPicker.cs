/*
 * A control that paints a bordered colour swatch beside a combo-style arrow and opens or closes a
 * palette window on each click. The palette form is created on first use through the DropDown
 * property, which subscribes to it once. Its picks come back through OnDropDownColorSet into the
 * Color setter, the one place that repaints and raises ColorChanged. Reading or setting
 * ShowAlphaSlider also creates the palette, because that value is stored there. The palette is a
 * separate top-level form, so Dispose releases it explicitly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UtilityLibrary.Old
{
	/// <summary>
	/// Combo-like colour field: a swatch of the current colour with an arrow button. A click opens
	/// an EnhancedColorPickerDropDown below the control; a pick there sets Color, which raises
	/// ColorChanged when the value really changes.
	/// </summary>
	public class EnhancedColorPicker : Control
	{
		public delegate void ColorChangeEventHandler(object sender, Color c);

		public event ColorChangeEventHandler ColorChanged;

		private Color myColor = Color.Black;
		private BorderStyle myBorderStyle = BorderStyle.Fixed3D;
		private bool myIs3DArrowButton = true;
		private bool myIs3DColorDropDown = true;
		private bool mySelectable = true;
		/// <summary>
		/// Null until DropDown first runs, and null again after Dispose.
		/// </summary>
		private EnhancedColorPickerDropDown myDropDown = null;

		public EnhancedColorPicker()
		{
			// ResizeRedraw repaints the whole control on resize, because the swatch width depends
			// on the control width.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			Size = new Size(80, 21);
		}

		#region Properties

		public Color Color
		{
			get { return myColor; }
			set
			{
				// Color equality also compares whether a colour is a named one, so going from
				// Color.Black to Color.FromArgb(0, 0, 0) counts as a change and raises the event.
				if (value == myColor)
					return;
				myColor = value;
				Invalidate();
				if (ColorChanged != null)
					ColorChanged(this, value);
			}
		}

		public BorderStyle BorderStyle
		{
			get { return myBorderStyle; }
			set { myBorderStyle = value; Invalidate(); }
		}

		public bool Is3DArrowButton
		{
			get { return myIs3DArrowButton; }
			set { myIs3DArrowButton = value; Invalidate(); }
		}

		/// <summary>
		/// Draws the palette window with a raised frame rather than a flat one.
		/// </summary>
		public bool Is3DColorDropDown
		{
			get { return myIs3DColorDropDown; }
			// There is no repaint here because the value is read only in ShowDropDown, so it takes
			// effect at the next opening.
			set { myIs3DColorDropDown = value; }
		}

		/// <summary>
		/// Whether the control takes the focus when clicked or tabbed to.
		/// </summary>
		public bool Selectable
		{
			get { return mySelectable; }
			set
			{
				mySelectable = value;
				SetStyle(ControlStyles.Selectable, value);
			}
		}

		public bool ShowAlphaSlider
		{
			get { return DropDown.ShowAlphaSlider; }
			set { DropDown.ShowAlphaSlider = value; }
		}

		/// <summary>
		/// Opens or closes the palette window.
		/// </summary>
		public bool DroppedDown
		{
			// False before the palette has ever been created.
			get { return myDropDown != null && myDropDown.Visible; }
			set
			{
				// This return keeps the Hide call below from running on a null palette: that
				// branch is reached only when DroppedDown was true, which requires myDropDown to
				// exist.
				if (value == DroppedDown)
					return;
				if (value)
					ShowDropDown();
				else
					myDropDown.Hide();
			}
		}

		#endregion

		private EnhancedColorPickerDropDown DropDown
		{
			get
			{
				if (myDropDown == null)
				{
					myDropDown = new EnhancedColorPickerDropDown();
					myDropDown.ColorChanged += new EnhancedColorPickerDropDown.ColorChangeEventHandler(OnDropDownColorSet);
				}
				return myDropDown;
			}
		}

		private void ShowDropDown()
		{
			EnhancedColorPickerDropDown dropDown = DropDown;
			dropDown.FormBorderStyle = myIs3DColorDropDown ? FormBorderStyle.Fixed3D : FormBorderStyle.FixedSingle;
			// Below the control, moved up or left when it would leave the screen.
			Rectangle screen = Screen.FromControl(this).WorkingArea;
			// Example: the control's bottom is at screen y 700 and the palette is 120 high on a
			// working area ending at 768. Since 820 is past 768, the palette is placed so it ends
			// at the control's top instead. Only the bottom and right edges are checked.
			Point p = PointToScreen(new Point(0, Height));
			if (p.Y + dropDown.Height > screen.Bottom)
				p.Y = PointToScreen(Point.Empty).Y - dropDown.Height;
			if (p.X + dropDown.Width > screen.Right)
				p.X = screen.Right - dropDown.Width;
			dropDown.Location = p;
			dropDown.Show();
			dropDown.BringToFront();
		}

		private void OnDropDownColorSet(object sender, Color c)
		{
			Color = c;
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (mySelectable)
				Focus();
			DroppedDown = !DroppedDown;
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle client = ClientRectangle;
			g.Clear(Enabled ? BackColor : SystemColors.Control);
			if (myBorderStyle == BorderStyle.Fixed3D)
				ControlPaint.DrawBorder3D(g, client, Border3DStyle.Sunken);
			else if (myBorderStyle == BorderStyle.FixedSingle)
				ControlPaint.DrawBorder(g, client, SystemColors.WindowFrame, ButtonBorderStyle.Solid);

			// The arrow is as wide as a vertical scroll bar and is inset 2 pixels inside the
			// border.
			int arrowWidth = SystemInformation.VerticalScrollBarWidth;
			Rectangle arrow = new Rectangle(client.Right - arrowWidth - 2, client.Top + 2, arrowWidth, client.Height - 4);
			if (myIs3DArrowButton)
				ControlPaint.DrawComboButton(g, arrow, Enabled ? ButtonState.Normal : ButtonState.Inactive);
			else
				ControlPaint.DrawComboButton(g, arrow, Enabled ? ButtonState.Flat : ButtonState.Flat | ButtonState.Inactive);

			// The swatch is inset 4 pixels and stops 4 pixels short of the arrow. Example: at the
			// default 80 by 21 with a 17-pixel scroll bar, the arrow starts at x 61 and the swatch
			// is 53 by 13.
			Rectangle swatch = new Rectangle(client.Left + 4, client.Top + 4, arrow.Left - client.Left - 8, client.Height - 8);
			// A control too small for a swatch paints only its border and arrow.
			if (swatch.Width > 0 && swatch.Height > 0)
			{
				using (Brush b = new SolidBrush(myColor))
					g.FillRectangle(b, swatch);
				g.DrawRectangle(Enabled ? SystemPens.WindowText : SystemPens.GrayText, swatch);
			}
			if (Focused && mySelectable)
				ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(swatch, 2, 2));
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			// The palette is a top-level form outside this control's Controls collection, so the
			// base Dispose does not release it.
			if (disposing && myDropDown != null)
			{
				myDropDown.Dispose();
				myDropDown = null;
			}
			base.Dispose(disposing);
		}
	}
}
