/*
 * Wraps a GDI+ Graphics so that callers can draw text, lines, rectangles and ellipses through
 * either GDI+ or raw GDI calls on the same surface, with the choice made for each paint pass.
 * BeginPaint stores the GDI flag, the double-buffer flag and the clip, and each drawing method
 * branches on that GDI flag. The HDC is taken lazily on the first GdiDC read, and in a
 * double-buffered pass the memory back buffer is built at the same moment. EndPaint blits that
 * buffer to the target and resets the pass state. The Graphics getter hands the HDC back, because
 * GDI+ cannot draw while it is out, and Dispose frees the buffer, the HDC and any Graphics created
 * here.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;
using Region = System.Drawing.Region;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Graphics = System.Drawing.Graphics;

using DalleZo.Avalanche.GDI;
namespace DalleZo.Avalanche.UniversalGDI
{
	/// <summary>
	/// Summary description for UniGraphics.
	/// </summary>
	public class UniGraphics: IDisposable
	{
	
		/// <summary>
		/// Set only by the constructors that create the Graphics themselves, and releaseResources
		/// disposes myGraphics only when it is true.
		/// </summary>
		private bool myOwnsGraphics = false;
		private Graphics myGraphics = null;
		/// <summary>
		/// Device context taken from myGraphics by GetHdc, or zero while none is held. It stays
		/// held from the first GdiDC read until the Graphics getter or Dispose releases it, and
		/// EndPaint leaves it held.
		/// </summary>
		private System.IntPtr myGdiDC = System.IntPtr.Zero;

		/// <summary>
		/// Region tested by InClipRegion and used by EndPaint to limit the copy-back. EndPaint
		/// disposes it only when myOwnsClipRegion is set, and only the Region overload of
		/// BeginPaint sets that.
		/// </summary>
		private Region myClipRegion = null;
		private bool myOwnsClipRegion = false;

		private bool myUseGDI = false;
		private bool myUseDoubleBuffer = false;
        /// <summary>
        /// Area of the target covered by the back buffer, in target coordinates. BeginPaint sets it
        /// and EndPaint resets it to Empty.
        /// </summary>
        private Rectangle myDoubleBufferRect = Rectangle.Empty;

		/// <summary>
		/// Memory DC and bitmap that form the GDI back buffer. Both stay zero until GdiDC creates
		/// them during a double-buffered pass.
		/// </summary>
		private IntPtr myCompatibleGdiDC = IntPtr.Zero;
		private IntPtr myCompatibleBitmap = IntPtr.Zero;

        private bool myIsForcedBW = false;

        private static StringFormat ourGdiPlusTrimmedStringFormat;

        /// <summary>
        /// The caller keeps ownership of this Graphics, so Dispose leaves it open.
        /// </summary>
        public UniGraphics(Graphics gdiPlusGraphics)
        {
            myGraphics = gdiPlusGraphics;
            myOwnsGraphics = false;
        }

        /// <summary>
        /// The Graphics created here is owned by this object and disposed by Dispose.
        /// </summary>
        public UniGraphics(Control control)
        {
            myGraphics = control.CreateGraphics();
            myOwnsGraphics = true;
        }

        /// <summary>
        /// The Graphics created over the image is owned by this object and disposed by Dispose.
        /// </summary>
        public UniGraphics(Image image)
        {
            myGraphics = Graphics.FromImage(image);
            myOwnsGraphics = true;
        }

        #region IDisposable Members

        public void Dispose()
        {
            releaseResources();
        }

        #endregion

        #region BeginPaint/EndPaint

        /// <summary>
        /// The clip comes from the Graphics object's current Clip and stays unowned, so EndPaint
        /// does not dispose it. clipRect only sets the back buffer's area.
        /// </summary>
        public void BeginPaint(Rectangle clipRect, bool useGdi, bool useInternalDoubleBuffer)
        {
            myUseGDI = useGdi;
            myUseDoubleBuffer = useInternalDoubleBuffer;
            myDoubleBufferRect = clipRect;
            myClipRegion = myGraphics.Clip;
        }

        /// <summary>
        /// Takes ownership of extRegion, so EndPaint disposes it. The back buffer covers the
        /// region's bounds measured with myGraphics and rounded to whole pixels.
        /// </summary>
        public void BeginPaint(Region extRegion, bool useGdi, bool useInternalDoubleBuffer)
        {
            myUseGDI = useGdi;
            myUseDoubleBuffer = useInternalDoubleBuffer;
            myClipRegion = extRegion;

            myDoubleBufferRect = Rectangle.Round(extRegion.GetBounds(myGraphics));
            myOwnsClipRegion = true;
        }

        /// <summary>
        /// The back buffer exists only if GdiDC was read during the pass, so a pass with no GDI
        /// drawing copies nothing. With a clip region only its scan rectangles are blitted;
        /// otherwise the whole buffer rectangle is. The HDC itself stays held after this.
        /// </summary>
        public void EndPaint()
        {
            if (myUseGDI && myUseDoubleBuffer)
            {
                if (myCompatibleGdiDC != IntPtr.Zero)
                {
                    if (myClipRegion != null)
                    {
                        copyDoubleBuffer(myClipRegion);

                    }
                    else
                    {
                        copyDoubleBuffer();
                    }
                    disposeDoubleBuffer();
                }
            }
            // clear temporaries

            myUseGDI = false;
            myUseDoubleBuffer = false;
            myDoubleBufferRect = Rectangle.Empty;

            if (myClipRegion != null && myOwnsClipRegion)
            {
                myClipRegion.Dispose();
                myClipRegion = null;
            }

            myOwnsClipRegion = false;

        }

        #endregion

        #region Internal Resource Management

        /// <summary>
        /// The buffer goes first, then the HDC, then the Graphics, because ReleaseHdc needs the
        /// Graphics still alive.
        /// </summary>
        private void releaseResources()
        {
            disposeDoubleBuffer();
            disposeGdiDC();
            if (myOwnsGraphics && myGraphics != null)
            {
                myGraphics.Dispose();
                myGraphics = null;
            }
        }


		#endregion Internal Resource Management

		#region Properties

		/// <summary>
		/// Hack REALLY REALLY bad hack.  This checks to see if we are using HDC inside 
		/// the getter and disposes of anything left around.  We need this because DoubleBuffer
		/// drawing doesn't nicely release the Graphics object and overwrite it here
		/// </summary>
        public Graphics Graphics
        {
            // Reading this while an HDC is held releases that HDC and deletes the back buffer, so
            // drawing not yet copied by EndPaint never reaches the target. The next GdiDC read
            // then starts a new, empty buffer.
            get
            {
                if (myGdiDC != System.IntPtr.Zero)
                {
                    disposeDoubleBuffer();
                    disposeGdiDC();
                }
                return myGraphics;
            }
        }

		public IntPtr GdiDC
		{
			// Gets the HDC on first use and, in a double-buffered pass, builds the back buffer at
			// that point, so GDI calls draw into the memory DC. Otherwise they draw straight onto
			// the target HDC.
			get
			{
                if (myGdiDC == System.IntPtr.Zero)
                    createGdiDC();

				if (myUseDoubleBuffer && myGdiDC != System.IntPtr.Zero && myCompatibleGdiDC == IntPtr.Zero)
					createDoubleBuffer();
				
				if (myUseDoubleBuffer)
					if (myCompatibleGdiDC != IntPtr.Zero)
						return myCompatibleGdiDC;
					else 
						return myGdiDC;
				else 
					return myGdiDC;
			}
		}

		#endregion Properties

		#region Temporary Graphics

		/// <summary>
		/// With an HDC held the shared Graphics cannot be used, so a new Graphics over that HDC is
		/// returned. Pair each call with ReleaseTemporaryGraphics, which disposes only such new
		/// objects.
		/// </summary>
		public Graphics GetTemporaryGraphics()
		{
			if (myGdiDC == System.IntPtr.Zero)
				return myGraphics;
			else
				return Graphics.FromHdc(myGdiDC);
		}
		public void ReleaseTemporaryGraphics( Graphics g)
		{
			if (myGdiDC != System.IntPtr.Zero)
				g.Dispose();
		}

		#endregion Temporary Graphics

		#region String Drawing/Measuring

		/// <summary>
		/// The GDI path measures with the font selected into the current DC, which is the back
		/// buffer when one exists, and then restores the previous font. The GDI+ path rounds up,
		/// e.g. 40.2 x 13.6 becomes 41 x 14, and its Graphics read releases any held HDC.
		/// </summary>
		public Size MeasureString(string text, UniFont font)
		{
			if (myUseGDI)
			{
				//http://discuss.develop.com/archives/wa.exe?A2=ind0112&L=dotnet&P=R7750&m=607477
				IntPtr dc = GdiDC;
				IntPtr prevFont = GdiAPI.SelectObject(dc, font.GdiFont);

				SIZE size = new SIZE();
				GdiAPI.GetTextExtentPoint32(dc, text, text.Length, ref size);

				GdiAPI.SelectObject(dc, prevFont);

				return new Size(size.cx, size.cy);
			}
			else
			{
				SizeF size = Graphics.MeasureString(text, font.GdiPlusFont);
				return new Size((int)System.Math.Ceiling(size.Width), (int)System.Math.Ceiling(size.Height));
			}
		}

        /// <summary>
        /// DrawText clips to rect and replaces overflowing text at the end with an ellipsis, and
        /// transparent mode leaves the pixels behind the glyphs untouched. Font, color and mode are
        /// restored in reverse order, so the DC is left as found.
        /// </summary>
        private void drawGdiTrimmedString(string text, UniFont font, UniColor textColor, Rectangle rect)
        {
            IntPtr dc = GdiDC;

            IntPtr prevFont = GdiAPI.SelectObject(dc, font.GdiFont);
            uint prevColor = GdiAPI.SetTextColor(dc, textColor.GdiColor);
            HDCBkMode prevBkMode = (HDCBkMode)GdiAPI.SetBkMode(dc, HDCBkMode.TRANSPARENT);

            RECT rct = new RECT();
            rct.left = rect.Left;
            rct.right = rect.Right;
            rct.top = rect.Top;
            rct.bottom = rect.Bottom;
            DrawTextFlags flags = DrawTextFlags.DT_END_ELLIPSIS;
            GdiAPI.DrawText(dc, text, text.Length, ref rct, flags);

            GdiAPI.SetBkMode(dc, prevBkMode);
            GdiAPI.SetTextColor(dc, prevColor);
            GdiAPI.SelectObject(dc, prevFont);
        }

        /// <summary>
        /// TextOut puts the text's top-left at rect's top-left and ignores the rectangle's width
        /// and height, so the text is neither clipped nor trimmed to it.
        /// </summary>
        private void drawGdiNonTrimmedString(string text, UniFont font, UniColor textColor, Rectangle rect)
        {
            IntPtr dc = GdiDC;

            IntPtr prevFont = GdiAPI.SelectObject(dc, font.GdiFont);
            uint prevColor = GdiAPI.SetTextColor(dc, textColor.GdiColor);
            HDCBkMode prevBkMode = (HDCBkMode)GdiAPI.SetBkMode(dc, HDCBkMode.TRANSPARENT);

            GdiAPI.TextOut(dc, rect.X, rect.Y, text, text.Length);

            GdiAPI.SetBkMode(dc, prevBkMode);
            GdiAPI.SetTextColor(dc, prevColor);
            GdiAPI.SelectObject(dc, prevFont);
        }

        private void drawGdiString(string text, UniFont font, UniColor textColor, Rectangle rect, bool trimString)
        {
            if (trimString)
                drawGdiTrimmedString(text, font, textColor, rect);
            else
                drawGdiNonTrimmedString(text, font, textColor, rect);
        }

        /// <summary>
        /// Trimmed text uses the shared ellipsis-trimming format built in the static constructor.
        /// </summary>
        private void drawGdiPlusString(string text, UniFont font, Brush b, Rectangle rect, bool trimString)
        {
            if (trimString)
                Graphics.DrawString(text, font.GdiPlusFont, b, rect, ourGdiPlusTrimmedStringFormat);
            else
                Graphics.DrawString(text, font.GdiPlusFont, b, rect);
        }

        /// <summary>
        /// In GDI+ mode a solid brush of textColor is created and disposed on every call.
        /// </summary>
        public void DrawString(string text, UniFont font, UniColor textColor, Rectangle rect, bool trimString)
        {
            if (myUseGDI)
            {
                drawGdiString(text, font, textColor, rect, trimString);
            }
            else
            {
                Brush b = new SolidBrush(textColor.GdiPlusColor);
                drawGdiPlusString(text, font, b, rect, trimString);
                b.Dispose();
            }
        }

        public void DrawString(string text, UniFont font, UniColor textColor, Rectangle rect)
        {
            DrawString(text, font, textColor, rect, false);
        }

        /// <summary>
        /// In GDI mode only the brush's color is used, because GDI text is drawn with SetTextColor.
        /// </summary>
        public void DrawString(string text, UniFont font, UniBrush textBrush, Rectangle rect, bool trimString)
        {
            if (myUseGDI)
            {
                drawGdiString(text, font, textBrush.BrushColor, rect, trimString);
            }
            else
            {
                drawGdiPlusString(text, font, textBrush.GdiPlusBrush, rect, trimString);
            }
        }

        public void DrawString(string text, UniFont font, UniBrush textBrush, Rectangle rect)
        {
            DrawString(text, font, textBrush, rect, false);
        }

        #endregion  String Drawing/Measuring

        #region Line Drawing

        /// <summary>
        /// GDI's LineTo stops one pixel short of its end point, so SetPixel paints that point in
        /// the pen color; e.g. a line from (0,5) to (10,5) then covers x from 0 to 10. The previous
        /// pen is reselected afterwards.
        /// </summary>
        public void DrawLine(UniPen pen, int x1, int y1, int x2, int y2)
        {
            if (myUseGDI)
            {
                IntPtr dc = GdiDC;

                IntPtr prevPen = GdiAPI.SelectObject(dc, pen.GdiPen);

                GdiAPI.MoveTo(dc, x1, y1);
                GdiAPI.LineTo(dc, x2, y2);
                GdiAPI.SetPixel(dc, x2, y2, pen.GdiColor);
                // eh, that SetPixel seems to fix up GDI's annoying inability
                // to actually draw a horizontal or vertical line :)

                GdiAPI.SelectObject(dc, prevPen);
            }
            else
            {
                Graphics.DrawLine(pen.GdiPlusPen, x1, y1, x2, y2);	
            }
        }

		public void DrawLine(UniPen pen, Point p1, Point p2)
		{
			DrawLine(pen, p1.X, p1.Y, p2.X, p2.Y);
		}

		#endregion Line Drawing

		#region Fill Methods

		/// <summary>
		/// FillRect fills from left/top up to but not including right/bottom, so a 10x10 Rectangle
		/// at (0,0) fills 100 pixels. The brush handle is passed directly rather than selected into
		/// the DC.
		/// </summary>
		public void FillRectangle(UniBrush brush, Rectangle rect)
		{
			if (myUseGDI)
			{
                RECT r = new RECT();
                r.left = rect.Left;
                r.right = rect.Right;
                r.top = rect.Top;
                r.bottom = rect.Bottom;
                GdiAPI.FillRect(GdiDC, ref r, brush.GdiBrush);
			}
			else
			{
				Graphics.FillRectangle(brush.GdiPlusBrush, rect.X, rect.Y, rect.Width, rect.Height);
			}
		}
        public void FillRectangle(UniBrush brush, int x, int y, int width, int height)
        {
            FillRectangle(brush, new Rectangle(x, y, width, height));
        }

        /* Required to do the Portfolio Version Control bit, where a couple of rows are highlighted
           in a transparent version of the mouse highlighting color.*/
        public void FillRectangleTransparent(UniBrush brush, Rectangle rect)
        {
            Color c = brush.BrushColor.GdiPlusColor;
            Color trans = Color.FromArgb(128, c); // 50% transparent
            SolidBrush b = new SolidBrush(trans); // semitransparent

            // Drawn through GDI+ even in GDI mode, since GDI cannot alpha-blend a fill; when an
            // HDC is held the fill goes to the double buffer if one exists, else to that HDC.
            Graphics gtemp = (myCompatibleGdiDC != IntPtr.Zero) ? Graphics.FromHdc(myCompatibleGdiDC) : GetTemporaryGraphics();
            gtemp.FillRectangle(b, rect);
            // The back buffer exists only while an HDC is held, so every Graphics made over an HDC
            // here is disposed. Without an HDC the shared Graphics is used and kept open.
            ReleaseTemporaryGraphics(gtemp);

            b.Dispose();
        }

        /// <summary>
        /// GDI's Ellipse fills with the selected brush and outlines with the selected pen, so a
        /// temporary pen in the brush's color keeps the edge the same color as the fill. Both
        /// previous objects are reselected before that pen is disposed, because a GDI object should
        /// not be deleted while it is selected.
        /// </summary>
        public void FillEllipse(UniBrush brush, Rectangle rect)
        {
            if (myUseGDI)
            {
                IntPtr dc = GdiDC;

                UniPen pen = new UniPen(brush.BrushColor,0);

                IntPtr prevBrush = GdiAPI.SelectObject(dc,brush.GdiBrush);
                IntPtr prevPen = GdiAPI.SelectObject(dc,pen.GdiPen);

                GdiAPI.Ellipse(dc, rect.Left, rect.Top, rect.Right, rect.Bottom);

                GdiAPI.SelectObject(dc,prevPen);
                GdiAPI.SelectObject(dc,prevBrush);

                pen.Dispose();
            }
            else
            {
                Graphics.FillEllipse(brush.GdiPlusBrush, rect);
            }
        }

        public void FillEllipse(UniBrush brush, int x, int y, int width, int height)
        {
            FillEllipse(brush, new Rectangle(x, y, width, height));
        }

		#endregion Fill Methods

		#region Drawing Support

        /// <summary>
        /// GDI mode takes the extent height of a single "I", which GetTextExtentPoint32 reports as
        /// the font's cell height. GDI+ mode rounds the font's line spacing up, and reading
        /// Graphics there releases any held HDC.
        /// </summary>
        public int FontHeight(UniFont font)
        {
            if (myUseGDI)
            {
                return MeasureString("I", font).Height;
            }
            else
            {
                // just to match the gdi bit I guess
                return (int)System.Math.Ceiling(font.GdiPlusFont.GetHeight(Graphics));
            }
        }

		/// <summary>
		/// checks whether the rectangle is visible in the current clip region
		/// </summary>
		/// <param name="r">the rectangle to test</param>
		/// <returns>true if the rectangle is visible in the clip region</returns>
        public bool InClipRegion(Rectangle r)
        {
            // With a null region every rectangle is reported as not visible.
            if (myClipRegion == null)
                return false;
            else
                return myClipRegion.IsVisible(r);
        }

		#endregion Drawing Support

		#region Image Reading

        /// <summary>
        /// Copies the on-screen pixels of r from the control into the new bitmap's origin; e.g. r
        /// at (50,20) with size 100x40 gives a 100x40 bitmap whose (0,0) is the control's (50,20).
        /// Both HDCs are released before their Graphics are disposed, and the caller owns the
        /// returned bitmap.
        /// </summary>
        public static Bitmap ReadBitmap(Control control, Rectangle r)
        {
            Graphics g = control.CreateGraphics();
            Bitmap bmp = new Bitmap(r.Width, r.Height, g);
            Graphics memGraphics = Graphics.FromImage(bmp);

            IntPtr destDC = g.GetHdc();
            IntPtr memDC = memGraphics.GetHdc();

            // blit from the control dc to the bitmap mem dc
            GdiAPI.BitBlt(memDC, 0, 0, r.Width, r.Height, destDC, r.X, r.Y,
                GdiAPI.SRCCOPY);

            memGraphics.ReleaseHdc(memDC);
            memGraphics.Dispose();
            g.ReleaseHdc(destDC);
            g.Dispose();

            return bmp;
        }
        /// <summary>
        /// Draws bmp at its own size with its top-left at p, through a Graphics created and
        /// disposed for this call.
        /// </summary>
        public static void WriteBitmap(Control control, Point p, Bitmap bmp)
        {
            Graphics g = control.CreateGraphics();
            g.DrawImage(bmp, p.X, p.Y, bmp.Width, bmp.Height);
            g.Dispose();
        }


		#endregion

        #region Properties
        public bool IsForcedBW
        {
            set
            {
                myIsForcedBW = value;
            }
            get
            {
                return myIsForcedBW;
            }
        }


        #endregion

		#region Internal GDI Mangement

		/// <summary>
		/// While this HDC is out, drawing through myGraphics fails, which is why the Graphics
		/// getter releases it.
		/// </summary>
		private void createGdiDC()
		{
			myGdiDC = myGraphics.GetHdc();
		}

		private void disposeGdiDC()
		{
			if (myGdiDC != System.IntPtr.Zero)
			{
				myGraphics.ReleaseHdc(myGdiDC);
				myGdiDC = System.IntPtr.Zero;
			}
		}

		#endregion Internal GDI Mangement

		#region Internal Double Buffer Management

		/// <summary>
		/// The bitmap reaches from the target's origin to the buffer rectangle's right and bottom,
		/// so buffer and target share coordinates. E.g. a buffer rect at (10,20) sized 100x50 gives
		/// a 110x70 bitmap, and pixels drawn at (10,20) land at (10,20) when copied. The bitmap
		/// stays selected until the DC is deleted.
		/// </summary>
		private void createDoubleBuffer()
		{
			myCompatibleGdiDC = GdiAPI.CreateCompatibleDC(myGdiDC);
            myCompatibleBitmap = GdiAPI.CreateCompatibleBitmap(myGdiDC, myDoubleBufferRect.Right, myDoubleBufferRect.Bottom);

			IntPtr prev = GdiAPI.SelectObject(myCompatibleGdiDC, myCompatibleBitmap);
		}

		/// <summary>
		/// Source and destination positions are the same because the buffer uses target
		/// coordinates.
		/// </summary>
		private void copyDoubleBuffer()
		{
			int x = myDoubleBufferRect.X;
			int y = myDoubleBufferRect.Y;
			int w = myDoubleBufferRect.Width;
			int h = myDoubleBufferRect.Height;
			int sx = x;
			int sy = y;

			GdiAPI.BitBlt(myGdiDC, x, y, w, h, myCompatibleGdiDC, sx, sy, GdiAPI.SRCCOPY);
		}

        /// <summary>
        /// GetRegionScans with an identity matrix splits the region into rectangles. Each one is
        /// rounded and blitted from the same place in the buffer, so target pixels outside the
        /// region keep their previous contents.
        /// </summary>
        private void copyDoubleBuffer(Region copyRegion)
        {
            Matrix m = new Matrix();
            RectangleF[] rects = copyRegion.GetRegionScans(m);

            foreach (RectangleF r in rects)
            {
                Rectangle rr = Rectangle.Round(r);
                int x = rr.X;
                int y = rr.Y;
                int w = rr.Width;
                int h = rr.Height;
                int sx = x;
                int sy = y;
                GdiAPI.BitBlt(myGdiDC, x, y, w, h, myCompatibleGdiDC, sx, sy, GdiAPI.SRCCOPY);

            }
        }

		/// <summary>
		/// The DC is deleted before the bitmap that is still selected into it, which frees the
		/// bitmap for DeleteObject.
		/// </summary>
		private void disposeDoubleBuffer()
		{
			if (myCompatibleGdiDC != IntPtr.Zero)
			{
				GdiAPI.DeleteDC(myCompatibleGdiDC);
				myCompatibleGdiDC = IntPtr.Zero;
			}
			if (myCompatibleBitmap != IntPtr.Zero)
			{
				GdiAPI.DeleteObject(myCompatibleBitmap);
				myCompatibleBitmap = IntPtr.Zero;
			}
		}

        #endregion Internal Double Buffer Management

        /// <summary>
        /// Builds the ellipsis-trimming format that every instance shares for GDI+ trimmed text.
        /// </summary>
        static UniGraphics()
        {
            ourGdiPlusTrimmedStringFormat = new StringFormat();
            ourGdiPlusTrimmedStringFormat = new StringFormat();
            ourGdiPlusTrimmedStringFormat.Trimming = StringTrimming.EllipsisCharacter;
        }
	}

}
