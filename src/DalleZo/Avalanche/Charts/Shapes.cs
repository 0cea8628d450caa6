/*
 * Static helpers that draw a filled, outlined box with an offset shadow, optionally with text
 * inside. The shadow outline is drawn first and the box filled over it, so only its offset edge
 * stays visible; the text overloads draw the box and then the string on top.
 */
using System.Drawing.Drawing2D;

namespace DalleZo.Avalanche.Charts {
    using System.Drawing;

    public class Shapes {

        /// <summary>
        /// Inset of the text rectangle from the box; at 0 the text uses the whole box.
        /// </summary>
        private static float ourTextOffset = 0.0f;

        public Shapes() {
        }

        public static void DrawRectangle(Graphics g, float left, float top, float width, float height, Color background, Color foreground, ShadowLocation shadow) {

            float shadowTop = 0;
            float shadowLeft = 0;
            float shadowHeight = 0;
            float shadowWidth = 0;
            
            // The shadow rectangle is one pixel smaller than the box and shifted +2 or -1 on each
            // axis. For left 10, top 20 and 50 by 30 with BottomLeft it is (12, 22) and 49 by 29,
            // so its right edge at 61 and bottom at 51 stick out one pixel past the box edges at
            // 60 and 50. Any other enum value leaves all four at zero.
            switch(shadow) {
                case ShadowLocation.BottomLeft:
                    shadowLeft = left + 2;
                    shadowTop = top + 2;
                    shadowWidth = width - 1;
                    shadowHeight = height - 1;
                    break;
                case ShadowLocation.BottomRight:
                    shadowLeft = left - 1;
                    shadowTop = top + 2;
                    shadowWidth = width - 1;
                    shadowHeight = height - 1;
                    break;
                case ShadowLocation.TopLeft:
                    shadowLeft = left + 2;
                    shadowTop = top - 1;
                    shadowWidth = width - 1;
                    shadowHeight = height - 1;
                    break;
                case ShadowLocation.TopRight:
                    shadowLeft = left - 1;
                    shadowTop = top - 1;
                    shadowWidth = width - 1;
                    shadowHeight = height - 1;
                    break;
            }

            Brush backBrush = null;
            Pen penfg = null;
            try {
                backBrush = new SolidBrush(background);
                penfg = new Pen(foreground);
                g.DrawRectangle(penfg, shadowLeft, shadowTop, shadowWidth, shadowHeight);
                // Fill and outline come after the shadow, so they cover all of it except the
                // offset strip.
                g.FillRectangle(backBrush, left, top, width, height);
                g.DrawRectangle(penfg, left, top, width, height);
            }
            finally {
                backBrush.Dispose();
                penfg.Dispose();
            }

        }

        /// <summary>
        /// Uses the system window colours and a BottomLeft shadow.
        /// </summary>
        public static void DrawRectangle(Graphics g, int left, int top, int width, int height) {
            DrawRectangle(g, left, top, width, height, SystemColors.Window, SystemColors.WindowText, ShadowLocation.BottomLeft);
        }

        /// <summary>
        /// The box is sized exactly to the measured text, and the text is aligned to the near edge.
        /// </summary>
        public static void DrawRectangleWithText(Graphics g, int left, int top, string text, Color background, Color foreground, Font font, ShadowLocation shadow) {
            SizeF textSize = g.MeasureString(text, font);
            float width = textSize.Width;
            float height = textSize.Height;
            DrawRectangleWithText(g, left, top, width, height, text, StringAlignment.Near, background, foreground, font, shadow);
        }

        public static void DrawRectangleWithText(Graphics g, float left, float top, float width, float height, string text, StringAlignment textAlign, Color background, Color foreground, Font font, ShadowLocation shadow) {
            DrawRectangle(g, left, top, width, height, background, foreground, shadow);
            using (StringFormat drawFormat = new StringFormat(StringFormatFlags.NoFontFallback)) {
                drawFormat.Alignment = textAlign;
                RectangleF textRect = new RectangleF(left + ourTextOffset, top + ourTextOffset, width - ourTextOffset, height - ourTextOffset);
                using (Brush foregroundBrush = new SolidBrush(foreground)) {
                    g.DrawString(text, font, foregroundBrush, textRect, drawFormat);
                }
            }
        }

    }

}
