/*
 * Extends the text drawing kit with an optional border. A cell draws its border over the full
 * rectangle and its text inside the rectangle the border leaves free. Every drawing call follows
 * the same steps: draw the border, ask it for the inner rectangle, then run the inherited text or
 * background drawing there. Measuring and font fitting work the other way round, growing a text
 * size by the border or shrinking the available space by it. The kit keeps its own clone of every
 * border it is given and disposes the old clone when the border is replaced or cleared.
 */
using DalleZo.Avalanche.UniversalGDI;
using System.Drawing;

namespace DalleZo.Avalanche.DrawingResourceKit
{
    public class CellKit : TextKit
    {
        /// <summary>
        /// This is an owned clone. It is null after the default constructor or Clear, and every
        /// Draw, Measure and CalcFit method uses it without a null check, so a border must be set
        /// first.
        /// </summary>
        private IBorderKit myBorder;

        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------

        public CellKit()
        {
        }

        /// <summary>
        /// The border is cloned, so the caller keeps the instance it passed and may dispose it, as
        /// the factory methods below do.
        /// </summary>
        public CellKit(TextKit textKit, IBorderKit border)
            : base(textKit)
        {
            myBorder = border != null ? border.Clone() : null;
        }

        public CellKit(CellKit other)
            : base(other)
        {
            // The source's border is cloned so that the two cells never share one border object.
            myBorder = other.Border != null ? other.Border.Clone() : null;
        }

        public CellKit Clone()
        {
            return new CellKit(this);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------
        
        public IBorderKit Border
        {
            get
            {
                // This returns the owned instance itself, not a copy. Callers must not dispose it,
                // because this kit disposes it when it is replaced.
                return myBorder;
            }
            set
            {
                // The old border is set aside and disposed only after the clone is taken. That
                // way, assigning a kit its own Border clones it before the original is disposed.
                IBorderKit tmp = myBorder;
                myBorder = value != null ? value.Clone() : null;
                if (tmp != null)
                {
                    tmp.Dispose();
                }                    
            }
        }        

        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------

        public override void Draw(UniGraphics g, Rectangle drawRect, string txt)
        {
            // The border gets the whole rectangle and the text only what GetInnerRect leaves. With
            // a header border, a (0,0,80,20) cell draws its text in (1,1,78,16).
            myBorder.Draw(g, drawRect);
            Rectangle innerRect = myBorder.GetInnerRect(drawRect);
            base.Draw(g, innerRect, txt);
        }

        public override void Draw(UniGraphics g, Rectangle drawRect, string txt, string suffix, string maxSuffix)
        {
            myBorder.Draw(g, drawRect);
            Rectangle innerRect = myBorder.GetInnerRect(drawRect);
            base.Draw(g, innerRect, txt, suffix, maxSuffix);
        }

        public override void DrawDisabled(UniGraphics g, Rectangle drawRect, string txt)
        {
            myBorder.Draw(g, drawRect);
            Rectangle innerRect = myBorder.GetInnerRect(drawRect);
            base.DrawDisabled(g, innerRect, txt);
        }

        public override void DrawDisabled(UniGraphics g, Rectangle drawRect, string txt, string suffix, string maxSuffix)
        {
            myBorder.Draw(g, drawRect);
            Rectangle innerRect = myBorder.GetInnerRect(drawRect);
            base.DrawDisabled(g, innerRect, txt, suffix, maxSuffix);
        }

        public void DrawWithoutBg(UniGraphics g, Rectangle drawRect, string txt)
        {
            myBorder.Draw(g, drawRect);
            Rectangle innerRect = myBorder.GetInnerRect(drawRect);
            // This follows the same border-then-inner-rectangle sequence, but draws the text with
            // DrawText instead of the inherited Draw.
            DrawText(g, innerRect, txt);
        }

        public void DrawWithoutBg(UniGraphics g, Rectangle drawRect, string txt, string suffix, string maxSuffix)
        {
            myBorder.Draw(g, drawRect);
            Rectangle innerRect = myBorder.GetInnerRect(drawRect);
            DrawText(g, innerRect, txt, suffix, maxSuffix);
        }

        public void DrawWithTransparentBg(UniGraphics g, Rectangle drawRect, string txt)
        {
            myBorder.Draw(g, drawRect);
            Rectangle innerRect = myBorder.GetInnerRect(drawRect);

            // Order matters: first the border, then the background on the inner rectangle, then
            // the text, so each layer lands on top of the one before.
            DrawTransparentBackground(g, innerRect);
            DrawText(g, innerRect, txt);
        }

        public void DrawWithTransparentBg(UniGraphics g, Rectangle drawRect, string txt, string suffix, string maxSuffix)
        {
            myBorder.Draw(g, drawRect);
            Rectangle innerRect = myBorder.GetInnerRect(drawRect);

            DrawTransparentBackground(g, innerRect);
            DrawText(g, innerRect, txt, suffix, maxSuffix);
        }

        public void DrawSimpleBorder(UniGraphics g, Rectangle drawRect, UniPen pen)
        {
            // This ignores the kit's own border and outlines drawRect with the given pen.
            LineDrawHelper.drawInnerRect(g, pen, drawRect);
        }

        public override Size Measure(UniGraphics g, string txt)
        {
            Size innerSize = base.Measure(g, txt);
            // The text size is treated as an inner rectangle at the origin and grown by the
            // border, and only the resulting size is kept. For example, text measuring 50x14 with
            // a header border gives 52x18.
            Rectangle r = new Rectangle(new Point(0, 0), innerSize);
            Rectangle rr = myBorder.GetOuterRect(r);
            return new Size(rr.Width, rr.Height);
        }

        public override Size Measure(UniGraphics g, string txt, string maxSuffix)
        {
            Size innerSize = base.Measure(g, txt, maxSuffix);
            Rectangle r = new Rectangle(new Point(0, 0), innerSize);
            Rectangle rr = myBorder.GetOuterRect(r);
            return new Size(rr.Width, rr.Height);
        }

        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------

        private Size BorderTotalSize
        {
            get
            {
                // The border's total thickness is found by shrinking a 100x100 rectangle and
                // subtracting the result. This assumes insets that do not depend on rectangle
                // size, which holds for the 3D, gradient and header kits. For the default gradient
                // border, the result is 2 wide and 5 high.
                Size totalSize = new Size(100, 100);
                Rectangle bigRect = new Rectangle(0, 0, totalSize.Width, totalSize.Height);
                Rectangle innerRect = myBorder.GetInnerRect(bigRect);
                return new Size(bigRect.Width - innerRect.Width, bigRect.Height - innerRect.Height);
            }
        }

        public override float CalcFitWidthFontResizeRatio(UniGraphics g, string txt, int width)
        {
            Size borderSize = BorderTotalSize;
            // The border's width is taken off before the base class fits the text. For example,
            // 120 pixels with a header border leaves 118.
            int innerWidth = width - borderSize.Width;

            return base.CalcFitWidthFontResizeRatio(g, txt, innerWidth);
        }

        public override float CalcFitWidthFontResizeRatio(UniGraphics g, string txt, string maxSuffix, int width)
        {
            Size borderSize = BorderTotalSize;
            int innerWidth = width - borderSize.Width;

            return base.CalcFitWidthFontResizeRatio(g, txt, maxSuffix, innerWidth);
        }

        public override float CalcFitHeightFontResizeRatio(UniGraphics g, int height)
        {
            Size borderSize = BorderTotalSize;
            // Height is reduced the same way: 30 pixels with the default gradient border leaves
            // 25.
            int innerHeight = height - borderSize.Height;

            return base.CalcFitHeightFontResizeRatio(g, innerHeight);
        }

        public override float CalcFitFontResizeRatio(UniGraphics g, string txt, Size size)
        {
            Size borderSize = BorderTotalSize;
            // Both dimensions are reduced by the border before fitting, so the fit is computed for
            // the inner rectangle.
            Size innerSize = new Size(size.Width - borderSize.Width, size.Height - borderSize.Height);

            return base.CalcFitFontResizeRatio(g, txt, innerSize);
        }

        public override float CalcFitFontResizeRatio(UniGraphics g, string txt, string maxSuffix, Size size)
        {
            Size borderSize = BorderTotalSize;
            Size innerSize = new Size(size.Width - borderSize.Width, size.Height - borderSize.Height);

            return base.CalcFitFontResizeRatio(g, txt, maxSuffix, innerSize);
        }
        //------------------------------------------------------------------------------
        public void OverrideBy(CellKit otherKit)
        {
            // A null kit leaves this one unchanged.
            if (otherKit == null)
            {
                return;
            }

            base.OverrideBy(otherKit);

            // A source without a border keeps the current border. Otherwise the setter stores a
            // clone of the source's border and disposes the old one.
            if (otherKit.Border != null)
            {
                Border = otherKit.Border;
            }
        }

        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------
        //------------------------------------------------------------------------------
        public override void Clear()
        {
            base.Clear();
            // Going through the setter disposes the current border, so the kit needs a new Border
            // before it can draw or measure.
            Border = null;
        }

        public static CellKit CreateDefaultCellKit()
        {
            TextKit textKit = TextKit.CreateDefaultTextKit();
            IBorderKit borderKit = new BorderKitNone();

            CellKit cellKit = new CellKit(textKit, borderKit);

            // Both temporaries are disposed once the cell is built. Disposing the border is fine
            // because the constructor kept a clone.
            textKit.Dispose();
            borderKit.Dispose();

            return cellKit;
        }

        public static CellKit CreateHeaderCellKit(bool isSelected)
        {
            TextKit textKit = TextKit.CreateHeaderTextKit();
            // The selection flag is fixed in the header border at creation and carried over into
            // the cell's clone.
            IBorderKit borderKit = new BorderKitHeader(isSelected);

            CellKit cellKit = new CellKit(textKit, borderKit);

            textKit.Dispose();
            borderKit.Dispose();

            return cellKit;
        }
        //------------------------------------------------------------------------------
    }
}
