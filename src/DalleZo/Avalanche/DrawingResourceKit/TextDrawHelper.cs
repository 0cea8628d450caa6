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
		internal static Size MeasureString(UniGraphics g, String txt, String maxSuffix, UniFont f) { 
			Size ret = MeasureString(g, txt, f);
			ret.Width = ret.Width + MeasureSuffix(g, maxSuffix, f).Width; 
			ret.Width = ret.Width + 1;  //Avoid unnecessary trim!
			return ret;
		}

		internal static void DrawString(UniGraphics g, String txt, UniFont f, UniBrush b, Rectangle r) { 
			g.DrawString(txt, f, b, r, false);
		}
		internal static void DrawString(UniGraphics g, String txt, String suffix, String maxSuffix, UniFont f, UniBrush b, Rectangle r) { 
			//First draw the sufix
			Rectangle suffixRect  = CalcSuffixTextRect(g, maxSuffix, f, r);
			Rectangle contentRect = CalcContentTextRect(g, txt, f, r, suffixRect);
			//Then draw the string, so the end of string contains it, if nessassary.
			if (suffixRect.Width > 0)
				DrawString(g, suffix, f, b, suffixRect);
			if (contentRect.Width > 0)
				DrawString(g, txt, f, b, contentRect);
		}

		internal static void DrawTrimmedString(UniGraphics g, String txt, UniFont f, UniBrush b, Rectangle r) { 
			g.DrawString(txt, f, b, r, true);
		}
		internal static void DrawTrimmedString(UniGraphics g, String txt, String suffix, String maxSuffix, UniFont f, UniBrush b, Rectangle r) { 
			string wholeString = txt;
			if (suffix != null && suffix.Length > 0) wholeString += " " + suffix;
			DrawTrimmedString(g, wholeString, f, b, r);
		}


		private static Size MeasureSuffix(UniGraphics g, String maxSuffix, UniFont f) {
			if (maxSuffix == null || maxSuffix.Length == 0) return new Size(0, 0);
			return MeasureString(g, maxSuffix, f);
		}
		private static Rectangle CalcSuffixTextRect(UniGraphics g, String maxSuffix, UniFont f, Rectangle cellRect) {
			Size suffixSize = MeasureSuffix(g, maxSuffix, f);
			Rectangle suffixRect = Aligner.AlignRect(cellRect, suffixSize, EHorAlign.Right, EVerAlign.Middle);
			return suffixRect;
		}															
		private static Rectangle CalcContentTextRect(UniGraphics g, String txt, UniFont f, Rectangle cellRect, Rectangle suffixRect) {
			Rectangle contentRect = cellRect;
			if (suffixRect.Width > contentRect.Width) contentRect.Width = 0;
			else contentRect.Width -= suffixRect.Width;

			Size txtSize = MeasureString(g, txt, f);
			Rectangle txtRect = Aligner.AlignRect(contentRect, txtSize, EHorAlign.Right, EVerAlign.Middle); 
			return txtRect;
		}
	}
}
