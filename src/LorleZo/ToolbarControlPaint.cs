/*
 * Static helpers that measure and paint a toolbar button: an optional image, optional text and an
 * optional drop-down arrow, laid out left to right. Colors come from a DrawStateColorSet indexed
 * by EDrawState. MeasureButton adds the parts' widths and takes the largest height.
 * GetButtonRectangles splits a given rectangle among the parts and gives any leftover or shortfall
 * to the text. DrawButton paints the background, then the parts, then the border. Missing parts
 * measure as Size.Empty, so they add nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorleZo
{
    internal class ToolbarControlPaint
    {
        /// <summary>
        /// Added on both sides in MeasureImage: a 16 x 16 image measures 22 x 20.
        /// </summary>
        private const int IMAGE_HORIZONTAL_MARGIN = 3;
        private const int IMAGE_VERTICAL_MARGIN = 2;
        /// <summary>
        /// Shared by MeasureDropDownArrow and the centering in DrawDropDownArrow, so the measured
        /// and drawn arrow agree.
        /// </summary>
        private const int DROPDOWN_ARROW_WIDTH = 14;

        public static void DrawBackground(Graphics g, Rectangle r, EDrawState drawState, DrawStateColorSet colorSet)
        {
            Color color = colorSet.Background[drawState];
            Brush brush = new SolidBrush(color);
            g.FillRectangle(brush, r);
            brush.Dispose();
        }

        public static void DrawBorder(Graphics g, Rectangle r, EDrawState drawState, DrawStateColorSet colorSet)
        {
            Color color = colorSet.Border[drawState];
            Pen pen = new Pen(color);
            // GDI+ outlines cover width + 1 pixels, so 1 is subtracted to keep the border inside
            // r.
            g.DrawRectangle(pen, r.Left, r.Top, r.Width - 1, r.Height - 1);
            pen.Dispose();
        }

        public static Size MeasureImage(WrappedImage image)
        {
            if(image == null)
            { return Size.Empty; }

            int w = image.Width + IMAGE_HORIZONTAL_MARGIN * 2;
            int h = image.Height + IMAGE_VERTICAL_MARGIN * 2;
            return new Size(w, h);
        }

        /// <summary>
        /// Centers the image in r; the Max with 0 means an image larger than r starts at r's
        /// corner. With r 22 wide and a 16-wide image, w = 6 and x = r.X + 3.
        /// </summary>
        public static void DrawImage(Graphics g, Rectangle r, WrappedImage image, EDrawState drawState, bool keepImagePosition, DrawStateColorSet colorSet)
        {
            int w = Math.Max(r.Width - image.Width, 0);
            int h = Math.Max(r.Height - image.Height, 0);
            int wHalf = w / 2;
            int hHalf = h / 2;
            int x = r.X + wHalf;
            int y = r.Y + hHalf;
            // In the Pressed and Hot states a disabled-style copy is drawn in the state's
            // background color before the image itself. Without keepImagePosition the copy moves
            // one pixel down-right and the image one pixel up-left, 2 pixels apart.
            if (drawState == EDrawState.Pressed)
            {
                if (keepImagePosition)
                {
                    ControlPaint.DrawImageDisabled(g, image.GetImageRef(), x, y, colorSet.Background.Pressed);
                    g.DrawImage(image.GetImageRef(), x, y);
                }
                else
                {
                    ControlPaint.DrawImageDisabled(g, image.GetImageRef(), x + 1, y + 1, colorSet.Background.Pressed);
                    g.DrawImage(image.GetImageRef(), x - 1, y - 1);
                }
            }
            else if (drawState == EDrawState.Hot)
            {
                if (keepImagePosition)
                {
                    ControlPaint.DrawImageDisabled(g, image.GetImageRef(), x, y, colorSet.Background.Hot);
                    g.DrawImage(image.GetImageRef(), x, y);
                }
                else
                {
                    ControlPaint.DrawImageDisabled(g, image.GetImageRef(), x + 1, y + 1, colorSet.Background.Hot);
                    g.DrawImage(image.GetImageRef(), x - 1, y - 1);
                }
            }
            else if (drawState == EDrawState.Disabled)
            {
                // Disabled draws only the disabled-style rendering, with no normal image on top.
                ControlPaint.DrawImageDisabled(g, image.GetImageRef(), x, y, colorSet.Background.Disabled);
            }
            else if (drawState == EDrawState.Checked)
            {
                ControlPaint.DrawImageDisabled(g, image.GetImageRef(), x, y, colorSet.Background.Checked);
                g.DrawImage(image.GetImageRef(), x, y);
            }
            else
            {
                g.DrawImage(image.GetImageRef(), x, y);
            }
        }

        public static Size MeasureText(Graphics g, string text, Font font)
        {
            // Null or empty text measures as Size.Empty; other text is rounded up to whole pixels.
            if (text == null || text.Length == 0)
            { return Size.Empty; }

            SizeF sf = g.MeasureString(text, font);
            return new Size((int)Math.Ceiling(sf.Width), (int)Math.Ceiling(sf.Height));
        }

        /// <summary>
        /// Centers the text the same way as DrawImage but in floating point, so half-pixel offsets
        /// are kept.
        /// </summary>
        public static void DrawText(Graphics g, Rectangle r, string text, Font font, EDrawState drawState, DrawStateColorSet colorSet)
        {
            SizeF sf = g.MeasureString(text, font);
            float w = Math.Max(r.Width - sf.Width, 0);
            float h = Math.Max(r.Height - sf.Height, 0);
            float wHalf = w / 2f;
            float hHalf = h / 2f;
            float x = r.X + wHalf;
            float y = r.Y + hHalf;
            RectangleF rf = new RectangleF(x, y, sf.Width, sf.Height);
            StringFormat sff = new StringFormat();
            {
                if (drawState == EDrawState.Disabled)
                {
                    ControlPaint.DrawStringDisabled(g, text, font, colorSet.Text.Disabled, rf, sff);
                }
                else
                {
                    Brush brush = new SolidBrush(colorSet.Text[drawState]);
                    g.DrawString(text, font, brush, rf, sff);
                    brush.Dispose();
                }
            }
        }

        public static Size MeasureDropDownArrow(Graphics g, bool isDropDown)
        {
            if(isDropDown == false)
            { return Size.Empty; }

            // Only the width matters for layout; the height of 4 merely takes part in the maximum
            // in MeasureButton.
            return new Size(DROPDOWN_ARROW_WIDTH, 4);
        }

        public static void DrawDropDownArrow(Graphics g, Rectangle r, EDrawState drawState, DrawStateColorSet colorSet)
        {
            bool enabled = (drawState != EDrawState.Disabled);
            Point[] p = new Point[3];

            // Centers the 14-wide arrow area: with r 20 wide, x = r.Left + (20 - 14 + 1) / 2 =
            // r.Left + 3. The triangle's corners sit at offsets 4 and 9 across and 3 down, making
            // it point downward.
            int x = r.Left + (r.Width - DROPDOWN_ARROW_WIDTH + 1) / 2;
            int y = r.Top + r.Height / 2 - 1;
            p[0] = new Point(x + 4, y);
            p[1] = new Point(x + 9, y);
            p[2] = new Point(x + 6, y + 3);
            Brush b = enabled ? Brushes.Black : Brushes.Gray;
            g.FillPolygon(b, p);

            // States other than Normal and Disabled also draw a vertical line at the arrow's left
            // edge in that state's border color.
            if (drawState == EDrawState.Disabled || drawState == EDrawState.Normal)
            {
                return;
            }

            Pen pen = new Pen(colorSet.Border[drawState]);
            g.DrawLine(pen, r.Left, r.Top, r.Left, r.Bottom);
            pen.Dispose();
        }

        /// <summary>
        /// Example: image 16 x 16 gives 22 x 20; text 40 x 13 adds 40 plus a 4-pixel gap; the arrow
        /// adds 14. The total is 80 wide, and the height is the largest of 20, 13 and 4, which is
        /// 20.
        /// </summary>
        public static Size MeasureButton(Graphics g, WrappedImage image, string text, Font font, bool isDropDown)
        {
            Size s = new Size(0, 0);

            Size si = MeasureImage(image);
            s.Width += si.Width;
            if (si.Height > s.Height)
            { s.Height = si.Height; }

            Size st = MeasureText(g, text, font);
            s.Width += st.Width;
            if (st.Height > s.Height)
            { s.Height = st.Height; }
            if (st.Width > 0)
            { s.Width += 4; }

            Size sa = MeasureDropDownArrow(g, isDropDown);
            s.Width += sa.Width;
            if (sa.Height > s.Height)
            { s.Height = sa.Height; }

            return s;
        }

        public static void GetButtonRectangles(Graphics g, WrappedImage image, string text, Font font, bool isDropDown, bool isIconCentered, Rectangle inRect, out Rectangle imageRect, out Rectangle textRect, out Rectangle arrowRect)
        {
            int height = inRect.Height;
            int wIcon = MeasureImage(image).Width;

            int wText, wExcess;
            Size st = MeasureText(g, text, font);
            wText = st.Width;

            int wArrow = MeasureDropDownArrow(g, isDropDown).Width;

            // An image with no text and no arrow takes the whole rectangle, so it is centered in
            // the button.
            if (wText == 0 && wArrow == 0 && wIcon > 0)
            {
                imageRect = inRect;
                textRect = Rectangle.Empty;
                arrowRect = Rectangle.Empty;
                return;
            }

            // The excess may be negative, which narrows the text. The 4-pixel gap from
            // MeasureButton is not part of wTotal. With inRect 80 wide, icon 22, text 40 and arrow
            // 14, the excess is 4 and the text gets 44; the image spans 0 to 22, the text 22 to
            // 66, and the arrow 66 to 80.
            int wTotal = wIcon + wText + wArrow;
            wExcess = inRect.Width - wTotal;
            if (wExcess != 0)
            {
                wText += wExcess;
            }

            int x = inRect.X;
            int y = inRect.Y;

            imageRect = new Rectangle(x, y, wIcon, height);
            x += wIcon;
            textRect = new Rectangle(x, y, wText, height);
            x += wText;
            arrowRect = new Rectangle(x, y, wArrow, height);
        }

        public static void DrawButton(Graphics g, WrappedImage image, string text, Font font, bool isDropDown, bool isIconCentered,
                                      Rectangle inRect, EDrawState drawState, bool keepImagePosition, DrawStateColorSet colorSet)
        {
            // The background is painted first and the border last, so the parts are drawn over the
            // fill and under the outline.
            DrawBackground(g, inRect, drawState, colorSet);

            Rectangle imageRect, textRect, arrowRect;
            GetButtonRectangles(g, image, text, font, isDropDown, isIconCentered, 
                                inRect, out imageRect, out textRect, out arrowRect);

            if (image != null)
            {
                DrawImage(g, imageRect, image, drawState, keepImagePosition, colorSet);
            }
            // Only null text skips drawing; empty text is still passed to DrawText.
            if (text != null)
            {
                DrawText(g, textRect, text, font, drawState, colorSet);
            }
            if (isDropDown)
            {
                DrawDropDownArrow(g, arrowRect, drawState, colorSet);
            }

            DrawBorder(g, inRect, drawState, colorSet);
        }
    }
}
