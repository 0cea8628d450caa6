#if !FORMS_DEPENDENCIES_REMOVED
using System.Drawing;
using System.Drawing.Drawing2D;
#endif

using DalleZo.Avalanche.UniversalGDI;

namespace DalleZo.Avalanche.DrawingResourceKit {
	//Procedures for drawing lines
	internal class LineDrawHelper {

		internal static void drawHLine(UniGraphics g, UniPen p, int y, int x1, int x2) { 
		  g.DrawLine(p, x1, y, x2, y);
		}

		internal static void drawHLineAbove(UniGraphics g, UniPen p, int y, int x1, int x2) { 
		  int width = p.Width;
		  int newY = y - ((width + 1) / 2);
		  drawHLine(g, p, newY, x1, x2);
		}
		internal static void drawHLineBelow(UniGraphics g, UniPen p, int y, int x1, int x2) { 
		  int width = p.Width;
		  int newY = y +  (width / 2);
		  drawHLine(g, p, newY, x1, x2);
		}

		internal static void drawVLine(UniGraphics g, UniPen p, int x, int y1, int y2) { 
		  g.DrawLine(p, x, y1, x, y2);
		}

		internal static void drawVLineLeft(UniGraphics g, UniPen p, int x, int y1, int y2) { 
		  int width = p.Width;
		  int newX = x - ((width + 1) / 2);

		  drawVLine(g, p, newX, y1, y2);
		}
		internal static void drawVLineRight(UniGraphics g, UniPen p, int x, int y1, int y2) { 
		  int width = p.Width;
		  int newX = x + (width / 2);
		  drawVLine(g, p, newX, y1, y2);
		}
		internal static void drawTopShadow(UniGraphics g, UniPen p, Rectangle r) { 
			if (p.Width >= r.Height) {
				UniBrush brush = new UniBrush(p.GdiPlusColor);
				g.FillRectangle(brush, r);
				brush.Dispose();
			}
			else drawHLineBelow(g, p, r.Top, r.Left, r.Right - 1);
		}
		internal static void drawLeftShadow(UniGraphics g, UniPen p, Rectangle r) { 
			if (p.Width >= r.Width) {
				UniBrush brush = new UniBrush(p.GdiPlusColor);
				g.FillRectangle(brush, r);
				brush.Dispose();
			}
			else drawVLineRight(g, p, r.Left, r.Top, r.Bottom - 1);
		}
		internal static void drawBottomShadow(UniGraphics g, UniPen p, Rectangle r) { 
			if (p.Width >= r.Height) {
				UniBrush brush = new UniBrush(p.GdiPlusColor);
				g.FillRectangle(brush, r);
				brush.Dispose();
			}
			else drawHLineAbove(g, p, r.Bottom, r.Left, r.Right - 1);
		}
		internal static void drawRightShadow(UniGraphics g, UniPen p, Rectangle r) { 
			if (p.Width >= r.Width) {
				UniBrush brush = new UniBrush(p.GdiPlusColor);
				g.FillRectangle(brush, r);
				brush.Dispose();
			}
			else drawVLineLeft(g, p, r.Right, r.Top, r.Bottom - 1);
		}
		internal static void drawTopLeftShadow(UniGraphics g, UniPen p, Rectangle r) { 
			if (p.Width >= r.Width || p.Width >= r.Height) {
				UniBrush brush = new UniBrush(p.GdiPlusColor);
				g.FillRectangle(brush, r);
				brush.Dispose();
			}
			else {
				drawVLineRight(g, p, r.Left, r.Top, r.Bottom - 1);
				drawHLineBelow(g, p, r.Top, r.Left, r.Right - 1);
			}
		}
		internal static void drawBottomRightShadow(UniGraphics g, UniPen p, Rectangle r) {
			if (p.Width >= r.Width || p.Width >= r.Height) {
				UniBrush brush = new UniBrush(p.GdiPlusColor);
				g.FillRectangle(brush, r);
				brush.Dispose();
			}
			else {
				drawVLineLeft(g, p, r.Right, r.Top, r.Bottom - 1);
				drawHLineAbove(g, p, r.Bottom, r.Left, r.Right - 1);
			}
		}
		internal static void drawShadow(UniGraphics g, UniPen darkP, UniPen lightP, Rectangle r) { 
			drawBottomRightShadow(g, darkP, r);
			drawTopLeftShadow(g, lightP, r);
		}
		internal static bool drawShadowExt(UniGraphics g, UniPen darkP, UniPen lightP, ref Rectangle r) { 
			drawShadow(g, darkP, lightP, r);
			r.X      += lightP.Width;
			r.Y      += lightP.Width;
			r.Width  -= lightP.Width + darkP.Width;
			r.Height -= lightP.Width + darkP.Width;
			return (r.Width > 0 && r.Height > 0);
		}
		
		internal static UniColor medianColor(UniColor from, UniColor to, float percent) {
			UniColor result = new UniColor((int)(from.R * (1 - percent) + to.R * percent),
				(int)(from.G * (1 - percent) + to.G * percent), (int)(from.B * (1 - percent) + to.B * percent));
			return result;
		}
		internal static UniColor medianColor(Color from, Color to, float percent) { 
			return medianColor(new UniColor(from), new UniColor(to), percent);
		}
		internal static void drawHGradientRect(UniGraphics g, UniColor topColor, UniColor bottomColor, bool isTopOuter, Rectangle r) {
			int count = r.Height;
			int curr;
			for (int i = 0; i < count; ++i) {
			  curr = r.Top + i;
			  int point = (isTopOuter) ? i : i + 1;
			  float percent = point / (float)count;

			  UniColor color = LineDrawHelper.medianColor(topColor, bottomColor, percent);
			  UniPen pen = new UniPen(color, 1);
			  LineDrawHelper.drawHLine(g, pen, curr, r.Left, r.Right);
			  pen.Dispose();
			}
		}
		internal static void drawVGradientRect(UniGraphics g, UniColor leftColor, UniColor rightColor, bool isLeftOuter, Rectangle r) {
			int count = r.Width;
			int curr;
			for (int i = 0; i < count; ++i) {
			  curr = r.Left + i;
			  int point = (isLeftOuter) ? i : i + 1;
			  float percent = point / (float)count;
			  
			  UniColor color = LineDrawHelper.medianColor(leftColor, rightColor, percent);
			  UniPen pen = new UniPen(color, 1); 
			  LineDrawHelper.drawVLine(g, pen, curr, r.Top, r.Bottom);
			  pen.Dispose();
			}
		}

		internal static void drawInnerRect(UniGraphics g, UniPen p, Rectangle r) {
		  drawHLineBelow(g, p, r.Top, r.Left, r.Right - 1);
		  drawVLineRight(g, p, r.Left, r.Top, r.Bottom - 1);
		  drawHLineAbove(g, p, r.Bottom, r.Right - 1, r.Left);
		  drawVLineLeft(g, p, r.Right, r.Bottom - 1, r.Top);
		}
		
	}
}
