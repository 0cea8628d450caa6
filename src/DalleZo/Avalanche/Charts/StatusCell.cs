/*
 * A header cell that shows a small centered square whose color follows a status source: orange
 * while downloading and red for any other status that is not Ok. It subscribes to the source's
 * change event on construction, unsubscribes on disposal and caches the status last seen. While
 * the status is Ok the cell asks for zero size and draws only the common background, so moving
 * into or out of Ok changes the layout, while a change between two non-Ok states needs only a
 * repaint.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using System.Diagnostics.CodeAnalysis;

namespace DalleZo.Avalanche.Charts {
    /// <summary>
    /// Shows the current download and error status of a <see cref="Symbol"/>: an orange square while downloading, a red square on an error.
    /// </summary>
    public class StatusCell : HeaderCellWithAssociatedVisualObject {
        private const float myXMargin=1;
        private const float myYMargin=0.5f;

        StatusCode myLastKnownStatus;

        StatusSource myStatusSource;
        private readonly FontFunction myFontFunction;

        public StatusCell(ComponentHost host,StatusSource statusSource, GetBackgroundPainterFunction backgroundPainter, GetVisualObjectFunction GetVisualObjectFunction,FontFunction fontFunction) : base(host, GetVisualObjectFunction,backgroundPainter){
            Param.NotNull(host,statusSource,backgroundPainter,GetVisualObjectFunction,fontFunction);
            myStatusSource=statusSource;
            myLastKnownStatus=statusSource.StatusCode;
            myFontFunction=fontFunction;

            myStatusSource.StatusChangedEvent+=OnStatusChanged;
        }

        public override Size GetPreferredSize(Graphics g,RenderingContext c) {
            if (myLastKnownStatus==StatusCode.Ok) {
                return (new Size(0,0));
            }
            SizeF textSize=g.MeasureString("H",myFontFunction());
            // A square cell: its height is that of a letter in the current font, and its width is
            // that height plus margins scaled by DPI.
            return (new SizeF(textSize.Height+(g.DpiX*myXMargin*2)/96,textSize.Height).ToSize());
        }

        public override void Render(Graphics g,RenderingContext context) {
            base.Render(g,context);  // Paint background and other common features

            if (myLastKnownStatus==StatusCode.Ok) {
                return;
            }

            Size clientSize=context.GetClientSize(this);

            // The marker is half the font's line height, so a height of 16 gives 8.
            int size=(int)(g.MeasureString("H",myFontFunction()).Height/2);

            int left=(clientSize.Width-size)/2;
            int top=(clientSize.Height-size)/2;

            using (Brush b=new SolidBrush(myLastKnownStatus==StatusCode.Downloading ? Color.Orange : Color.Red)) {
                // A cell 20 wide with size 8 gives left 6 and width 8; at 21 wide, left is still 6
                // and the width becomes 9, so an odd leftover makes the square one pixel wider.
                g.FillRectangle(b,left,top,clientSize.Width-left*2,clientSize.Height-top*2);
            }
        }

        public override void OnDisposed() {
            myStatusSource.StatusChangedEvent-=OnStatusChanged;
            base.OnDisposed();
        }

        public void OnStatusChanged(StatusSource s) {
            OnStatusChangedLater();
        }
        private void OnStatusChangedLater() {
            // The status is re-read from the source rather than taken from the event argument; a
            // repeated identical status does nothing.
            StatusCode lastStatus=myLastKnownStatus;
            myLastKnownStatus=myStatusSource.StatusCode;
            if (lastStatus==myLastKnownStatus) {
                return;
            }
            if ((lastStatus==StatusCode.Ok)!=(myLastKnownStatus==StatusCode.Ok)) {
                InvalidateLayout();
            } else {
                Invalidate();
            }
        }
    }
}
