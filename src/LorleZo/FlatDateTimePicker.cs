/*
 * Draws a flat frame and drop-down button over a standard date picker by handling window messages
 * on Win32. After the native paint, and again on non-client paint, it takes the whole window's
 * device context and paints the border. It also paints the drop-down button when ShowUpDown is
 * off, using a state chosen from Enabled and mouse hover. Mouse, focus, resize and value events
 * only set flags and invalidate, so the frame is repainted. While the calendar is open, cursor
 * messages force up to three repaints per opening. The drop-down width is measured once per
 * process from a throwaway combo box, and it also feeds the optimal-size calculation.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

namespace LorleZo
{
	/// <summary>
	/// Flat replacement for DateTimePicker with a custom drawn border and drop-down button.
	/// </summary>
	public class FlatDateTimePicker : System.Windows.Forms.DateTimePicker {

		#region Statics
		private const int WM_ERASEBKGND = 20;
		private const int WM_PAINT = 15;
		private const int WM_NC_HITTEST = 132;
		private const int WM_NC_PAINT = 133;
		private const int WM_PRINTCLIENT = 792;
		private const int WM_SETCURSOR = 32;
		private const int INNER_CHECK_BOX_WIDTH = 17;

		/// <summary>
		/// Shared by all instances; it is set once in the static constructor and used both to paint
		/// the button and to size the control.
		/// </summary>
		private static int DropDownButtonWidth;

		[DllImport("user32.dll", EntryPoint="SendMessageA")] 
		private static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, int lParam); 

		[DllImport("user32", EntryPoint="GetWindowDC")]
		private static extern IntPtr GetWindowDC(IntPtr hWnd);

		[DllImport("user32", EntryPoint="ReleaseDC")]
		private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		static FlatDateTimePicker() {
			DropDownButtonWidth = INNER_CHECK_BOX_WIDTH;
			// The value kept is the measured combo button width plus 2 pixels.
			DropDownButtonWidth = ComboInfoHelper.GetComboDropDownWidth() + 2;
		}

		#endregion

		#region Custom Size
		/// <summary>
		/// Adds the text size and the non-text size on both axes. Example: text measuring 61x14
		/// with a 20-pixel button gives (61+17+20)x(14+4) = 98x18.
		/// </summary>
		protected Size calcOptimalSize(Graphics g) {
			Size textOptimalSize = calcTextOptimalSize(g);
			Size nonTextOptimalSize = calcNonTextOptimalSize(g);
			
			int width = textOptimalSize.Width + nonTextOptimalSize.Width;
			int height = textOptimalSize.Height + nonTextOptimalSize.Height;
			
			return new Size(width, height);
		}

		protected Size calcNonTextOptimalSize(Graphics g) {
			int width = INNER_CHECK_BOX_WIDTH + DropDownButtonWidth;
			int height = 4;
			return new Size(width, height);
		}

		/// <summary>
		/// Measures a fixed sample of eight digits with separators in the control's font and rounds
		/// up, so 60.3x13.2 becomes 61x14; the result does not depend on the current Value or
		/// Format.
		/// </summary>
		protected Size calcTextOptimalSize(Graphics g) {
			return Size.Ceiling(g.MeasureString("88/88/8888", Font));
		}

		#endregion //Custom Size

		#region Constructor


		Pen BorderPen = new Pen(Color.Black, 2);
		Pen BorderPenControl = new Pen(SystemColors.ControlDark, 2);

		/// <summary>
		/// Constructor
		/// </summary>
		public FlatDateTimePicker()
		{
			// Double buffering, with all painting done in WM_PAINT, skips the separate background
			// erase and so reduces flicker under the frame drawn after the base paint.
			this.SetStyle(System.Windows.Forms.ControlStyles.DoubleBuffer, true);
			this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
		}
		#endregion //Constructor

		#region Events
		protected override void OnValueChanged(EventArgs eventargs) {
			base.OnValueChanged(eventargs);
			// Repaints so the custom frame is drawn again after a value change.
			this.Invalidate();
		}

		/// <summary>Overriden default Windows procedure</summary>
		/// <param name="m">Messages from windows to process</param>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// Without Win32 (Mono on Linux) there is no window DC to draw the flat frame on.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				base.WndProc(ref m);
				return;
			}
			IntPtr hDC = IntPtr.Zero;
			Graphics g = null;
			switch (m.Msg)
			{

				// The native control paints first, so the custom button and border land on top of
				// it; the window DC covers the non-client area as well as the client area.
				case WM_PAINT:
					base.WndProc(ref m);

					hDC = GetWindowDC(m.HWnd);
					g = Graphics.FromHdc(hDC);

					OverrideDropDown(g);
					OverrideControlBorder(g);
					
					ReleaseDC(m.HWnd, hDC);
					g.Dispose();
					break;

				// While the calendar is open, each of the first three cursor messages triggers a
				// repaint; OnDropDown resets the counter, so every opening gets three.
				case WM_SETCURSOR:
					base.WndProc(ref m);
					if (DroppedDown && (InvalidateSince < 3)) {
						Invalidate();
						InvalidateSince++;
					}
					break;

				// Draws the frame itself instead of calling base.WndProc. It erases the background
				// into the window DC, has the control print its client area, and forces a paint,
				// which runs through the WM_PAINT case above and draws the button and border. It
				// then draws the border once more.
				case WM_NC_PAINT:
					hDC = GetWindowDC(m.HWnd);
					g = Graphics.FromHdc(hDC);

					SendMessage(this.Handle, WM_ERASEBKGND, 
						hDC, 0); 
					
					SendPrintClientMsg();

					SendMessage(this.Handle, WM_PAINT, 
						IntPtr.Zero, 0); 

					OverrideControlBorder(g);
					
					m.Result = (IntPtr)1;
					
					ReleaseDC(m.HWnd, hDC);
					g.Dispose();
					break;

				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// Uses a client-area DC from CreateGraphics; ReleaseHdc runs before the using block
		/// disposes the Graphics.
		/// </summary>
		private void SendPrintClientMsg() {
			using (Graphics g = this.CreateGraphics()) {
				IntPtr hDC = g.GetHdc();
				SendMessage(this.Handle, WM_PRINTCLIENT, hDC, 0);
				g.ReleaseHdc(hDC);
			}
		}

		/// <summary>
		/// Skipped in up-down mode, which has no drop-down button. Otherwise it paints a button
		/// DropDownButtonWidth wide against the right edge at full height: background, then arrow,
		/// then border.
		/// </summary>
		private void OverrideDropDown(Graphics g) {
			if (!ShowUpDown) {
				Rectangle rect = new Rectangle(Width - DropDownButtonWidth, 0, DropDownButtonWidth, Height);
				ToolbarControlPaint.DrawBackground(g, rect, getDrawState(), DrawStateColorSet.Default);
				ToolbarControlPaint.DrawDropDownArrow(g, rect, getDrawState(), DrawStateColorSet.Default);
				ToolbarControlPaint.DrawBorder(g, rect, getDrawState(), DrawStateColorSet.Default);
			}
		}

		private void OverrideControlBorder(Graphics g) {
			Rectangle rect = new Rectangle(0, 0, Width, Height);
			ToolbarControlPaint.DrawBorder(g, rect, getDrawState(), DrawStateColorSet.Default);
		}
		#region WndPoc helpers
		/// <summary>
		/// Disabled takes precedence over hover, so a disabled control under the mouse still draws
		/// as Disabled.
		/// </summary>
		private EDrawState getDrawState() {
			if (!Enabled) {
				return EDrawState.Disabled;
			} else if (myIsMouseIn) {
				return EDrawState.Hot;
			} else {
				return EDrawState.Normal;
			}
		}
		#endregion //WndPoc helpers
		#endregion //Events

		#region Misc
		/// <summary>
		/// DroppedDown and InvalidateSince are used only for the repaint burst while the calendar
		/// is open.
		/// </summary>
		bool DroppedDown;
		int InvalidateSince;
		/// <summary>
		/// Set on mouse enter and leave, and read by getDrawState to choose the Hot look.
		/// </summary>
		private bool myIsMouseIn;
		#endregion //Misc
		#region EventHandlers
		protected override void OnMouseEnter(EventArgs e) {
			// The flag is set before Invalidate so that the repaint uses the hot state.
			myIsMouseIn = true;
			base.OnMouseEnter(e);
			Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e) {
			myIsMouseIn = false;
			base.OnMouseLeave (e);
			Invalidate();
		}

		protected override void OnDropDown(EventArgs eventargs) {
			InvalidateSince = 0;
			DroppedDown = true;
			base.OnDropDown (eventargs);
		}

		protected override void OnCloseUp(EventArgs eventargs) {
			DroppedDown = false;
			base.OnCloseUp (eventargs);
		}

		protected override void OnLostFocus(EventArgs e) {
			base.OnLostFocus (e);
			Invalidate();
		}

		protected override void OnGotFocus(EventArgs e) {
			base.OnGotFocus (e);
			Invalidate();
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize (e);
			Invalidate();
		}

		#endregion //EventHandlers

		#region ComboInfoHelper
		/// <summary>Bypass combo monster frames and get right size for drawing</summary>
		internal class ComboInfoHelper {
			#region System Structures
			/// <summary>
			/// Four ints in Win32 RECT order, so the structure marshals field for field.
			/// </summary>
			private struct RECT
			{
				public int Left;
				public int Top;
				public int Right;
				public int Bottom;
			}
			/// <summary>
			/// Laid out like the Win32 combo box info structure that GetComboBoxInfo fills.
			/// </summary>
			private struct ComboBoxInfo
			{
				public int cbSize;
				public RECT rcItem;
				public RECT rcButton;
				public IntPtr stateButton;
				public IntPtr hwndCombo;
				public IntPtr hwndEdit;
				public IntPtr hwndList;
			}
			[DllImport("user32", EntryPoint="GetComboBoxInfo")]
			private static extern bool GetComboBoxInfo(IntPtr hwndCombo, ref ComboBoxInfo info);

			#endregion //System Structures
			/// <returns>DropDown button width in pixels</returns>
			public static int GetComboDropDownWidth() {
				// A temporary ComboBox exists only to provide a window handle to measure; it is
				// disposed right after.
				ComboBox dummy = new ComboBox();
				int width = GetComboDropDownWidth(dummy.Handle);
				dummy.Dispose();
				return width;
			}

			/// <summary>Pro version, should obtail more accurate result than without param</summary>
			/// <returns>DropDown button width in pixels</returns>
			public static int GetComboDropDownWidth(IntPtr handle) {
				// GetComboBoxInfo is Windows' own (user32); elsewhere the button is as wide as a
				// vertical scroll bar, as Windows draws it.
				if (Environment.OSVersion.Platform != PlatformID.Win32NT)
					return SystemInformation.VerticalScrollBarWidth;
				ComboBoxInfo cbInfo = new ComboBoxInfo();
				// cbSize must hold the structure's marshalled size before GetComboBoxInfo fills in
				// the rest.
				cbInfo.cbSize = Marshal.SizeOf(cbInfo);

				// Get combobox info
				GetComboBoxInfo(handle, ref cbInfo);

				// Calculate button (right arrow) width
				int buttonWidth = cbInfo.rcButton.Right - cbInfo.rcButton.Left;

				// Width is Right minus Left of the button rectangle, so 1200 to 1217 gives 17; if
				// the info call fails, the rectangle is still zeroed and gives 0.
				return buttonWidth;
			}
		}
		#endregion ComboInfoHelper

	}
}
