/*
 * Static Windows Forms helpers for several tasks. They select text in combo boxes, capture a
 * control's image and locate or restore keyboard focus. They also build borderless, top-most,
 * taskbar-hidden forms owned by and sized to a given form, each showing a wait cursor: one
 * displays a snapshot of the form, the other is fully transparent. The last helper pulls a form's
 * private small icon out by reflection and disposes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace DalleZo.Utility
{
	public class WindowsFormsUtils
	{
		/// <summary>
		/// The selection runs from index 0 for the full text length, so an empty text gives an
		/// empty selection.
		/// </summary>
		public static void SelectAllTextInCombo(ComboBox b)
		{
			b.SelectionStart = 0;
			b.SelectionLength = b.Text.Length;
		}

		public static void DeselectTextInCombo(ComboBox b)
		{
			b.SelectionLength = 0;
		}

		public static Bitmap GetControlBitmap(Control c)
		{
		    Control parent = c.Parent;
		    // c.Bounds is in the parent's client coordinates, so it is mapped to screen
		    // coordinates and then into c's client coordinates. A control with no parent, such as
		    // a top-level form, already has screen bounds. The result covers the whole control,
		    // including borders, so its offset can be negative.
		    Rectangle cr = parent != null ? parent.RectangleToScreen(c.Bounds) : c.Bounds;
		    Rectangle ncr = c.RectangleToClient(cr);
		    return Avalanche.UniversalGDI.UniGraphics.ReadBitmap(c, ncr);
		}

		public static Form CreateSurrogateForm(Form form)
		{
			Form f = new Form();
			f.FormBorderStyle = FormBorderStyle.None;
			// The surrogate shows a snapshot of the form and sits exactly over its desktop bounds.
			f.BackgroundImage = GetControlBitmap(form);
			f.ShowInTaskbar = false;
			f.TopMost = true;
			f.Owner = form;
			f.StartPosition = FormStartPosition.Manual;
			f.DesktopBounds = form.DesktopBounds;
			f.Cursor = Cursors.WaitCursor;

			return f;
		}

		public static Form CreateTransparentForm(Form form)
		{
			Form f = new Form();
			f.FormBorderStyle = FormBorderStyle.None;
			f.Opacity = 0;
			f.ShowInTaskbar = false;
			f.TopMost = true;
			f.Owner = form;
			f.StartPosition = FormStartPosition.Manual;
			f.DesktopBounds = form.DesktopBounds;
			f.Cursor = Cursors.WaitCursor;

			return f;
		}

		public static Control GetFocusedControl(Control startFrom)
		{
			// the idea is:
			// starting from the form go down the control hierarchy and at every level
			// select the only control that contains the Focus

			if (startFrom.Focused)
				return startFrom;

			if (!startFrom.ContainsFocus)
				return null;

			// Only the first child that contains focus is followed, one level per recursive call.
			foreach (Control c in startFrom.Controls)
			{
				if (c.ContainsFocus)
				{
					return GetFocusedControl(c);
				}
			}

			// This is reached when startFrom reports ContainsFocus but none of its direct children
			// does.
			return null;
		}

		public static void SetFocusedControl(Control toFocus)
		{
			if (toFocus == null)
				return;

			// Any exception from Focus is swallowed, so a failed focus attempt leaves focus where
			// it was.
			try
			{
				// hmm... sometimes we get an exception.
				// looks like WM_KILLFOCUS comes too late...
				toFocus.Focus();
			}
			catch (Exception)
			{
			}
		}

		public static void DisposeFormsSmallBitmapFixup(Form form)
		{
		    // The private "smallIcon" field of Form is read, cleared on the form, and only then
		    // disposed, so the form no longer refers to a disposed icon.
		    FieldInfo fi = typeof(Form).GetField("smallIcon", BindingFlags.NonPublic | BindingFlags.Instance);
		    Icon icon = (Icon)fi.GetValue(form);
		    fi.SetValue(form, null);
            if (icon != null)
                icon.Dispose();
		}
	}
}
