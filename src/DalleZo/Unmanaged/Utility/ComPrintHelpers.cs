using System;
using System.Drawing;
using System.Runtime.InteropServices;
using DalleZo.Avalanche.GDI;

namespace DalleZo.Unmanaged.Utility
{
	/// <summary>
	/// Draws a COM object (the hosted web browser) into a device context through OLE, so the news
	/// and RSS browser windows can be printed and captured. Where OLE is not available (Mono on
	/// Linux has no ole32), nothing is drawn and the target stays blank.
	/// </summary>
	public static class ComPrintHelpers
	{
		private const int DVASPECT_CONTENT = 1;

		[DllImport("ole32.dll")]
		private static extern int OleDraw(IntPtr pUnknown, int dwAspect, IntPtr hdcDraw, ref RECT lprcBounds);

		/// <summary>
		/// Draws the content view of the object behind pUnknown into bounds of hdc. Returns false
		/// when the object could not be drawn.
		/// </summary>
		public static bool OleDrawProxy(IntPtr pUnknown, IntPtr hdc, Rectangle bounds)
		{
			if (pUnknown == IntPtr.Zero || hdc == IntPtr.Zero)
				return false;
			RECT rect = new RECT { left = bounds.Left, top = bounds.Top, right = bounds.Right, bottom = bounds.Bottom };
			try
			{
				return OleDraw(pUnknown, DVASPECT_CONTENT, hdc, ref rect) == 0;
			}
			catch (DllNotFoundException)
			{
				return false;
			}
			catch (EntryPointNotFoundException)
			{
				return false;
			}
		}
	}
}
