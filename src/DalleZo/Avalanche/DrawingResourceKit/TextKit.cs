/*
 * Holds and owns the font and brush wrappers, alignment and spacing used to draw a string in a
 * rectangle. Drawing fills the background, then measures the text, shrinks the rectangle by
 * Spacing, aligns the measured size inside it and draws plain or trimmed text depending on whether
 * it fits. A resize ratio scales the base font into a separate resized font used for measuring and
 * drawing, while the fit calculations measure the base font. Null font and brushes, NotSet
 * alignments and a (-1,-1) spacing act as unset markers for OverrideBy and Clear.
 */
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Utility;
using System.Drawing;

namespace DalleZo.Avalanche.DrawingResourceKit {
	public class TextKit : System.IDisposable {

		// ## create default TextKit #########################################

		public TextKit() { }
		public TextKit(Font font, Brush foreBrush, Brush backBrush, EHorAlign horAlign, EVerAlign verAlign, Size spacing) {
			Font = font;
			ForeBrush = foreBrush;
			BackBrush = backBrush;
			myHorAlign = horAlign;
			myVerAlign = verAlign;
			mySpacing = spacing;
		}

		/// <summary>
		/// Chains with null brushes, then the color setters build the brushes; Color.Empty leaves
		/// that brush null.
		/// </summary>
		public TextKit(Font font, Color foreColor, Color backColor, EHorAlign horAlign, EVerAlign verAlign, Size spacing)
			: this(font, null, null, horAlign, verAlign, spacing) {
			ForeColor = foreColor;
			BackColor = backColor;
		}

		// custom cloning operator:
		public TextKit(TextKit otherKit)
			: this(otherKit.Font, otherKit.ForeBrush, otherKit.BackBrush, otherKit.myHorAlign, otherKit.myVerAlign, otherKit.Spacing) {
			// The chained call passes font and brushes through the setters, which wrap them in new
			// UniFont and UniBrush objects; the resize ratio is copied afterwards so the resized
			// font is rebuilt from the new base font.
			FontResizeRatio = otherKit.FontResizeRatio;
		}
		public TextKit Clone() {
			return new TextKit(this);
		}
		public virtual void Dispose() {
			// Only the kit's own wrappers are disposed; the static disabled and black brushes are
			// shared by all kits and stay alive.
			if (myFont != null) { myFont.Dispose(); }
			if (myResizedFont != null) { myResizedFont.Dispose(); }
			if (myForeBrush != null) { myForeBrush.Dispose(); }
			if (myBackBrush != null) { myBackBrush.Dispose(); }
		}

		// ## operations ####################################################

		public Rectangle GetInnerRect(Rectangle outerRect) {
			// Spacing is removed from each side, so spacing (4,2) turns a 100x20 rectangle into
			// 92x16.
			return Rectangle.Inflate(outerRect, -mySpacing.Width, -mySpacing.Height);
		}
		public Rectangle GetOuterRect(Rectangle innerRect) {
			return Rectangle.Inflate(innerRect, mySpacing.Width, mySpacing.Height);
		}

		public Rectangle GetTextDrawingRect(UniGraphics g, Rectangle outerRect, string txt) {
			bool clipWidth;
			return GetTextDrawingRect(g, outerRect, txt, out clipWidth);
		}
		public Rectangle GetTextDrawingRect(UniGraphics g, Rectangle outerRect, string txt, string maxSuffix) {
			bool clipWidth;
			return GetTextDrawingRect(g, outerRect, txt, maxSuffix, out clipWidth);
		}
		public Rectangle GetTextDrawingRect(UniGraphics g, Rectangle outerRect, string txt, out bool clipWidth) {
			Rectangle innerRect = GetInnerRect(outerRect);
			SizeF fSize = TextDrawHelper.MeasureString(g, txt, resizedFont);
			Size size = sizeCeiling(fSize);
			// clipWidth compares against the unrounded width: with an inner width of 50 and a
			// measured 50.4 it is true, and the aligned size is 51 wide.
			clipWidth = innerRect.Width < fSize.Width;
			return Aligner.AlignRect(innerRect, size, myHorAlign, myVerAlign);
		}
		public Rectangle GetTextDrawingRect(UniGraphics g, Rectangle outerRect, string txt, string maxSuffix, out bool clipWidth) {
			Rectangle innerRect = GetInnerRect(outerRect);
			SizeF fSize = TextDrawHelper.MeasureString(g, txt, maxSuffix, resizedFont);
			Size size = sizeCeiling(fSize);
			clipWidth = innerRect.Width < fSize.Width;
			return Aligner.AlignRect(innerRect, size, myHorAlign, myVerAlign);
		}

		// ## drawing methods ###############################################

		public virtual void Draw(UniGraphics g, Rectangle drawRect, string txt) {
			// Background goes first so the text is painted over it.
			DrawBackground(g, drawRect);
			DrawText(g, drawRect, txt);
		}
		public virtual void Draw(UniGraphics g, Rectangle drawRect, string txt, string suffix, string maxSuffix) {
			DrawBackground(g, drawRect);
			DrawText(g, drawRect, txt, suffix, maxSuffix);
		}

		public virtual void DrawDisabled(UniGraphics g, Rectangle drawRect, string txt) {
			DrawBackground(g, drawRect);
			DrawTextDisabled(g, drawRect, txt);
		}
		public virtual void DrawDisabled(UniGraphics g, Rectangle drawRect, string txt, string suffix, string maxSuffix) {
			DrawBackground(g, drawRect);
			DrawTextDisabled(g, drawRect, txt, suffix, maxSuffix);
		}

		public void DrawBackground(UniGraphics g, Rectangle drawRect) {
			Param.check(g != null);
			// Forced black-and-white output and a null back brush both leave the area unfilled.
			if (!g.IsForcedBW && myBackBrush != null) { g.FillRectangle(myBackBrush, drawRect); }
		}
		public void DrawTransparentBackground(UniGraphics g, Rectangle drawRect) {
			if (!g.IsForcedBW) { g.FillRectangleTransparent(myBackBrush, drawRect); }
		}

		public void DrawText(UniGraphics g, Rectangle drawRect, string txt, bool disabled) {
			Param.check(g != null);
			Param.NotNull(txt);
			if (txt.Length > 0) {
				bool clipWidth;
				Rectangle txtRect = GetTextDrawingRect(g, drawRect, txt, out clipWidth);
				// Forced black-and-white wins over the disabled state; disabled text uses the
				// shared GrayText brush instead of the kit's foreground.
				UniBrush brush = g.IsForcedBW ? ourBlackBrush : (disabled ? ourDisabledForeBrush : myForeBrush);
				// Text wider than the inner rectangle goes to DrawTrimmedString instead of
				// DrawString.
				if (clipWidth) {
					TextDrawHelper.DrawTrimmedString(g, txt, resizedFont, brush, txtRect);
				} else {
					TextDrawHelper.DrawString(g, txt, resizedFont, brush, txtRect);
				}
			}
		}
		public void DrawText(UniGraphics g, Rectangle drawRect, string txt, string suffix, string maxSuffix, bool disabled) {
			Param.NotNull(g);
			Param.NotNull(txt);
			if (txt.Length > 0) {
				bool clipWidth;
				Rectangle txtRect = GetTextDrawingRect(g, drawRect, txt, maxSuffix, out clipWidth);
				UniBrush brush = g.IsForcedBW ? ourBlackBrush : (disabled ? ourDisabledForeBrush : myForeBrush);
				if (clipWidth) {
					TextDrawHelper.DrawTrimmedString(g, txt, suffix, maxSuffix, resizedFont, brush, txtRect);
				} else {
					TextDrawHelper.DrawString(g, txt, suffix, maxSuffix, resizedFont, brush, txtRect);
				}
			}
		}
		public void DrawText(UniGraphics g, Rectangle drawRect, string txt) {
			DrawText(g, drawRect, txt, false);
		}
		public void DrawText(UniGraphics g, Rectangle drawRect, string txt, string suffix, string maxSuffix) {
			DrawText(g, drawRect, txt, suffix, maxSuffix, false);
		}
		public void DrawTextDisabled(UniGraphics g, Rectangle drawRect, string txt) {
			DrawText(g, drawRect, txt, true);
		}
		public void DrawTextDisabled(UniGraphics g, Rectangle drawRect, string txt, string suffix, string maxSuffix) {
			DrawText(g, drawRect, txt, suffix, maxSuffix, true);
		}

		public virtual Size Measure(UniGraphics g, string txt) {
			Size textSize = TextDrawHelper.MeasureString(g, txt, resizedFont);
			int lineHeight = g.FontHeight(resizedFont);
			// Height is raised to at least one line of the resized font, then spacing is added
			// twice, once per side: text 40x10, line height 13 and spacing (2,3) give 44x19.
			if (textSize.Height < lineHeight) { textSize.Height = lineHeight; }
			textSize += mySpacing;
			textSize += mySpacing;
			return textSize;
		}
		public virtual Size Measure(UniGraphics g, string txt, string maxSuffix) {
			Size textSize = TextDrawHelper.MeasureString(g, txt, maxSuffix, resizedFont);
			int lineHeight = g.FontHeight(resizedFont);
			if (textSize.Height < lineHeight) { textSize.Height = lineHeight; }
			textSize += mySpacing;
			textSize += mySpacing;
			return textSize;
		}

		public virtual float CalcFitWidthFontResizeRatio(UniGraphics g, string txt, int width) {
			// minRatio keeps the resized font size at least 0.1: for an 8.25 font it is about
			// 0.0121, and it is also returned when spacing leaves no width.
			float minRatio = 0.1f / FontSize;  // 0.1 pixel
			int leftWidth = width - 2 * mySpacing.Width;
			if (leftWidth <= 0) { return minRatio; }
			// The base font, not the resized one, is measured, so the ratio is absolute: width
			// 100, spacing width 5 and a text 60 wide give 90 / 60 = 1.5.
			int originalWidth = TextDrawHelper.MeasureString(g, txt, myFont).Width;
			float ratio = leftWidth / (float)originalWidth;
			return System.Math.Max(ratio, minRatio);
		}
		public virtual float CalcFitWidthFontResizeRatio(UniGraphics g, string txt, string maxSuffix, int width) {	
			float minRatio = 0.1f / FontSize;  // 0.1 pixel
			int leftWidth = width - 2 * mySpacing.Width;
			if (leftWidth <= 0) { return minRatio; }
			int originalWidth = TextDrawHelper.MeasureString(g, txt, maxSuffix, myFont).Width;
			float ratio = leftWidth / (float)originalWidth;
			return System.Math.Max(ratio, minRatio);
		}
		public virtual float CalcFitHeightFontResizeRatio(UniGraphics g, int height) {
			float minRatio = 0.1f / FontSize;  // 0.1 pixel
			int leftHeight = height - 2 * mySpacing.Height;
			if (leftHeight <= 0) { return minRatio; }
			float nominator = leftHeight;
			// The available height is divided by the base font's line height, with the same lower
			// bound as the width ratio.
			float denominator = g.FontHeight(myFont);
			return System.Math.Max(nominator / denominator, minRatio);
		}
		public virtual float CalcFitFontResizeRatio(UniGraphics g, string txt, Size size) {
			// Taking the smaller ratio makes the text fit both the width and the height.
			return System.Math.Min(CalcFitWidthFontResizeRatio(g, txt, size.Width), CalcFitHeightFontResizeRatio(g, size.Height));
		}
		public virtual float CalcFitFontResizeRatio(UniGraphics g, string txt, string maxSuffix, Size size) {
			return System.Math.Min(CalcFitWidthFontResizeRatio(g, txt, maxSuffix, size.Width), CalcFitHeightFontResizeRatio(g, size.Height));
		}
		/// <summary>
		/// Because the ratio is relative to the base font, repeated calls with the same arguments
		/// give the same size rather than compounding.
		/// </summary>
		public void ResizeFontToWidth(UniGraphics g, string txt, int width, bool enlargeFont) {
			float ratio = CalcFitWidthFontResizeRatio(g, txt, width);
			// The cap applies only when enlargeFont is false, so the font grows beyond the base
			// size only when enlarging is requested.
			if (!enlargeFont && ratio > 1) { ratio = 1; }
			FontResizeRatio = ratio;
		}
		public void ResizeFontToWidth(UniGraphics g, string txt, string maxSuffix, int width, bool enlargeFont) {
			float ratio = CalcFitWidthFontResizeRatio(g, txt, maxSuffix, width);
			if (!enlargeFont && ratio > 1) { ratio = 1; }
			FontResizeRatio = ratio;
		}

		// ## know-how ######################################################

		public Font Font {
			get { return (myFont != null) ? myFont.GdiPlusFont : null; }
			set {
				UniFont prevUniFont = myFont;
				// The new wrapper is built before the previous one is disposed, and the resized
				// font is rebuilt afterwards so it follows the new base font.
				myFont = (value != null) ? new UniFont(value) : null;
				if (prevUniFont != null) {
					prevUniFont.Dispose();
				}
				CreateResizedFont();
			}
		}
		public UniFont UniFont {
			get { return myFont; }
			set {
				// The kit stores a clone of the value, not the value itself, and disposes only its
				// own previous font.
				UniFont temp = value.Clone();
				if (myFont != null) { myFont.Dispose(); }
				myFont = temp;
				CreateResizedFont();
			}
		}
		public FontStyle FontStyle {
			set {
				// Requires a current font; the temporary Font is disposed once the Font setter has
				// wrapped it.
				using (Font newFont = new Font(myFont.GdiPlusFont, value)) {
					Font = newFont;
				}
			}
		}
		public float FontSize {
			get { return myFont.GdiPlusFont.Size; }
			set {
				using (Font newFont = new Font(myFont.GdiPlusFont.FontFamily, value, myFont.GdiPlusFont.Style)) {
					Font = newFont;
				}
			}
		}
		public float FontResizeRatio {
			get { return myResizeRatio; }
			set {
				if (myResizeRatio != value) {
					myResizeRatio = value;
					CreateResizedFont();
				}
			}
		}
		public Font ResizedFont {
			// Falls back to the base font when no separate resized font exists, which includes any
			// ratio within 0.1% of 1.
			get { return (myResizedFont != null) ? myResizedFont.GdiPlusFont : myFont.GdiPlusFont; }
		}

		public Color ForeColor {
			set {
				UniBrush prevBrush = myForeBrush;
				// Color.Empty clears the brush to null instead of creating one.
				myForeBrush = (value == Color.Empty) ? null : new UniBrush(value);
				if (prevBrush != null) {
					prevBrush.Dispose();
				}
			}
		}
		public Brush ForeBrush {
			get { return (myForeBrush != null) ? myForeBrush.GdiPlusBrush : null; }
			set {
				// A null brush clears the foreground; otherwise the Brush is wrapped in a new
				// UniBrush and the old wrapper is disposed after the swap.
				UniBrush temp = (value == null) ? null : new UniBrush(value);
				UniBrush prevBrush = myForeBrush;
				myForeBrush = temp;
				if (prevBrush != null) {
					prevBrush.Dispose();
				}
			}
		}
		public Color BackColor {
			set {
				UniBrush prevBrush = myBackBrush;
				myBackBrush = (value == Color.Empty) ? null : new UniBrush(value);
				if (prevBrush != null) {
					prevBrush.Dispose();
				}
			}
		}
		public Brush BackBrush {
			get { return (myBackBrush != null) ? myBackBrush.GdiPlusBrush : null; }
			set {
				UniBrush temp = (value == null) ? null : new UniBrush(value);
				UniBrush prevBrush = myBackBrush;
				myBackBrush = temp;
				if (prevBrush != null) {
					prevBrush.Dispose();
				}
			}
		}

		public EHorAlign HorizontalAlignment {
			get { return myHorAlign; }
			set { myHorAlign = value; }
		}
		public EVerAlign VerticalAlignment {
			get { return myVerAlign; }
			set { myVerAlign = value; }
		}
		public Size Spacing {
			get { return mySpacing; }
			set { mySpacing = value; }
		}

		// ## other stuff ###################################################

		// for temporary overiding this TextKit props
		// not-null UniFont and UniBrush are cloned
		public void OverrideBy(TextKit otherKit) {
			// Only values that differ from the unset markers written by Clear are copied, so
			// overriding with a cleared kit changes nothing; the resize ratio is not copied.
			if (otherKit == null) { return; }
			if (otherKit.Font != null) { Font = otherKit.Font; }
			if (otherKit.ForeBrush != null) { ForeBrush = otherKit.ForeBrush; }
			if (otherKit.BackBrush != null) { BackBrush = otherKit.BackBrush; }
			if (otherKit.HorizontalAlignment != EHorAlign.NotSet) { HorizontalAlignment = otherKit.HorizontalAlignment; }
			if (otherKit.VerticalAlignment != EVerAlign.NotSet) { VerticalAlignment = otherKit.VerticalAlignment; }
			if (otherKit.Spacing != new Size(-1, -1)) { Spacing = otherKit.Spacing; }
		}
		public virtual void Clear() {
			// Sets the markers that OverrideBy skips; setting Font to null also disposes the
			// resized font.
			Font = null;
			ForeBrush = null;
			BackBrush = null;
			HorizontalAlignment = EHorAlign.NotSet;
			VerticalAlignment = EVerAlign.NotSet;
			Spacing = new Size(-1, -1);
		}

		public static TextKit CreateDefaultTextKit() {
			// The object initializer assigns fields directly, bypassing the setters; no resized
			// font is needed because the ratio starts at 1.
			return new TextKit() {
				myFont = new UniFont("Tahoma", 8.25f),
				myForeBrush = new UniBrush(System.Drawing.Color.Black),
				myBackBrush = new UniBrush(System.Drawing.Color.White),
				myHorAlign = EHorAlign.Left,
				myVerAlign = EVerAlign.Middle,
				mySpacing = new Size(0, 0),
			};
		}
		public static TextKit CreateHeaderTextKit() {
			return new TextKit() {
				myFont = new UniFont("Tahoma", 8.25f),
				myForeBrush = new UniBrush(System.Drawing.SystemColors.ControlText),
				myBackBrush = new UniBrush(System.Drawing.SystemColors.Control),
				myHorAlign = EHorAlign.Center,
				myVerAlign = EVerAlign.Middle,
				mySpacing = new Size(0, 0),
			};
		}

		// ## implementation ################################################

		private void CreateResizedFont() {
			// The previous resized font is always dropped first, so no stale size survives a font
			// or ratio change.
			if (myResizedFont != null) { // KILL OLD RESIZED FONT IF ANY
				myResizedFont.Dispose();
				myResizedFont = null;
			}

			if (myFont == null) { return; } // NO NEED TO CREATE RESIZED FONT

			// Ratios within 0.1% of 1 reuse the base font: 1.0005 differs by 0.0005, under 1.0005
			// / 1000, so no new font is made.
			if (System.Math.Abs(myResizeRatio - 1) < myResizeRatio / 1000) { return; } // NO NEED TO CREATE RESIZED FONT

			// The new size is the base size times the ratio, e.g. 8.25 * 1.5 = 12.375, keeping the
			// base family and style.
			myResizedFont = new UniFont(Font.FontFamily, Font.Size * myResizeRatio, Font.Style);
		}

		private UniFont myFont;
		private UniFont myResizedFont;
		private UniBrush myForeBrush;
		private UniBrush myBackBrush;
		private EHorAlign myHorAlign;
		private EVerAlign myVerAlign;
		private float myResizeRatio = 1f;
		private Size mySpacing = new Size(0, 0);

		/// <summary>
		/// These static brushes are shared by every TextKit and are not disposed by any instance.
		/// </summary>
		private static UniBrush ourDisabledForeBrush = new UniBrush(SystemColors.GrayText);
		private static UniBrush ourBlackBrush = new UniBrush(Color.Black);

		private UniFont resizedFont {
			get { return (myResizedFont != null) ? myResizedFont : myFont; }
		}	
		private Size sizeCeiling(SizeF fSize){
			// Each dimension is rounded up, so 10.2 x 12.0 becomes 11 x 12 and the text is never
			// given a smaller box than measured.
			return new Size((int)System.Math.Ceiling(fSize.Width), (int)System.Math.Ceiling(fSize.Height));
		}
	}
}
