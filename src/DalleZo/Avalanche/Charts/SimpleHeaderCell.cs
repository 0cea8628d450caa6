/*
 * A header cell that draws one line of text whose content, color and font come from delegates
 * queried at each measure and paint. Its preferred width is the measured text plus a one-unit
 * margin on each side, scaled from 96 DPI. Change notifications are deferred through a
 * message-queue poster; when the deferred call runs, the cell repaints only if the text or color
 * differs from what was last drawn, and asks the header to lay out again when the text length
 * changes.
 */
using System.Drawing;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts {
	/// <summary>
	/// 	<see cref="HeaderCell"/> with its background based on a <see cref="VisualObject"/>s <see cref="LayerGroup.BackgroundPainter"/>
	/// </summary>
    public class SimpleHeaderCell : HeaderCellWithAssociatedVisualObject {
        public SimpleHeaderCell(ComponentHost host,StringFunction textFunction,ColorFunction foreground,GetBackgroundPainterFunction backgroundPainter,GetVisualObjectFunction GetVisualObjectFunction,FontFunction fontFunction) : base(host,GetVisualObjectFunction,backgroundPainter) {
            myTextFunction=textFunction;
            myForeground=foreground;
            myFontFunction=fontFunction;
        }

        public override Size GetPreferredSize(Graphics g,RenderingContext c) {
            SizeF textSize=g.MeasureString(myTextFunction(),myFontFunction());

            // At 96 DPI the margins add 2 pixels; at 144 DPI they add 144*1*2/96 = 3.
            return (new SizeF(textSize.Width+(g.DpiX*myXMargin*2)/96,textSize.Height).ToSize());
        }

        public override void Render(Graphics g,RenderingContext context) {
            base.Render(g,context);  // Paint background and other common features

            // Now paint myself
            float lM=(g.DpiX*myXMargin)/96;
            // The text starts at the top edge, with no vertical offset.
            float tM=0;

            Size clientSize=context.GetClientSize(this);

            // Recording what was drawn lets OnCellChangedLater detect real changes instead of
            // repainting on every notification.
            myLastKnownColor=myForeground();

            myLastKnownText=myTextFunction();

            using (Brush foreground=new SolidBrush(context.IsForcedBW ? Color.Black : myLastKnownColor)) {
                g.DrawString(myLastKnownText,myFontFunction(),foreground,lM,tM);
            }
        }

        private void initOnCellChangedLaterPoster() {
            // Created on the first change notification and released in OnDisposed.
            if (myOnCellChangedLaterPoster==null) {
                myOnCellChangedLaterPoster=new LocalMessageQueuePoster(new MethodInvoker(OnCellChangedLater),2000);
            }
        }
        private void deinitOnCellChangedLaterPoster() {
            if (myOnCellChangedLaterPoster!=null) {
                myOnCellChangedLaterPoster.Dispose();
                myOnCellChangedLaterPoster=null;
            }
        }
        public override void OnDisposed() {
            deinitOnCellChangedLaterPoster();

            base.OnDisposed();
        }

        public void OnCellChanged() {
            // I don't know whether it will cause problem, I just delayed it till those data is full loaded.
            initOnCellChangedLaterPoster();
            myOnCellChangedLaterPoster.Post();
        }
        private void OnCellChangedLater() {
            // Returns early if the deferred call arrives after the cell has been disposed.
            if (IsDisposed) {
                return;
            }

            Color newColor=myForeground();
            string newText=myTextFunction();
            if (myLastKnownColor!=newColor || myLastKnownText!=newText) {
                Invalidate();

                // Length serves as a quick test for a size change: "abc" to "abd" only repaints,
                // while "ab" to "abc" also invalidates the header layout; a null last text means
                // nothing has been drawn yet.
                if (myLastKnownText==null || myLastKnownText.Length!=newText.Length) {
                    // Size changed so header cell size possibly changed.
                    if (Header!=null) {
                        Header.OnContentsChanged();
                    }
                }
            }
        }

        private const float myXMargin=1;
        private const float myYMargin=0.5f;

        private LocalMessageQueuePoster myOnCellChangedLaterPoster;

        private string myLastKnownText;
        private Color myLastKnownColor;
        private StringFunction myTextFunction;
        private ColorFunction myForeground;
        private FontFunction myFontFunction;
    }
}
