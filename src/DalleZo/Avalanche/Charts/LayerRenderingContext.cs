/*
 * Per-pass rendering context for a single layer: it captures the layer's value-scale context and
 * the owning group's time-scale context for the given Graphics, so drawing code can map both time
 * to x and value to y. Client size comes from the layer group, so every layer of a group measures
 * against the group's area. Time mapping and the visible-time window work as in the group-level
 * context, while value mapping goes through the layer's ValueScale together with the captured
 * value-scale context.
 */
using DalleZo.Avalanche.TimeSeriesSuite;
using System;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts {

    using System.Drawing;

	public class LayerRenderingContext : XCoordinateMap {

        private ValueScaleRenderingContext myValueScaleRenderingContext;
        private TimeScaleRenderingContext myTimeScaleRenderingContext;
        private Layer myLayer;
        private Size myClientSize;

        private DateTime myFirstVisibleTime; // for efficiency, clipping drawing
        private DateTime myLastVisibleTime; // for efficiency, clipping drawing

        private readonly RenderingContext myRenderingContext;

        internal LayerRenderingContext(Graphics g, RenderingContext context, Layer l) {
            myLayer = l;
            myValueScaleRenderingContext = l.ValueScale.GetValueScaleRenderingContext(g, context);
            myTimeScaleRenderingContext = l.LayerGroup.TimeScale.GetTimeScaleRenderingContext(g, context);
            myClientSize = context.GetClientSize(l.LayerGroup);
            // Needs the time-scale context and client size assigned above; the window is widened
            // by HighlightSize pixels on both sides of columns 0 to Width - 1.
            myFirstVisibleTime = this.XTODateTime(-DrawingTweaks.HighlightSize);
            myLastVisibleTime = this.XTODateTime(myClientSize.Width - 1 + DrawingTweaks.HighlightSize);
            myRenderingContext = context;
        }

        public RenderingContext RenderingContext {
            get { return myRenderingContext; }
        }

        public DateTime ReferenceTime {
            get { return myTimeScaleRenderingContext.ReferenceTime; }
        }

        public DateTime FirstVisibleTime {
            get { return myFirstVisibleTime; }
        }

        public DateTime LastVisibleTime {
            get { return myLastVisibleTime; }
        }

        public Timeline TimelineRef {
            get { return myTimeScaleRenderingContext.TimelineRef; }
        }

        public int DateTimeToX(DateTime t) {
            return myTimeScaleRenderingContext.DateTimeToX(t);
        }

        /// <summary>
        /// x of t plus half the useful bar width, rounded down: x 40 and useful width 6 give 43.
        /// </summary>
        public int DateTimeToXMid(DateTime t) {
            return myTimeScaleRenderingContext.DateTimeToX(t) + DrawingTweaks.GetUsefulBarWidth(this.GetBarWidth(t)) / 2;
        }

        public DateTime XTODateTime(int x) {
            return myTimeScaleRenderingContext.XTODateTime(x);
        }

        public Size ClientSize {
            get { return myClientSize; }
        }

        public int GetBarWidth(DateTime t) {
            return myTimeScaleRenderingContext.GetBarWidth(t);
        }

        public int GetBarWidthForPainting(DateTime t) {
            return myTimeScaleRenderingContext.GetBarWidthForPainting(t);
        }

        /// <summary>
        /// Both conversions pass the value-scale context captured at construction to the layer's
        /// ValueScale, the same context whose bounds and margins the properties below report.
        /// </summary>
        public float ValueToY(double val) {
            return myLayer.ValueScale.ValueToY(val, myValueScaleRenderingContext);
        }

        public double YToValue(float y) {
            return myLayer.ValueScale.YToValue(y, myValueScaleRenderingContext);
        }

        public double ValueScaleMax {
            get { return myValueScaleRenderingContext.MaxValue; }
        }

        public double ValueScaleMin {
            get { return myValueScaleRenderingContext.MinValue; }
        }

        public float TopMargin {
            get { return myValueScaleRenderingContext.TopMargin; }
        }

        public float BottomMargin {
            get { return myValueScaleRenderingContext.BottomMargin; }
        }

        /// <summary>
        /// Taken from the layer's own ChartColors rather than from the layer group's.
        /// </summary>
        public Color SelectedObjectHighlightColor {
            get { return myLayer.ChartColors.SelectedObjectHighlight; }
        }
    }
}
