using System;
using System.Drawing;
using System.Windows.Forms;
using UtilityLibrary.Old;

namespace DalleZo.Windows.Forms.Utility
{
  /// <summary>
  /// Renders a control into a new bitmap by asking the window to paint itself, so content covered
  /// by other windows is captured as well.
  /// </summary>
  public class FormBitmap
  {
    public static Bitmap GetControlBitmap(Control c, PrintFlags printFlags)
    {
      // Create memory DC 
      Graphics graph  = c.CreateGraphics();
      // Creating the bitmap from the control's Graphics matches its resolution; that Graphics is
      // not needed afterwards.
      Bitmap winBitmap = new Bitmap(c.Width, c.Height, graph);
      graph.Dispose();

      // Without Win32 (Mono on Linux) there is no WM_PRINT, and DrawToBitmap paints the control
      // alone: the control and its visible children draw themselves, each at its client origin.
      if (Environment.OSVersion.Platform != PlatformID.Win32NT)
      {
        DrawWithChildren(c, winBitmap, c.Parent == null ? c.Location : c.Parent.PointToScreen(c.Location), new Rectangle(Point.Empty, winBitmap.Size));
        return winBitmap;
      }

      Graphics graph2;
      graph2 = Graphics.FromImage(winBitmap);
      IntPtr hdc;
      hdc = graph2.GetHdc(); 
      
      // Send message WM_PRINT to component we want 
      // to save
      WindowsAPI.SendMessage(c.Handle , 0x317 ,(int) hdc, (int) printFlags); 
      // The HDC must be released before the Graphics is disposed or used again.
      graph2.ReleaseHdc(hdc); 
      graph2.Dispose();
      
      // Return bitmap
      return winBitmap;
    }

    /// <summary>
    /// Paints the control's client area where it lies from origin (a screen point), cut at the
    /// right and bottom of its parent's (clip), then its visible children from the bottom of the
    /// z-order up.
    /// </summary>
    private static void DrawWithChildren(Control c, Bitmap bitmap, Point origin, Rectangle clip)
    {
      Point at = c.PointToScreen(Point.Empty);
      Rectangle area = new Rectangle(at.X - origin.X, at.Y - origin.Y, c.ClientSize.Width, c.ClientSize.Height);
      area.Width = Math.Min(area.Width, clip.Right - area.X);
      area.Height = Math.Min(area.Height, clip.Bottom - area.Y);
      if (area.Width <= 0 || area.Height <= 0)
        return;
      c.DrawToBitmap(bitmap, area);
      for (int i = c.Controls.Count - 1; i >= 0; i--)
      {
        if (c.Controls[i].Visible)
          DrawWithChildren(c.Controls[i], bitmap, origin, area);
      }
    }

    public static Bitmap GetWholeWindow(Control form)
    {
      PrintFlags pflags = PrintFlags.PRF_NONCLIENT | PrintFlags.PRF_CLIENT | PrintFlags.PRF_CHILDREN | PrintFlags.PRF_OWNED;
      return GetControlBitmap(form, pflags);
    }

    public static Bitmap GetClientArea(Control form)
    {
      // Captures the whole window, then shifts it so the client origin lands at (0,0) and the
      // frame is cropped away.
      using(Bitmap window = GetWholeWindow(form))
      {
        using(Graphics graph = form.CreateGraphics())
        {
          int width = form.ClientSize.Width;
          // A zero-size bitmap cannot be created, so a minimised or empty client area yields a 1x1
          // image.
          if(width < 1)
            width = 1;
          
          int height = form.ClientSize.Height;
          if(height < 1)
            height = 1;

          Bitmap retval = new Bitmap(width, height, graph);

          Graphics g2 = Graphics.FromImage(retval);
          try
          {
            // For a top-level form Location is already in screen coordinates; for a child it is
            // relative to the parent.
            Point absLoc = form.Parent == null ? form.Location : form.Parent.PointToScreen(form.Location);
            Point zeroClient = form.PointToScreen(new Point(0, 0));
            // Example: window at screen (100,50), client origin at (108,80): drawn at (-8,-30), so
            // the client area begins at (0,0).
            g2.DrawImageUnscaled(window, absLoc.X - zeroClient.X, absLoc.Y - zeroClient.Y);
          }
          finally
          {
            if(g2 != null)
              g2.Dispose();
          }

          return retval;
        }
      }
    }

    //
    // Summary:
//     Specifies the type of window appearance the UI element is capturing.
    [Flags]
    public enum PrintFlags : int
    {
      PRF_CHECKVISIBLE = 1,
      PRF_NONCLIENT = 2,
      PRF_CLIENT = 4,
      PRF_ERASEBKGND = 8,
      PRF_CHILDREN = 16,
      PRF_OWNED = 32,
      PW_CLIENTONLY = PRF_CLIENT,
      PW_RENDERFULLCONTENT = PRF_CHILDREN | PRF_OWNED
    }
  }
}
