/*
 * Pops up a tool window that borrows the given toolbar items' controls and stacks them top to
 * bottom. Leading separators are left out, and every separator is turned vertical while shown. The
 * window is placed beside the chevron rectangle so it stays inside that screen's working area.
 * Losing activation closes and disposes it, and closing first hands the controls back by clearing
 * their parent and restoring the separator orientation.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace LorleZo
{
	internal class ShowWindow : System.Windows.Forms.Form
	{
		IToolbarItem[] myItems;
		/// <summary>
		/// Holds IsVertical of the last separator met in AttachControls; DetachControls writes it
		/// back to every separator.
		/// </summary>
		private bool mySavedIsSeparatorVertical;

		public ShowWindow(IToolbarItem[] items, Rectangle chevronRect)
		{
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			// With ControlBox off and empty Text, Windows Forms shows no title bar.
			this.Text="";
			this.BackColor = SystemColors.ControlLight;

			myItems = items;
			AttachControls();

			// Manual start position is needed for DesktopLocation to be honoured.
			this.StartPosition = FormStartPosition.Manual;
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			// Must run after AttachControls has set ClientSize, because placement reads the form's
			// size.
			this.DesktopLocation = FindSafeDisplayLocation(chevronRect);
		}

		private void AttachControls()
		{
			int posY=0;
			int clientWidth = 0;

			SuspendLayout();
			// Stays true until the first non-separator is placed, so separators before it are made
			// vertical but never parented or shown.
			bool firstVisibleFound = true;



			foreach (IToolbarItem item in myItems)
			{
				ToolbarSeparator s =item as ToolbarSeparator;
				if (s!=null)
				{
					mySavedIsSeparatorVertical = s.IsVertical;
					s.IsVertical = true;
					if (firstVisibleFound)
					{
						continue;
					}
				}

				firstVisibleFound = false;

				Control ctrl = item.Control;
				// Each control starts at the previous bottom: optimal heights 22, 6, 22 give Y 0,
				// 22, 28 and a client height of 50.
				ctrl.Location = new Point(0,posY);
				ctrl.Size = item.OptimalSize;
				ctrl.Parent = this;
				ctrl.Visible = true;

				clientWidth = Math.Max(clientWidth, item.OptimalSize.Width);
				posY = ctrl.Bounds.Bottom;
			}

			// Second pass widens every narrower control to the widest optimal width so the column
			// has one edge.
			foreach (IToolbarItem item in myItems)
			{
				Control ctrl = item.Control;
				Size sz = ctrl.Size;
				if (sz.Width<clientWidth)
				{
					ctrl.Size = new Size(clientWidth, ctrl.Size.Height);
				}
			}


			this.ClientSize = new Size(clientWidth, posY);
			ResumeLayout(false);
		}

		private void DetachControls()
		{
			SuspendLayout();
			foreach (IToolbarItem item in myItems)
			{
				item.Control.Parent = null;
				item.Control.Visible = false;
				ToolbarSeparator s = item as ToolbarSeparator;
				if (s!=null)
				{
					s.IsVertical = mySavedIsSeparatorVertical;
				}
			}
			ResumeLayout();
		}



		/// <summary>
		/// Tìm vị trí thích hợp cho cửa sổ sao cho không nằm ngoài khung làm việc của Monitor
		/// </summary>
		/// <param name="chevronRect"></param>
		/// <returns></returns>
		private Point FindSafeDisplayLocation(Rectangle chevronRect)
		{
			// Uses the screen that holds the chevron, so multi-monitor setups place the window on
			// the right display.
			Screen screen = Screen.FromRectangle(chevronRect);
			Rectangle workingArea =screen.WorkingArea;

			//size cua form cua so
			Size formSize = this.DesktopBounds.Size; 

			// Comparisons are strict, so an exact fit counts as not fitting. Example: chevron
			// Right 800, Bottom 100, form 150x200, area 1024x768 gives 300<768 and 650>0, so
			// location (650,100).
			bool formBelowBtm = chevronRect.Bottom + formSize.Height < workingArea.Bottom;
			bool formLHSOver = chevronRect.Top + formSize.Height < workingArea.Bottom;
			bool formAboveTop = chevronRect.Top - formSize.Height > workingArea.Top;

			bool formLeftOst = chevronRect.Left - formSize.Width > workingArea.Left;
			bool formRHSOst = chevronRect.Right - formSize.Width > workingArea.Left;
			bool formRightOI =chevronRect.Right + formSize.Width < workingArea.Right;


			Point formLoc;
			if (formBelowBtm)
			{
				if (formRHSOst)
					formLoc = new Point(chevronRect.Right-formSize.Width, chevronRect.Bottom);
				else
					formLoc = new Point(chevronRect.Left, chevronRect.Bottom);
			}
			else if (formAboveTop)
			{
				if (formRHSOst)
					formLoc = new Point(chevronRect.Right-formSize.Width, chevronRect.Top-formSize.Height);
				else
					formLoc = new Point(chevronRect.Left, chevronRect.Top-formSize.Height);
			}
			else if (formLeftOst)
			{
				if (formLHSOver)
					formLoc = new Point(chevronRect.Left-formSize.Width, chevronRect.Top);
				else
					formLoc = new Point(chevronRect.Left-formSize.Width, chevronRect.Bottom - formSize.Height);
			}
			else if (formRightOI)
			{
				if (formLHSOver)
					formLoc = new Point(chevronRect.Right, chevronRect.Top);
				else
					formLoc = new Point(chevronRect.Right, chevronRect.Bottom - formSize.Height);
			}
			else
			{
				// Nothing fits on any side, so the working area's top-left corner is used.
				formLoc = workingArea.Location;
			}


			return formLoc;
		}


		protected override void OnDeactivate(EventArgs e)
		{
			base.OnDeactivate(e);

			// Clicking anywhere else closes the window and frees it at once.
			Close();
			Dispose();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// Detaches before the base call so that disposing the form does not also dispose the
			// borrowed item controls.
			DetachControls();
			base.OnClosing (e);
		}
	}	

}
