/*
 * Paints a flat-style button in two visual styles: one fills a plain background and shows a 3D
 * border only on hover, with an optional image and hover shadow, and the other draws a standard
 * system button with no image. Both draw a small down arrow near the right edge for drop-down
 * styles, center the text in the space left between any image and the arrow section, and draw a
 * focus rectangle inside the edge.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace DalleZo.Utility.Controls
{
    public class SuperFlatButtonFlatLookAndFeel : SuperFlatButtonLookAndFeel
    {
        /// <summary>
        /// Width reserved at the right for the arrow; it is subtracted when centering text and
        /// positions the separator line.
        /// </summary>
        const int DOWN_ARROW_SECTION_WIDTH = 13;
        public void PaintButton(Graphics g, bool isMouseOver, bool isMouseDown, bool enabled, bool focused,
                                 Font font, string text, Image image, Rectangle rect, DropDownStyle dropDownStyle, MouseDownPosition mouseDownPosition)
        {
            // BACKGROUND
            g.FillRectangle(SystemBrushes.Control, 0, 0, rect.Width, rect.Height);

            // DRAW BORDER WHEN MOUSE IS OVER
            if (enabled)
            {
                // The border appears only when the control is enabled and hovered, sunken while
                // pressed and raised otherwise.
                if (isMouseOver)
                {
                    if (isMouseDown)
                    {
                        ControlPaint.DrawBorder3D(g, rect, Border3DStyle.SunkenInner);
                    }
                    else
                    {
                        ControlPaint.DrawBorder3D(g, rect, Border3DStyle.RaisedInner);
                    }
                }
            }
            int leftContentPosition = 0;
            // IMAGE
            if (image != null)
            {
                Size imageSize = image.Size;
                // imageTop is used both as the vertical centering offset and as the left inset,
                // for example height 24 and a 16-pixel image give (24-16-2)/2 = 3.
                int imageTop = (rect.Height - imageSize.Height - 2) / 2;
                if (enabled)
                {
                    // Hovered but not pressed, a shadow is drawn 2 pixels down and right with the
                    // image at the base offset, so it looks lifted; pressed or idle, the image
                    // sits 1 pixel in.
                    if (isMouseOver && !isMouseDown)
                    {
                        DrawShadow(g, image, imageTop + 2, imageTop + 2);
                        g.DrawImage(image, imageTop, imageTop);
                    }
                    else
                    {
                        g.DrawImage(image, imageTop + 1, imageTop + 1);
                    }
                }
                else
                {
                    ControlPaint.DrawImageDisabled(g, image, imageTop + 1, imageTop + 1, SystemColors.Control);
                }
                // Text starts after the image plus a gap, for example 16 + 3 + 2 = 21 pixels.
                leftContentPosition += imageSize.Width + imageTop + 2;
            }
            // DOWN ARROW
            int downArrowSectionWidth = 0;
            if (dropDownStyle == DropDownStyle.Composite || dropDownStyle == DropDownStyle.Separate)
            {
                // The arrow is centered 7 pixels in from the right edge and at half the height.
                int cx = rect.Width - 7;
                int cy = rect.Height / 2;
                // Disabled uses gray; pressed on the arrow part, or pressed anywhere for
                // Composite, uses the highlight text pen; otherwise the normal text pen.
                Pen p = (enabled) ? (isMouseDown && (mouseDownPosition == MouseDownPosition.DownArrow || dropDownStyle == DropDownStyle.Composite)) ? SystemPens.HighlightText : SystemPens.ControlText : SystemPens.GrayText;
                // Three short horizontal runs 5, 3 and 1 pixels wide, stacked downward, form a
                // small downward-pointing triangle.
                g.DrawLine(p, cx - 2, cy - 1, cx + 2, cy - 1);
                g.DrawLine(p, cx - 1, cy, cx + 1, cy);
                g.DrawLine(p, cx, cy + 1, cx, cy);
                downArrowSectionWidth = DOWN_ARROW_SECTION_WIDTH;
                if (dropDownStyle == DropDownStyle.Separate)
                {
                    if (isMouseOver && enabled)
                    {
                        // A dark and a light line side by side at width minus 14 form an etched
                        // divider from y 2 to height minus 3, shown only on hover for Separate.
                        int left = rect.Width - downArrowSectionWidth - 1;

                        g.DrawLine(SystemPens.ControlDark, left, 2, left, rect.Height - 3);
                        g.DrawLine(SystemPens.ControlLight, left + 1, 2, left + 1, rect.Height - 3);
                    }
                }
            }
            // TEXT
            Font contentFont = font;
            SizeF textSize = g.MeasureString(text, contentFont);
            if (enabled)
            {
                // x is the left content start plus half the free width, for example width 100,
                // start 21, text 40 and arrow 13 give 21 + (100-21-40-13)/2 = 34.
                g.DrawString(text, contentFont, SystemBrushes.ControlText, leftContentPosition + (rect.Width - leftContentPosition - textSize.Width - downArrowSectionWidth) / 2F, (rect.Height - textSize.Height) / 2F);
            }
            else
            {
                // The disabled text uses the same centered position, boxed to the measured text
                // size.
                ControlPaint.DrawStringDisabled(g, text, contentFont, SystemColors.Control, new RectangleF(leftContentPosition + (rect.Width - leftContentPosition - textSize.Width - downArrowSectionWidth) / 2F, (rect.Height - textSize.Height) / 2F, textSize.Width, textSize.Height), StringFormat.GenericTypographic);
            }
            // FOCUS
            if (focused)
            {
                Rectangle rectFocus = rect;
                // The focus rectangle is inset 2 pixels so it stays inside the hover border.
                rectFocus.Inflate(-2, -2);
                ControlPaint.DrawFocusRectangle(g, rectFocus);
            }
        }

        #region DrawShadow
        /// <summary>
        /// Zeroing the red, green and blue scales and multiplying alpha by 0.25 draws the image's
        /// shape in black at quarter opacity.
        /// </summary>
        private static void DrawShadow(Graphics g, Image iconImage, int left, int top)
        {
            ImageAttributes ia = new ImageAttributes();
            ColorMatrix colorMatrix = new ColorMatrix();
            colorMatrix.Matrix00 = 0.0F;
            colorMatrix.Matrix11 = 0.0F;
            colorMatrix.Matrix22 = 0.0F;
            colorMatrix.Matrix33 = 0.25F;
            ia.SetColorMatrix(colorMatrix);
            g.DrawImage(iconImage, new Rectangle(left, top, iconImage.Width, iconImage.Height), 0, 0, iconImage.Width, iconImage.Height, GraphicsUnit.Pixel, ia);
        }
        #endregion
    }

    public class SuperFlatButtonClassicLookAndFeel : SuperFlatButtonLookAndFeel
    {
        const int DOWN_ARROW_SECTION_WIDTH = 13;
        public void PaintButton(Graphics g, bool isMouseOver, bool isMouseDown, bool enabled, bool focused,
                                 Font font, string text, Image image, Rectangle rect, DropDownStyle dropDownStyle, MouseDownPosition mouseDownPosition)
        {
            // BACKGROUND
            ControlPaint.DrawButton(g, rect, (enabled ? (isMouseDown ? ButtonState.Pushed : 0) : ButtonState.Inactive));
            // No image is painted in this style, so text centering starts from the left edge.
            int leftContentPosition = 0;
            // DOWN ARROW
            int downArrowSectionWidth = 0;
            if (dropDownStyle == DropDownStyle.Composite || dropDownStyle == DropDownStyle.Separate)
            {
                int cx = rect.Width - 7;
                int cy = rect.Height / 2;
                Pen p = (enabled) ? (isMouseDown && (mouseDownPosition == MouseDownPosition.DownArrow || dropDownStyle == DropDownStyle.Composite)) ? SystemPens.HighlightText : SystemPens.ControlText : SystemPens.GrayText;
                g.DrawLine(p, cx - 2, cy - 1, cx + 2, cy - 1);
                g.DrawLine(p, cx - 1, cy, cx + 1, cy);
                g.DrawLine(p, cx, cy + 1, cx, cy);
                downArrowSectionWidth = DOWN_ARROW_SECTION_WIDTH;
                if (dropDownStyle == DropDownStyle.Separate)
                {
                    // Unlike the flat style, the divider for Separate is drawn in every state, not
                    // only on hover.
                    int left = rect.Width - downArrowSectionWidth - 1;

                    g.DrawLine(SystemPens.ControlDark, left, 2, left, rect.Height - 3);
                    g.DrawLine(SystemPens.ControlLight, left + 1, 2, left + 1, rect.Height - 3);
                }
            }
            // TEXT
            Font contentFont = font;
            SizeF textSize = g.MeasureString(text, contentFont);
            if (enabled)
            {
                g.DrawString(text, contentFont, SystemBrushes.ControlText, leftContentPosition + (rect.Width - leftContentPosition - textSize.Width - downArrowSectionWidth) / 2F, (rect.Height - textSize.Height) / 2F);
            }
            else
            {
                ControlPaint.DrawStringDisabled(g, text, contentFont, SystemColors.Control, new RectangleF(leftContentPosition + (rect.Width - leftContentPosition - textSize.Width - downArrowSectionWidth) / 2F, (rect.Height - textSize.Height) / 2F, textSize.Width, textSize.Height), StringFormat.GenericTypographic);
            }
            // FOCUS
            if (focused)
            {
                Rectangle rectFocus = rect;
                // Inset by 3 rather than the flat style's 2.
                rectFocus.Inflate(-3, -3);
                ControlPaint.DrawFocusRectangle(g, rectFocus);
            }
        }
    }
}
