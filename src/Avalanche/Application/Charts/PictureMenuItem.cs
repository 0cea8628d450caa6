/*
 * Draws a menu item that shows a line of centered text above a picture framed by a box, with the
 * picture centered in the item. Measuring sizes the item from the bitmap and the height of the
 * letter "H", and drawing uses the same layout: a text row at the top, then the bitmap two pixels
 * lower inside a box. Cloning goes through a private constructor and shares the same Bitmap object
 * with the original.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Windows.Forms.Utility;

namespace Avalanche.Application.Charts {

    public class PictureMenuItem : MenuItem {
        private Bitmap myBitmap;

        public PictureMenuItem(string text, Bitmap bitmap, EventHandler handler) {
            OwnerDraw = true;
            Text = text;
            myBitmap = bitmap;
            Click += handler;
        }

        private PictureMenuItem() {
        }

        public override MenuItem CloneMenu() {
            PictureMenuItem result = new PictureMenuItem();
            // The base CloneMenu copies the ordinary menu item state; the bitmap reference has to
            // be copied by hand.
            result.CloneMenu(this);
            result.myBitmap = myBitmap;
            return result;
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e) {

            Size itemSize = e.Graphics.MeasureString ("H", MenuFont.Instance).ToSize ();
            // For a 64x48 bitmap and an "H" of 10x13, height is 48+13+12=73 and width is
            // 64-10+6=60.
            e.ItemHeight = myBitmap.Height + itemSize.Height + 12; 

            e.ItemWidth = myBitmap.Width - itemSize.Width + 6;
                // don't know entirely why the 'minus itemSize.Width' but it looks better.
            base.OnMeasureItem (e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e) {

            try {
                // Errors from the base drawing are discarded so the custom drawing below still
                // runs.
                base.OnDrawItem (e);
            } catch (Exception) {
            }

            try {

                // Only unselected items get their background filled; selected ones get the
                // translucent overlay further down.
                if ((e.State & DrawItemState.Selected) == 0) {

                    using (Brush background = new SolidBrush (e.BackColor)) {
                        e.Graphics.FillRectangle (background, e.Bounds.Left, e.Bounds.Top, e.Bounds.Width + 1, e.Bounds.Height + 1);
                    }

                }

                // Text row height; the picture and its box start below it.
                int itemHeight = e.Graphics.MeasureString ("H", e.Font).ToSize ().Height;

                // Draw a picture.
                e.Graphics.DrawImage (
                    myBitmap,
                    new Rectangle (e.Bounds.Left + (e.Bounds.Width - myBitmap.Width) / 2, e.Bounds.Top + itemHeight + 2, myBitmap.Width, myBitmap.Height));

                // Draw a box.
                e.Graphics.DrawRectangle (
                    SystemPens.WindowText, new Rectangle (e.Bounds.Left + (e.Bounds.Width - myBitmap.Width) / 2 - 2, e.Bounds.Top + itemHeight, myBitmap.Width + 4, myBitmap.Height + 4));

                // Draw the item's text.
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) {
                    Rectangle bounds = e.Bounds;
                    // The overlay, drawn at alpha 64 of the back colour, stops six pixels above
                    // the bottom edge.
                    Rectangle highlight = new Rectangle (bounds.Left, e.Bounds.Top, e.Bounds.Width, e.Bounds.Height - 6);
                    using (Brush brush = new SolidBrush (Color.FromArgb (64, e.BackColor)))
                        e.Graphics.FillRectangle (brush, highlight);
                    using (Pen pen = new Pen (e.BackColor))
                        e.Graphics.DrawRectangle (pen, highlight.Left, highlight.Top, highlight.Width - 1, highlight.Height - 1);
                }

                Rectangle textRect = e.Bounds;
                // The text is confined to the bitmap's width and centered over it; longer text is
                // cut with an ellipsis. With a bounds width of 100 and a 64-wide bitmap, the left
                // edge is 18.
                Rectangle itemRect = new Rectangle (textRect.Left + (e.Bounds.Width - myBitmap.Width) / 2, e.Bounds.Top, myBitmap.Width, itemHeight);
                StringFormat stringFormat = new StringFormat ();
                stringFormat.Trimming = StringTrimming.EllipsisCharacter;
                stringFormat.Alignment = StringAlignment.Center;
                using (Brush brush = new SolidBrush (e.ForeColor))
                    e.Graphics.DrawString (Text, e.Font, brush, itemRect, stringFormat);
            } catch (Exception) {
            }
        }
    }
}
