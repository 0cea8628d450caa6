using System;

#if !FORMS_DEPENDENCIES_REMOVED
using System.Drawing;
using System.Drawing.Drawing2D;
#endif

using DalleZo.Avalanche.UniversalGDI;

namespace DalleZo.Avalanche.DrawingResourceKit {
	//Procedures for drawing text
	internal class TextDrawHelper {

		internal static Size MeasureString(UniGraphics g, String txt, UniFont f) {
			return g.MeasureString(txt, f);
		}
		internal static Size MeasureString(UniGraphics g, String txt, String maxSufix, UniFont f) { 
			Size ret = MeasureString(g, txt, f);
			ret.Width = ret.Width + MeasureSufix(g, maxSufix, f).Width; 
			ret.Width = ret.Width + 1;  //Avoid unnecessary trim!
			return ret;
		}

		internal static void DrawString(UniGraphics g, String txt, UniFont f, UniBrush b, Rectangle r) { 
			g.DrawString(txt, f, b, r, false);
		}
		internal static void DrawString(UniGraphics g, String txt, String sufix, String maxSufix, UniFont f, UniBrush b, Rectangle r) { 
			//First draw the sufix
			Rectangle sufixRect  = CalcSufixTextRect(g, maxSufix, f, r);
			Rectangle contentRect = CalcContentTextRect(g, txt, f, r, sufixRect);
			//Then draw the string, so the end of string contains it, if nessassary.
			if (sufixRect.Width > 0)
				DrawString(g, sufix, f, b, sufixRect);
			if (contentRect.Width > 0)
				DrawString(g, txt, f, b, contentRect);
		}

		internal static void DrawTrimmedString(UniGraphics g, String txt, UniFont f, UniBrush b, Rectangle r) { 
			g.DrawString(txt, f, b, r, true);
		}
		internal static void DrawTrimmedString(UniGraphics g, String txt, String sufix, String maxSufix, UniFont f, UniBrush b, Rectangle r) { 
			string wholeString = txt;
			if (sufix != null && sufix.Length > 0) wholeString += " " + sufix;
			DrawTrimmedString(g, wholeString, f, b, r);
		}


		private static Size MeasureSufix(UniGraphics g, String maxSufix, UniFont f) {
			if (maxSufix == null || maxSufix.Length == 0) return new Size(0, 0);
			return MeasureString(g, maxSufix, f);
		}
		private static Rectangle CalcSufixTextRect(UniGraphics g, String maxSufix, UniFont f, Rectangle cellRect) {
			Size sufixSize = MeasureSufix(g, maxSufix, f);
			Rectangle sufixRect = Aligner.AlignRect(cellRect, sufixSize, EHorAlign.Right, EVerAlign.Middle);
			return sufixRect;
		}															
		private static Rectangle CalcContentTextRect(UniGraphics g, String txt, UniFont f, Rectangle cellRect, Rectangle sufixRect) {
			Rectangle contentRect = cellRect;
			if (sufixRect.Width > contentRect.Width) contentRect.Width = 0;
			else contentRect.Width -= sufixRect.Width;

			Size txtSize = MeasureString(g, txt, f);
			Rectangle txtRect = Aligner.AlignRect(contentRect, txtSize, EHorAlign.Right, EVerAlign.Middle); 
			return txtRect;
		}
	}
}
