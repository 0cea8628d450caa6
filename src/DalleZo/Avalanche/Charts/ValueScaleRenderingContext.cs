using System;
using System.Drawing;

namespace DalleZo.Avalanche.Charts {
    /// <summary>
    /// Per-paint snapshot of a value scale: the client size, the margins kept free above and below
    /// the data and the value range shown. ValueScale maps values to y and back with it, so every
    /// object painted in one pass uses the same mapping.
    /// </summary>
    public class ValueScaleRenderingContext {
        #region Values supplied at construction time
        private readonly RenderingContext myRenderingContext;
        private readonly Size myClientSize;
        private readonly float myTopMargin;
        private readonly float myBottomMargin;
        private readonly double myMinValue;
        private readonly double myMaxValue;
        #endregion

        /// <param name="minValue">value shown at the bottom edge of the data area</param>
        /// <param name="maxValue">value shown at the top edge of the data area</param>
        public ValueScaleRenderingContext(RenderingContext renderingContext, Size clientSize, float topMargin,
                                          float bottomMargin, double minValue, double maxValue) {
            myRenderingContext = renderingContext;
            myClientSize = clientSize;
            myTopMargin = topMargin;
            myBottomMargin = bottomMargin;
            myMinValue = minValue;
            myMaxValue = maxValue;
        }

        public RenderingContext RenderingContext {
            get { return myRenderingContext; }
        }

        public Size ClientSize {
            get { return myClientSize; }
        }

        public float TopMargin {
            get { return myTopMargin; }
        }

        public float BottomMargin {
            get { return myBottomMargin; }
        }

        public double MinValue {
            get { return myMinValue; }
        }

        public double MaxValue {
            get { return myMaxValue; }
        }
    }
}
