/*
 * Captures, for one rendering pass of a layer group, the time-scale mapping for the given Graphics
 * and context together with the group's client size. Time-to-pixel and bar-width questions are
 * answered by delegating to that captured time-scale context. The visible time window is computed
 * once up front, so drawing code can skip items outside it without converting every time.
 */
using System;

namespace DalleZo.Avalanche.Charts {

    using System.Drawing;

    using DalleZo.Avalanche.TimeSeriesSuite;

    public class LayerGroupRenderingContext : XCoordinateMap {

        private TimeScaleRenderingContext myTimeScaleRenderingContext;
        private LayerGroup myLayerGroup;
        private Size myClientSize;

        private DateTime myFirstVisibleTime; // for efficiency, clipping drawing
        private DateTime myLastVisibleTime; // for efficiency, clipping drawing

        private readonly RenderingContext myRenderingContext;

        public LayerGroupRenderingContext(Graphics g, RenderingContext context, LayerGroup layerGroup) {

            myLayerGroup = layerGroup;
            // Set before the visible-time lines below, which call XTODateTime and so read this
            // field as well as the client size.
            myTimeScaleRenderingContext = layerGroup.TimeScale.GetTimeScaleRenderingContext(g, context);
            myClientSize = context.GetClientSize(layerGroup);

            // The window runs from HighlightSize pixels left of the client area to HighlightSize
            // pixels past its last column (x = Width - 1), so items whose selection highlight
            // overlaps an edge still fall inside it.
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
        /// Left edge of the bar for t plus half its useful width, with integer division: a bar
        /// starting at x 100 with useful width 7 gives 103.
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

        public Color SelectedObjectHighlightColor {
            get { return myLayerGroup.ChartColors.SelectedObjectHighlight; }
        }
    }
}
