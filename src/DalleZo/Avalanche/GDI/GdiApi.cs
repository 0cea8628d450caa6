/*
 * Declares user32 and gdi32 entry points through P/Invoke, so drawing code can work directly with
 * device contexts, regions, brushes, pens, text and bit-block transfers. MoveTo is a small helper
 * over MoveToEx. Handles these calls return belong to the caller and must be released with the
 * matching call.
 */
using System;
using System.Runtime.InteropServices;

namespace DalleZo.Avalanche.GDI
{
    public class GdiAPI
    {
		/// <summary>
		/// Raster operation for BitBlt and StretchBlt that copies the source straight to the
		/// destination.
		/// </summary>
		public const uint SRCCOPY = 0x00CC0020;

		/// <summary>
		/// A DC from GetDC must be returned with ReleaseDC for the same window handle; IntPtr.Zero
		/// asks for the DC of the whole screen.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr GetDC(IntPtr hWnd);
					
		[DllImport("user32.dll")]
		public static extern int ReleaseDC(IntPtr hWnd,IntPtr hDC);

		/// <summary>
		/// Memory DCs from CreateCompatibleDC are freed with DeleteDC, not ReleaseDC. A bitmap from
		/// CreateCompatibleBitmap must be selected into such a DC before drawing on it, and is
		/// later freed with DeleteObject.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int nWidth, int nHeight);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteDC(IntPtr hDC);

		/// <summary>
		/// SelectObject returns the object previously selected. Select that object back before
		/// deleting the new one, because GDI will not delete an object that is still selected into
		/// a DC.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hDC,IntPtr hObject);

		[DllImport("gdi32.dll")]
		public static extern IntPtr DeleteObject(IntPtr hObject);

		[DllImport("gdi32.dll")]
		public static extern int GetClipBox(IntPtr hDC,ref RECT rectBox);

		[DllImport("gdi32.dll")]
		public static extern int SelectClipRgn(IntPtr hDC,IntPtr hRgn);
							
		/// <summary>
		/// flags is the combine mode. dest must already be a valid region handle; it receives the
		/// result.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern int CombineRgn(IntPtr dest, IntPtr src1, IntPtr src2,int flags);
		
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateRectRgnIndirect(ref RECT rect);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateBrushIndirect(ref LOGBRUSH brush);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreatePen(PenStyle penStyle, int penWidth, int rgbColor);

		[DllImport("gdi32.dll")]
        public static extern bool MoveToEx(IntPtr hDC, int x, int y, ref POINT oldPt);

		[DllImport("gdi32.dll")]
		public static extern bool LineTo(IntPtr hDC, int x, int y);

		[DllImport("user32.dll")]
		public static extern bool FillRect(IntPtr hDC, ref RECT rect, IntPtr hBrush);

		[DllImport("user32.dll")]
		public static extern bool FrameRect(IntPtr hDC, ref RECT rect, IntPtr hBrush);

		[DllImport("user32.dll")]
		public static extern bool InvertRect(IntPtr hDC, ref RECT rect);

		[DllImport("gdi32.dll")]
		public static extern bool Ellipse(IntPtr hDC, int left, int top, int right, int bottom);

		[DllImport("gdi32.dll")]
		public static extern bool TextOut(IntPtr hDC, int x, int y, string lpString, int nCount);

		[DllImport("gdi32.dll")]
		public static extern bool GetTextExtentPoint32(IntPtr hDC, string text, int len, ref SIZE size);

		[DllImport("user32.dll")]
		public static extern int DrawText(IntPtr hDC, string lpString, int nCount, ref RECT r, DrawTextFlags dtFlags);

		[DllImport("gdi32.dll")]
		public static extern UInt32 SetTextColor(IntPtr hdc, UInt32 rgbcolor);

		[DllImport("gdi32.dll")]
		public static extern int SetBkMode(IntPtr hdc, HDCBkMode iMode);

		[DllImport("gdi32.dll")]
		public static extern int GetBkMode(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern int SetBkColor(IntPtr hdc, UInt32 rgbcolor);

		[DllImport("gdi32.dll")]
		public static extern int GetBkColor(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern UInt32 GetPixel(IntPtr hDC, int XPos, int YPos);

		[DllImport("gdi32.dll")]
		public static extern UInt32 SetPixel(IntPtr hDC, int XPos, int YPos, UInt32 colorref);

		[DllImport("gdi32.dll")]
		public static extern bool BitBlt(IntPtr hDCDst,int xDst,int yDst, int width,
      int height, IntPtr hDCSrc,int xSrc, int ySrc, uint Rop);

		[DllImport("gdi32.dll")]
		public static extern bool PatBlt(IntPtr hDC, int x, int y, int width, int height, uint flags);

		[DllImport("gdi32.dll")]
		public static extern bool StretchBlt(IntPtr hDCDest, int XOriginDest,int YOriginDest,
			int WidthDest,int HeightDest,IntPtr hDCSrc, int XOriginScr, int YOriginSrc, int WidthScr, 
			int HeightScr, uint Rop);

		/// <summary>
		/// Wraps MoveToEx, discards the previous position it reports, and returns only whether the
		/// move succeeded.
		/// </summary>
		public static bool MoveTo(IntPtr hDC, int x, int y)
		{
			POINT oldOrg = new POINT();
			return MoveToEx(hDC, x, y, ref oldOrg);
		}
    }
}
