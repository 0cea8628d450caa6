/*
 * Computes and applies the pixel geometry of a chart for drawing the horizontal value axis.
 * ScreenMeasures reads sizes and margins from the live controls in the chart context. It turns
 * each axis's min/max into a labelled range with a readable step, and derives pixels-per-unit
 * coefficients for mapping values to coordinates and back. PrintMeasures reuses that math but
 * takes its sizes from a print page instead of from the controls. ChartXAxis lays itself out from
 * whichever measures object it is given, then paints background, axis line, tick labels, tool
 * hooks and selection, in that order. The cached scales are recomputed lazily once
 * InvalidateValueScales clears their valid flag.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using DalleZo.Avalanche.Charts;

namespace DalleZo.Avalanche.OptionSource
{
    #region ScreenMeasures

    /// <summary>
    /// Screen implementation of IChartMeasures: geometry getters delegate to the context's
    /// controls, and the scale fields below are cached until invalidated.
    /// </summary>
    public class ScreenMeasures : IChartMeasures
    {
        /// <summary>
        /// False until CalculateValueScales completes; while true, that method returns at once
        /// without recomputing.
        /// </summary>
        protected bool myValueScalesValid;
        /// <summary>
        /// Pixels per value unit on each axis; they start at 1 and are set to 0 when a range has no
        /// width, which the coordinate-to-value methods check for.
        /// </summary>
        protected Double myXCoef = 1; // valuePartCoef
        protected Double myYCoef = 1; // valuePartCoef
        protected bool myDrawSelections = true;
        /// <summary>
        /// Usable X axis width in pixels, set by MeasureChart from the parent width minus the Y
        /// axis width when the Y axis is shown.
        /// </summary>
        protected int myXAxisRealWidth;

        // options for the value scale
        protected ValueScaleRange myXValueScaleRange;
        /// <summary>
        /// Computed scale ranges (From, To, Step) produced by CalculateValueScales; the X range is
        /// compared with its previous value to decide whether series must be invalidated.
        /// </summary>
        protected ValueScaleRange myYValueScaleRange;
        /// <summary>
        /// Supplies every control and setting this class reads, so every getter depends on it being
        /// non-null.
        /// </summary>
        protected IChartContext myChartContext;

        // only for printing purposes
        protected bool myIsForcedBW = false;

        #region constructors

        /// <summary>
        /// Rejects a null context up front, because every member dereferences it without further
        /// checks.
        /// </summary>
        public ScreenMeasures(IChartContext chartContext)
        {
            if (chartContext == null)
            {
                throw new ChartException("Valid ChartContext expected");
            }
            myChartContext = chartContext;
        }

        #endregion

        #region IChartMeasures Members

        /// <summary>
        /// Pixel inset at each end of the axis, read from the axis settings; PrintMeasures
        /// overrides this when a margin percent is set.
        /// </summary>
        public virtual int XMargin
        {
            get { return myChartContext.XAxis.AxisSettings.Margin; }
        }

        public virtual int YMargin
        {
            get
            {
                return myChartContext.YAxis.AxisSettings.Margin;
            }
        }


        /// <summary>
        /// Client size of the chart host; on screen it drives the X axis width and the real width
        /// computed in MeasureChart.
        /// </summary>
        public virtual Size ParentSize
        {
            get
            {
                return myChartContext.GetClientSize();
            }
        }

        public virtual Rectangle PlotAreaRect
        {
            get { return myChartContext.PlotArea.Bounds; }
        }

        public virtual Size PlotAreaSize
        {
            get { return myChartContext.PlotArea.ClientSize; }
        }

        public virtual Rectangle XAxisRect
        {
            get { return myChartContext.XAxis.Bounds; }
        }

        public virtual Size XAxisSize
        {
            get { return myChartContext.XAxis.ClientSize; }
        }

        public virtual Rectangle XTitleRect
        {
            get { return myChartContext.XTitle.Bounds; }
        }

        public virtual Size XTitleSize
        {
            get { return myChartContext.XTitle.ClientSize; }
        }


        public virtual Rectangle YAxisRect
        {
            get { return myChartContext.YAxis.Bounds; }
        }

        public virtual Size YAxisSize
        {
            get { return myChartContext.YAxis.ClientSize; }
        }

        public virtual Rectangle YTitleRect
        {
            get { return myChartContext.YTitle.Bounds; }
        }

        public virtual Size YTitleSize
        {
            get { return myChartContext.YTitle.ClientSize; }
        }

        /// <summary>
        /// Writable so callers can change it, but MeasureChart overwrites it on each call.
        /// </summary>
        public int XAxisRealWidth
        {
            get { return myXAxisRealWidth; }
            set { myXAxisRealWidth = value; }
        }

        /// <summary>
        /// Read-only to callers; only CalculateValueScales writes the coefficients.
        /// </summary>
        public Double XCoef
        {
            get { return myXCoef; }
        }

        public Double YCoef
        {
            get { return myYCoef; }
        }

        public ValueScaleRange XValueScaleRange
        {
            get { return myXValueScaleRange; }
            set { myXValueScaleRange = value; }
        }

        public ValueScaleRange YValueScaleRange
        {
            get { return myYValueScaleRange; }
            set { myYValueScaleRange = value; }
        }

        /// <summary>
        /// Drawing code checks this and calls CalculateValueScales when it is false.
        /// </summary>
        public bool ValueScalesValid
        {
            get
            {
                return myValueScalesValid;
            }
        }

        /// <summary>
        /// Only clears the flag; the next CalculateValueScales call does the actual recomputation.
        /// </summary>
        public void InvalidateValueScales()
        {
            myValueScalesValid = false;
        }

        /// <summary>
        /// Calculates boundaries of lower left items
        /// </summary>
        public virtual void MeasureChart()
        {
            // Clamps an inverted range so that Min equals Max, and marks scales stale;
            // CorrectRange later widens such a zero-width range.
            if (myChartContext.XAxis.AxisSettings.MinValue > myChartContext.XAxis.AxisSettings.MaxValue)
            {
                myChartContext.XAxis.AxisSettings.MinValue = myChartContext.XAxis.AxisSettings.MaxValue;
                InvalidateValueScales();
            }
            if (myChartContext.YAxis.AxisSettings.MinValue > myChartContext.YAxis.AxisSettings.MaxValue)
            {
                myChartContext.YAxis.AxisSettings.MinValue = myChartContext.YAxis.AxisSettings.MaxValue;
                InvalidateValueScales();
            }


            // With the Y axis visible, the X axis loses its width plus one pixel of overlap: a 600
            // px parent and 50 px Y axis give 551.
            if (myChartContext.YAxis.Visible)
            {
                myXAxisRealWidth = ParentSize.Width - YAxisSize.Width + 1;
            }
            else
            {
                myXAxisRealWidth = ParentSize.Width;
            }
        }

        /// <summary>
        /// Resizes auto-sized axes to fit the measured label text; one text size drives both the X
        /// height and the Y width.
        /// </summary>
        protected virtual void AutoFixScalesSizes(Size textSize)
        {
            bool sizeChanged = false;
            if (myChartContext.XAxis.AxisSettings.AutoSize)
            {
                int oldSize = myChartContext.XAxis.Height;
                // X height is 1.2 times the text height, but never under 20 px; Y width below is
                // 1.2 times the text width, never under 50 px.
                int newSize = (int) Math.Max(20, textSize.Height*1.2);
                // Resizes only when the axis must grow, or could shrink by more than 20%: old
                // height 30 and text height 20 give 24, which is not below 24, so nothing changes.
                if (newSize > oldSize || newSize < oldSize*0.8f)
                {
                    sizeChanged = true;
                    myChartContext.XAxis.Height = newSize;
                }
            }
            if (myChartContext.YAxis.AxisSettings.AutoSize)
            {
                int oldSize = myChartContext.YAxis.Width;
                int newSize = (int) Math.Max(50, textSize.Width*1.2);
                if (newSize > oldSize || newSize < oldSize*0.8f)
                {
                    sizeChanged = true;
                    myChartContext.YAxis.Width = newSize;
                }
            }
            // A new Y width changes the usable X width, so MeasureChart runs again to update
            // XAxisRealWidth.
            if (sizeChanged)
            {
                MeasureChart();
            }
        }

        /// <summary>
        /// Repairs a scale that cannot be used: an undefined start falls back to the raw axis
        /// min/max with step 1.
        /// </summary>
        private static ValueScaleRange CorrectRange(ChartAxisSettings axis, ValueScaleRange range)
        {
            if (Value.IsUndefined(range.From))
            {
                return new ValueScaleRange(axis.MinValue,axis.MaxValue,1);
            }
            // A zero-width range is widened by two default steps on each side: From 50 on a
            // numeric axis becomes 30..70 with step 10; on a date axis it becomes ±14 with step 7.
            if (range.From == range.To)
            {
                double defaultStep = 0;
                if (axis.ValueFormatter.ValueUnit == EUpDownType.Date)
                {
                    defaultStep = 7;
                }
                else
                {
                    defaultStep = 10;
                }
                range = new ValueScaleRange(range.From - 2 * defaultStep, range.From + 2 * defaultStep, defaultStep);
            }
            return range;
        }

        /// <summary>
        /// Calculates Value Scale for Y axis
        /// </summary>
        public void CalculateValueScales(Graphics g)
        {
            // Lazy cache: stays valid until InvalidateValueScales or MeasureChart's clamping
            // clears the flag.
            if (myValueScalesValid)
            {
                return;
            }

            // 1. Calculate Y scale.
            ChartAxisSettings axisInfo = myChartContext.YAxis.AxisSettings;

            // 'Double' check for use only 1 data series.
            Size maxTextLength;
            // Date labels are measured with a fixed sample date formatted as a short date, so the
            // size does not depend on the current value.
            if (axisInfo.ValueScaleUnit != EUpDownType.Date)
            {
                maxTextLength = g.MeasureString(axisInfo.ValueFormatter.Format(axisInfo.MaxValue), myChartContext.Settings.Font).ToSize();
            }
            else
            {
                maxTextLength = g.MeasureString(new DateTime(2222, 12, 22, 22, 22, 22).ToShortDateString(), myChartContext.Settings.Font).ToSize();
            }
            // Must run before the Y scale is computed, because it can resize the axes and
            // recompute XAxisRealWidth, which both scales read.
            AutoFixScalesSizes(maxTextLength);
            // On the vertical axis, labels stack, so the text height is the minimum pixel spacing
            // between ticks.
            myYValueScaleRange = CalculateSingleValueScale(axisInfo, YMargin, YAxisSize.Height, maxTextLength.Height);
            myYValueScaleRange = CorrectRange(axisInfo, myYValueScaleRange);

            // 2. Calculate X scale.
            // used single series
            axisInfo = myChartContext.XAxis.AxisSettings;

            // On the horizontal axis, the width of the formatted max value sets the spacing, with
            // a floor of 35 px.
            maxTextLength = g.MeasureString(
                axisInfo.ValueFormatter.Format(axisInfo.MaxValue),
                myChartContext.Settings.Font).ToSize();

            // The previous X range is kept so series are invalidated only when the visible X scale
            // actually changes.
            ValueScaleRange oldScale = myXValueScaleRange;
            myXValueScaleRange = CalculateSingleValueScale(
                axisInfo, XMargin, myXAxisRealWidth, Math.Max(35, maxTextLength.Width));
            myXValueScaleRange = CorrectRange(axisInfo, myXValueScaleRange);
            if (!oldScale.Equals(myXValueScaleRange))
            {
                myChartContext.InvalidateSeries();
            }
            // Coefficient maps a value span onto the width inside the margins: real width 520,
            // margin 10 and range 0..100 give (520-20)/100 = 5 px per unit.
            if (myXValueScaleRange.From < myXValueScaleRange.To)
            {
                myXCoef = (myXAxisRealWidth - 2 * XMargin)/
                          (myXValueScaleRange.To - myXValueScaleRange.From);
            }
            else
            {
                myXCoef = 0;
            }

            if (myYValueScaleRange.From < myYValueScaleRange.To)
            {
                // Same mapping on Y using the Y axis height; a range with no width leaves the
                // coefficient at 0, which the inverse methods treat as a degenerate scale.
                myYCoef = (YAxisSize.Height - 2*YMargin)/(myYValueScaleRange.To - myYValueScaleRange.From);
            }
            else
            {
                myYCoef = 0;
            }
            // Set last, so an exception part-way leaves the scales marked stale and they are
            // recomputed next time.
            myValueScalesValid = true;
        }

        /// <summary>
        /// Calculates scale for a specific axis
        /// </summary>
        /// <returns>Range of values on a scale</returns>
        private ValueScaleRange CalculateSingleValueScale(ChartAxisSettings axis, int margin, double axisLength, int textLength)
        {
            // Getting FormatDefinition for the current studied.
            FormatDefinition formatDef = axis.ValueFormatter.FormatDef;
            // Price axes with a format definition follow the tick-size path, with steps taken from
            // RadixProducer instead of plain powers of ten.
            bool priceUnits = axis.ValueFormatter.ValueUnit == EUpDownType.Price &&
                              formatDef != null;
            // Start scale calculation
            int hight = (int) (axisLength - margin*2);
            // Too little room inside the margins: the raw min/max are returned with step 1 and no
            // search is done.
            if (hight <= 1)
            {
                return new ValueScaleRange(axis.MinValue, axis.MaxValue,1);
            }
            // Step for all scale lines
            double valLength = Math.Abs(axis.MaxValue - axis.MinValue);
            // valuePart is the tick step under construction; defaultStep is the factor used to
            // grow it on each loop pass.
            double valuePart = 1; // step for all scale lines
            int defaultStep = 10; // additional step. For most of currencies 10.
            // Date axes grow day by day up to a week, then in whole weeks; decimal axes start from
            // one unit of the last shown decimal place, such as 0.01 for two places.
            if (axis.ValueFormatter.ValueUnit == EUpDownType.Date)
            {
                // working with time is different than working with prices ... so ..
                valuePart = 1; // step for all scale lines
                defaultStep = 7; // additional step. For datetime - week.
            }
            else if (axis.ValueFormatter.ValueUnit == EUpDownType.Decimal)
            {
                // With 2 decimal places this gives 0.01, so the search below starts from the
                // smallest step the formatter can show.
                valuePart = 1/Math.Pow(10, axis.ValueFormatter.DecimalPlaces);
                defaultStep = 10;
            }
            // The default struct holds all zeros and is only replaced for price units; GetNext is
            // called only on that path.
            RadixProducer radixProducer = new RadixProducer();
            // moved this corrections here, for more accurate calculations.
            double denominateDecimalToInt = 1;
            // For price units the starting step is one minimum move: NumDecimals 4 with
            // MinimumMove 1 gives 1/10000, and denominators 32 and 1 with MinimumMove 1 give 1/32.
            if (priceUnits)
            {
                radixProducer = new RadixProducer(formatDef);
                // Re-calculate minimum move value for int values.
                denominateDecimalToInt = (formatDef.IsDecimal ?
                    Math.Pow(10, formatDef.NumDecimals) :
                    formatDef.PrimaryDenominator*
                    formatDef.SecondaryDenominator)/formatDef.MinimumMove;
                valuePart = 1/denominateDecimalToInt;
            }


            // Ticks are valuePart*hight/valLength pixels apart; the search runs only when that is
            // smaller than the label size, and grows the step until labels fit.
            if (valuePart*hight/valLength < textLength)
            {
                // Records whether the last growth factor was even; it only gates the 2.5
                // refinement for price units.
                bool doubled = false;
                while (true)
                {
                    // Price units take their growth factors from the radix sequence, then 10 once
                    // it is used up.
                    if (priceUnits)
                    {
                        defaultStep = radixProducer.GetNext();
                    }
                    // A full step of this factor would fit, so the branches below pick the
                    // smallest factor that still fits, and the loop then ends.
                    if (valuePart*defaultStep*hight/valLength >= textLength)
                    {
                        // switching to next default step...
                        if (defaultStep == 10)
                        {
                            // Tries 2, 2.5, 5 and 10 in turn. Trace: range 0..100, hight 400, text
                            // 20, start 0.01; the step grows 0.01 to 0.1 to 1, where 10 would fit,
                            // 2 gives 8 px and 2.5 gives 10 px, but 5 gives 20 px, so the step is
                            // 5.
                            if (valuePart*2*hight/valLength >= textLength)
                            {
                                valuePart = valuePart*2;
                            }
                            //added 2,5 step for currencies.
                            else if (priceUnits && doubled && valuePart*2.5*hight/valLength >= textLength)
                            {
                                valuePart *= 2.5;
                            }
                                // for currencies skip this step, and switch to the next default
                            else if (axis.ValueFormatter.ValueUnit != EUpDownType.Price &&
                                     valuePart*2.5*hight/valLength >= textLength)
                            {
                                valuePart *= 2.5;
                            }
                                // if we place "2,5" step - we MUST ensure that Y-ticks will be marked under the axis
                                // by 5 ticks - in order to have a smoother scale, otherwise the distance between 2,5 and 5 is 2,5, and between [4,8] it is 4.
                            else if (valuePart*5*hight/valLength >= textLength)
                            {
                                valuePart *= 5;
                            }
                            else
                            {
                                valuePart *= 10;
                            }
                            break;
                        }
                        if (defaultStep == 7)
                        {
                            // On a step of 7, picks the smallest multiplier from 2 to 7 that fits;
                            // 7 fits because the enclosing check passed, so this always jumps to
                            // EXIT.
                            for (int i = 2; i <= 7; i++)
                            {
                                if (valuePart*i*hight/valLength >= textLength)
                                {
                                    valuePart *= i;
                                    goto EXIT;
                                }
                            }
                        }
                        else if (priceUnits)
                        {
                            bool exitFlag = false;
                            // Splits an even radix into factors of two, so the step doubles until
                            // it fits; any odd factor left over is applied whole. For example, 12
                            // tries 2 and 4, then multiplies by 3.
                            while ((defaultStep & 1) == 0)
                            {
                                valuePart *= 2;
                                defaultStep >>= 1;
                                if (valuePart*hight/valLength >= textLength)
                                {
                                    exitFlag = true;
                                    break;
                                }
                            }
                            if (exitFlag)
                            {
                                break;
                            }
                            valuePart *= defaultStep;
                        }
                        break;
                    }
                    // No factor fits yet, so the step grows: on dates, by one day until it reaches
                    // 7, then by 7 per pass; otherwise, by the whole factor.
                    if (axis.ValueFormatter.ValueUnit == EUpDownType.Date)
                    {
                        if (valuePart < 7)
                        {
                            valuePart++;
                        }
                        else
                        {
                            valuePart += defaultStep;
                        }
                    }
                    else
                    {
                        valuePart *= defaultStep;
                        doubled = defaultStep%2 == 0;
                    }
                }
            }
            // Both the loop's break and the date branch's goto arrive here with the final step in
            // valuePart.
            EXIT:

            double minVal = axis.MinValue;
            double maxVal = axis.MaxValue;
            // IEEERemainder rounds the quotient to nearest, so the remainder can be negative: min
            // 3 and step 5 give -2, hence 5, and the loop below lowers it to 0.
            double minTemp = Math.IEEERemainder(minVal, valuePart);
            double minLabelVal = minVal - minTemp;
            double maxTemp = Math.IEEERemainder(maxVal, valuePart);
            // Rounds max up to a multiple of the step, with at least 4 decimals to absorb float
            // error: max 97 and step 5 give remainder 2, so 97+5-2 = 100; max 98 gives -2, so 98+2
            // = 100.
            double maxLabelVal = Math.Round(maxVal + (maxTemp > 0 ? valuePart : 0) - maxTemp, Math.Max(4, axis.ValueFormatter.DecimalPlaces));
            // These loops make sure the labelled range fully covers min and max in case remainder
            // rounding left it inside.
            while (minLabelVal > minVal)
            {
                minLabelVal -= valuePart;
            }
            while (maxLabelVal < maxVal)
            {
                maxLabelVal += valuePart;
            }
            return new ValueScaleRange(minLabelVal, maxLabelVal, valuePart);
        }

        /// <summary>
        /// Transposes X coordinate to value
        /// </summary>
        /// <param name="x"> Value</param>
        /// <returns></returns>
        public Double XToValue(Double x)
        {
            // Inverse of ValueToX; a zero coefficient, from a range with no width, maps every x to
            // the range start and avoids dividing by zero.
            if (myXCoef != 0)
            {
                return ((x - XMargin)/myXCoef + myXValueScaleRange.From);
            }
            return myXValueScaleRange.From;
        }

        /// <summary>
        /// Transposes value to X coordinate
        /// </summary>
        /// <param name="val"> Value</param>
        /// <returns></returns>
        public float ValueToX(Double val)
        {
            // With margin 10, From 0 and 5 px per unit, value 40 maps to x = 10 + 40*5 = 210.
            return (float) (XMargin + (val - myXValueScaleRange.From)*myXCoef);
        }

        /// <summary>
        /// Transposes Y coordinate, measured up from the bottom of the Y axis, to value
        /// </summary>
        /// <param name="y">Coordinate</param>
        /// <returns></returns>
        public Double YToValue(Double y)
        {
            // Inverse of ValueToY on an upward-measured coordinate; a zero coefficient returns the
            // range start.
            if (myYCoef != 0)
            {
                return ((y - YMargin)/myYCoef + myYValueScaleRange.From);
            }
            return myYValueScaleRange.From;
        }

        /// <summary>
        /// Transposes value to Y coordinate
        /// </summary>
        /// <param name="val"> Value</param>
        /// <returns></returns>
        public float ValueToY(Double val)
        {
            // Flips the axis so larger values sit higher: height 300, margin 10, From 0 and
            // coefficient 5 put value 20 at 300 - (10 + 100) = 190.
            return (float) (YAxisSize.Height - (YMargin + (val - myYValueScaleRange.From)*myYCoef));
        }

        /// <summary>
        /// Coordinates are truncated toward zero by the int casts; ValueToPointF keeps the
        /// fractions.
        /// </summary>
        public Point ValueToPoint(PointData val)
        {
            return new Point(
                (int) ValueToX(val.x),
                (int) ValueToY(val.y));
        }

        public PointF ValueToPointF(PointData val)
        {
            return new PointF(
                ValueToX(val.x),
                ValueToY(val.y));
        }
        /// <summary>
        /// Add step from RealFT in Option Source.
        /// </summary>
        private struct RadixProducer
        {
            /// <summary>
            /// Up to two growth factors (myRet1, myRet2), how many are valid, and the read
            /// position, advanced by GetNext.
            /// </summary>
            private int myRet1;
            private int myRet2;
            private int myRetCount;
            private int myRetPos;

            /// <summary>
            /// <para>
            /// Create radix sequence for fractional minimum move.
            /// This sequence then must be used for enumeration &quot;nice&quot; values.
            /// It guarantees that scale changes will be symmetrical: 1,2,4,8 or 1,2.5,5,10 etc.
            /// But not 1,2,4,5,10!
            /// </para>
            /// </summary>
            /// <param name="formatDef"></param>
            public RadixProducer(FormatDefinition formatDef)
            {
                // Defaults leave myRetCount at 0 unless a branch below sets it, in which case
                // GetNext only ever returns 10.
                myRet1 = 1;
                myRet2 = 1;
                myRetPos = 0;
                myRetCount = 0;
                int minimumMove = formatDef.MinimumMove;
                // A non-positive minimum move is treated as 1 so the divisibility tests below
                // cannot divide by zero.
                if (minimumMove <= 0)
                {
                    minimumMove = 1;
                }
                if (formatDef.IsDecimal)
                {
                    // Finds the smallest power of ten from 10 to 10^7 that the minimum move
                    // divides: a move of 25 gives 100, so myRet1 is 4. A move that divides none,
                    // such as 3, leaves the count at 0.
                    int value = 1;
                    for (int i = 0; i < 7; i++)
                    {
                        value *= 10;
                        if (value % minimumMove == 0)
                        {
                            myRet1 = value / minimumMove;
                            myRetCount = 1;
                            break;
                        }
                    }
                }
                else
                {
                    // non-decimal denominator
                    if (formatDef.SecondaryDenominator != 1)
                    {
                        // Fractional prices yield the secondary denominator first, then the
                        // primary one, so the step grows through the finer subdivision before the
                        // coarser one.
                        myRet1 = formatDef.SecondaryDenominator;
                        myRet2 = formatDef.PrimaryDenominator;
                        myRetCount = 2;
                    }
                    else
                    {
                        myRet1 = formatDef.PrimaryDenominator;
                        myRetCount = 1;
                    }
                    if (minimumMove != 1)
                    {
                        // If the minimum move divides the first factor, it is divided out so one
                        // step still covers whole moves.
                        if (myRet1 % minimumMove == 0)
                        {
                            myRet1 /= minimumMove;
                        }
                        else if (myRetCount == 2)
                        {
                            // Otherwise both denominators merge into one factor, scaled by powers
                            // of ten until the move divides it; if none within 7 tries does, the
                            // product is kept whole.
                            myRet1 = myRet1 * myRet2;
                            myRetCount = 1;
                            int value = myRet1;
                            for (int i = 0; i < 7; i++)
                            {
                                if (value % minimumMove == 0)
                                {
                                    myRet1 = value / minimumMove;
                                    break;
                                }
                                value *= 10;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Return next radix member
            /// </summary>
            /// <returns>next radix member</returns>
            public int GetNext()
            {
                // Post-increment advances the position even after the sequence is used up, so each
                // later call returns 10.
                int position = myRetPos++;
                if (position >= myRetCount)
                {
                    return 10; // return default step
                }
                switch (position)
                {
                    case 0:
                        return myRet1;

                    case 1:
                        return myRet2;

                    default:
                        return 10; // return default step
                }
            }
        }

        #endregion

        #region extended chart item members

        /// <summary>
        /// Only for printing purposes. Print method will set this variable to 'true'
        /// in order to force the xAxis to draw lines and labels in black.
        /// </summary>
        public bool IsForcedBW
        {
            set { myIsForcedBW = value; }
            get { return myIsForcedBW; }
        }

        /// <summary>
        /// Printing turns this off in PrintMeasures; screen measures draw selections.
        /// </summary>
        public bool DrawSelections
        {
            get { return myDrawSelections; }
        }

        #endregion
    }

    #endregion

    #region PrintMeasures

    /// <summary>
    /// Print variant: geometry comes from the page's margin bounds and is stored in fields instead
    /// of being read from the live controls.
    /// </summary>
    public class PrintMeasures : ScreenMeasures
    {
        #region fields

        // pure values (that is NOT stored into control properties)
        private Size myParentSize;
        private Rectangle myPlotAreaRect;
        private Size myPlotAreaSize;
        private Rectangle myXAxisRect;
        private Size myXAxisSize;
        private Rectangle myXTitleRect;
        private Size myXTitleSize;
        private Rectangle myYAxisRect;
        private Size myYAxisSize;
        private Rectangle myYTitleRect;
        private Size myYTitleSize;
        /// <summary>
        /// int.MinValue marks "not overridden", so the getters fall back to the axis settings'
        /// margin.
        /// </summary>
        private int myXMargin = int.MinValue; // overriden margin
        private int myYMargin = int.MinValue; // overriden margin

        #endregion

        #region constructors

        public PrintMeasures(IChartContext chartContext)
            : base(chartContext)
        {
            // Selections are never drawn on a printed page.
            myDrawSelections = false;
        }

        #endregion

        #region IChartMeasures Members

        public override int XMargin
        {
            get
            {
                // A margin computed from MarginPercent during print measuring wins over the
                // control's stored margin.
                return myXMargin == int.MinValue ? base.XMargin : myXMargin;
            }
        }

        public override int YMargin
        {
            get { return myYMargin == int.MinValue ? base.YMargin : myYMargin; }
        }

        /// <summary>
        /// Only valid after MeasureChart(PrintPageEventArgs) has run; before that every stored size
        /// is empty.
        /// </summary>
        public override Size ParentSize
        {
            get { return myParentSize; }
        }

        public override Rectangle PlotAreaRect
        {
            get { return myPlotAreaRect; }
        }

        public override Size PlotAreaSize
        {
            get { return myPlotAreaSize; }
        }

        public override Rectangle XAxisRect
        {
            get { return myXAxisRect; }
        }

        public override Size XAxisSize
        {
            get { return myXAxisSize; }
        }

        public override Rectangle XTitleRect
        {
            get { return myXTitleRect; }
        }

        public override Size XTitleSize
        {
            get { return myXTitleSize; }
        }

        public override Rectangle YAxisRect
        {
            get { return myYAxisRect; }
        }

        public override Size YAxisSize
        {
            get { return myYAxisSize; }
        }

        public override Rectangle YTitleRect
        {
            get { return myYTitleRect; }
        }

        public override Size YTitleSize
        {
            get { return myYTitleSize; }
        }

        /// <summary>
        /// Fills every cached rectangle for one page. Order matters: each CalculateBounds call
        /// reads earlier results through this object.
        /// </summary>
        public void MeasureChart(PrintPageEventArgs e)
        {
            // get graphics from page event args
            Graphics g = e.Graphics;

            // obtain chart rect
            myParentSize = new Size(e.MarginBounds.Width, e.MarginBounds.Height);

            // Title sizes are measured first because the X axis bounds use the title height when
            // titles are shown as labels.
            myXTitleSize = myChartContext.XTitle.CalculateLabelSize(g);
            myYTitleSize = myChartContext.YTitle.CalculateLabelSize(g);

            ChartAxisSettings axisInfo = myChartContext.XAxis.AxisSettings;

            int length = 0;
            if (axisInfo.ValueScaleUnit != EUpDownType.Date)
            {
                SizeF temporary = g.MeasureString(
                    axisInfo.ValueFormatter.Format(axisInfo.MaxValue),myChartContext.Settings.Font);
                Size maxTextLength = temporary.ToSize();
                length = maxTextLength.Height;
            }
            else
            {
                SizeF temporary = g.MeasureString(
                    new DateTime(2222, 12, 22, 22, 22, 22).ToShortDateString(), myChartContext.Settings.Font);
                Size maxTextLength = temporary.ToSize();
                length = maxTextLength.Height;
            }

            // X axis height follows the same rule as on screen: at least 20 px, otherwise 1.2
            // times the label height.
            myXAxisSize = new Size(myParentSize.Width, (int) Math.Max(20, length*1.2));
            // CalculateBounds reads ParentSize, XTitleSize and XAxisSize through this object, so
            // they are set first. A nonzero MarginPercent then gives an X margin of half that
            // percent of the width: 800 px at 10 gives 40.
            myXAxisRect = myChartContext.XAxis.CalculateBounds(this);

            //check if the margins is set
            if (axisInfo.MarginPercent != 0)
            {
                //calculate margins
                myXMargin = (int) Math.Abs((myXAxisSize.Width*axisInfo.MarginPercent/2)/100);
            }


            axisInfo = myChartContext.YAxis.AxisSettings;
            length = 0;
            if (axisInfo.ValueScaleUnit != EUpDownType.Date)
            {
                SizeF temporary = g.MeasureString(axisInfo.ValueFormatter.Format(axisInfo.MaxValue), myChartContext.Settings.Font);
                Size maxTextLength = temporary.ToSize();
                length = maxTextLength.Width;
            }
            else
            {
                length = g.MeasureString(new DateTime(2222, 12, 22, 22, 22, 22).ToShortDateString(), myChartContext.Settings.Font).ToSize().Width;
            }

            // Y axis width is at least 50 px, otherwise 1.2 times the label width; its height is
            // then taken from the computed bounds.
            myYAxisSize = new Size((int) Math.Max(50, length*1.2), myParentSize.Height);
            myYAxisRect = myChartContext.YAxis.CalculateBounds(this);
            myYAxisSize.Height = myYAxisRect.Height;

            // The Y margin is a quarter of the percent of the height: height 400 at 10 percent
            // gives 400*10/2/100/2 = 10.
            if (axisInfo.MarginPercent != 0)
            {
                //calculate margins
                myYMargin = (int)Math.Abs((myYAxisSize.Height * axisInfo.MarginPercent / 2) / 100 / 2);
            }


            // The plot area is placed last, because its bounds depend on both axis rectangles
            // being set.
            myPlotAreaRect = myChartContext.PlotArea.CalculateBounds(this);
            myPlotAreaSize = new Size(myPlotAreaRect.Width, myPlotAreaRect.Height);

            // calculate value scales
            MeasureChart();

            // calculate title rectangles
            if (myChartContext.XTitle.Visible == false)
            {
                //ok, nothing will be drawn
                myXTitleRect = new Rectangle(0, 0, 0, 0);
            }
            else if (myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels)
            {
                // Label style puts the X title at the right edge, 3 px below the top of the X
                // axis; the other style spans the full width at the page bottom.
                myXTitleRect = new Rectangle(
                    new Point(myParentSize.Width - myXTitleSize.Width, myXAxisRect.Top + 3),
                    myXTitleSize);
            }
            else
            {
                myXTitleRect = new Rectangle(0, myParentSize.Height - myXTitleSize.Height + 1,
                                             myParentSize.Width, myXTitleSize.Height);
            }
            // Size is resynced from the final rectangle, so a hidden title reports zero size.
            myXTitleSize = new Size(myXTitleRect.Width, myXTitleRect.Height);

            if (myChartContext.YTitle.Visible == false)
            {
                //ok, nothing will be drawn
                myYTitleRect = new Rectangle(0, 0, 0, 0);
            }
            else if (myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels)
            {
                // Label-style Y title sits at the top-right corner; otherwise it is a full-width
                // strip at the top.
                myYTitleRect = new Rectangle(new Point(myParentSize.Width - myYTitleSize.Width, 0), myYTitleSize);
            }
            else
            {
                myYTitleRect = new Rectangle(0, 0, myParentSize.Width, myYTitleSize.Height);
            }
            myYTitleSize = new Size(myYTitleRect.Width, myYTitleRect.Height);
        }

        /// <summary>
        /// Overrides the base method, so calls made inside ScreenMeasures reach this empty version
        /// and leave control sizes untouched.
        /// </summary>
        protected override void AutoFixScalesSizes(Size textSize)
        {

        }

        #endregion
    }
    #endregion

    /// <summary>
    /// ChartXAxis - abscissae
    /// </summary>
    public class ChartXAxis : ChartControlBase
    {

        private const int ourXFontMargin = 1;
        // axis properties
        private ChartXAxisSettings myAxisSettings;

        /// <summary>
        /// The initial height of 20 matches the minimum that auto-sizing uses.
        /// </summary>
        public ChartXAxis(IChartContext chartContext)
            : base(chartContext)
        {
            myAxisSettings = new ChartXAxisSettings();
            Height = 20;
        }

        public ChartXAxisSettings AxisSettings
        {
            get { return myAxisSettings; }
        }


        public override void DoLayout()
        {
            // Without settings, layout is skipped and the current bounds stay as they are.
            if (myChartContext.Settings == null)
            {
                return;
            }

            // Works on the context's X axis control; docking is disabled so the explicit bounds
            // below take effect.
            ChartXAxis area = myChartContext.XAxis;

            area.Dock = DockStyle.None;

            Rectangle rect = CalculateBounds(myChartContext.Measures);
            // Assigns bounds only when they differ, so an unchanged layout does not trigger
            // another resize.
            if (rect != area.Bounds)
            {
                area.Bounds = rect;
            }

            // set property for ChartAxisSettings class (MarginPercent)
            if (area.AxisSettings.MarginPercent != 0)
            {
                //calculate margins
                area.AxisSettings.Margin = (int)Math.Abs((area.ClientSize.Width * area.AxisSettings.MarginPercent / 2) / 100);
            }
        }

        // Calculate XAxis rectangle.
        internal Rectangle CalculateBounds(IChartMeasures measures)
        {
            // Shared by screen layout and printing; every size comes from the measures object
            // passed in.
            ChartXAxis area = myChartContext.XAxis;
            Rectangle rect = Rectangle.Empty;
            rect.X = 0; // that is calculated by dock style
            rect.Width = measures.ParentSize.Width;

            if (area.AxisSettings.AxisDock == EChartXAxisDockStyle.Top)
            {
                // Docked at the top, the axis sits under a label-style title, or at 0 when titles
                // use the other style.
                rect.Y = (myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels ? measures.XTitleSize.Height : 0);
            }
            else // Bottom
            {
                // Docked at the bottom, it sits one control height above the parent's bottom,
                // raised further by the title height in label style. The height assigned below
                // comes from the measures.
                rect.Y = measures.ParentSize.Height - area.Height;
                rect.Y -= (myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels ? measures.XTitleSize.Height : 0);
            }
            rect.Height = measures.XAxisSize.Height;

            return rect;
        }

        /// <summary>
        /// Fills the clip area, then draws the axis line along the edge that faces the plot.
        /// </summary>
        internal void DrawBackgroundAndLine(Graphics g, Rectangle clipRect, IChartMeasures measures)
        {
            // draw background
            Color backColor;
            // Background precedence: parent or settings colour, then the control default if it is
            // empty, then white when printing in black and white.
            if (myAxisSettings.UseParentBackColor)
            {
                backColor = BackColor;
            }
            else
            {
                backColor = myChartContext.Settings.BackgroundColor;
            }
            if (backColor == Color.Empty)
            {
                backColor = DefaultBackColor;
            }
            // only for printing purposes
            if (measures.IsForcedBW)
            {
                backColor = Color.White;
            }
            using (Brush backBrush = new SolidBrush(backColor))
            {
                g.FillRectangle(backBrush, clipRect);
            }
            if (myAxisSettings.Line.Visible)
            {
                // The line runs across the clip rectangle at row 0 when docked on top, or on the
                // last row when docked at the bottom.
                Point start = (myAxisSettings.AxisDock == EChartXAxisDockStyle.Top) ?
                    new Point(clipRect.Left, 0) : new Point(clipRect.Left, measures.XAxisSize.Height - 1);
                Point end = (myAxisSettings.AxisDock == EChartXAxisDockStyle.Top) ?
                    new Point(clipRect.Right, 0) : new Point(clipRect.Right, measures.XAxisSize.Height - 1);
                Pen pen = myAxisSettings.Line.Pen;
                try
                {
                    // only for printing purposes
                    if (measures.IsForcedBW)
                    {
                        // Black-and-white printing recolours the line's pen before drawing.
                        pen.Color = Color.Black;
                    }

                    g.DrawLine(pen, start, end);
                }
                finally
                {
                    if (pen != null)
                    {
                        pen.Dispose();
                    }
                }
            }


        }

        /// <summary>
        /// Draws one centred label per scale step, skipping any that would be clipped or would
        /// overlap the title.
        /// </summary>
        internal void DrawValueScale(Graphics g, Rectangle clipRect, IChartMeasures measures)
        {
            if (measures.ValueScalesValid == false)
            {
                // Scales are not valid - we have to calculate it
                measures.CalculateValueScales(g);
            }

            #region Preparing values

            // value scale
            ValueScaleRange scaleRange = measures.XValueScaleRange;

            StringFormat strFormat = new StringFormat();
            strFormat.Alignment = StringAlignment.Center;

            // Forced black-and-white output overrides the foreground colour.
            Color color = measures.IsForcedBW ? Color.Black : myChartContext.Settings.ForegroundColor;
            #endregion
            //
            // draw the value scale
            //
            using(Brush brush = new SolidBrush(color))
            {
                // Each step is rounded to at least 5 decimals so float drift cannot push the last
                // tick past To and drop it.
                int axisDecimals = Math.Max(5, myAxisSettings.ValueFormatter.DecimalPlaces);

                for (double value = scaleRange.From;
                     value <= scaleRange.To;
                     value = Math.Round(value + scaleRange.Step, axisDecimals))
                {
                    string valueString = myAxisSettings.ValueFormatter.Format(value);
                    SizeF textSize = g.MeasureString(valueString, myChartContext.Settings.Font).ToSize();
                    // x is the label's centre, because the string format centres the text on it.
                    float x = measures.ValueToX(value);
                    // Labels that would extend past either end of the axis are skipped, not
                    // clipped.
                    if (x - textSize.Width/2 < 0) {
                        // string will be out of range (left)
                        continue;
                    }
                    if (x + textSize.Width/2 > measures.XAxisSize.Width) {
                        // string will be out of range (right)
                        continue;
                    }
                    //
                    // Check if title overlap the scale value
                    //
                    if (myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels)
                    {
                        // In label style, any label whose right edge would reach the title's left
                        // edge is skipped.
                        if (x + textSize.Width/2 > measures.XTitleRect.X) {
                            continue;
                        }
                    }
                    if (myAxisSettings.AxisDock == EChartXAxisDockStyle.Top)
                    {
                        // Text sits 3 px inside the edge next to the axis line.
                        g.DrawString(valueString, myChartContext.Settings.Font, brush, x, 3, strFormat);
                    }
                    else // Bottom
                    {
                        g.DrawString(valueString, myChartContext.Settings.Font, brush, x, measures.XAxisSize.Height - textSize.Height - 3, strFormat);
                    }
                }
            }
        }

        // Draw Vector Objects
        internal void DrawVisualObjects(Graphics g, IChartMeasures measures)
        {
            // Every visual object that implements IChartTool gets the chance to paint on the axis.
            foreach (Object o in myChartContext.VisualObjectManager.GetVisualObjects(true))
            {
                if (o is IChartTool)
                {
                    ((IChartTool)o).XAxisPaintHook(g, measures);
                }
            }
        }

        #region events

        /// <summary>
        /// Empty override: the base mouse handling is not invoked for this control.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            
            // Paint order sets stacking: background, then labels, then tool overlays, then
            // selection, with the active tool drawn last on top.
            DrawBackgroundAndLine(e.Graphics, e.ClipRectangle, myChartContext.Measures);
            DrawValueScale(e.Graphics, e.ClipRectangle, myChartContext.Measures);
            DrawVisualObjects(e.Graphics, myChartContext.Measures);

            if (myChartContext.SelectionManager.SelectedObject == this)
            {
                if (myChartContext.Settings.DrawSelectionRectangles)
                {
                    // check if title labels is visible
                    Rectangle rect = ClientRectangle;
                    // In label style, the selection frame stops 3 px before the title or the real
                    // axis width, whichever is nearer: real width 551 and title 480 px from the
                    // axis's left give 477.
                    if (myChartContext.Settings.AxisTitleStyle == EAxisTitlesStyle.Labels)
                    {
                        rect.Width = Math.Min(myChartContext.Measures.XAxisRealWidth,
                                              myChartContext.XTitle.Left - Left) - 3;
                    }

                    DrawSelectionRectangle(e.Graphics, rect);
                }
            }
            // The active tool paints again after everything else, so it stays visible above labels
            // and selection.
            if (myChartContext.ActiveTool != null)
            {
                // paint tool on the top
                myChartContext.ActiveTool.XAxisPaintHook(e.Graphics, myChartContext.Measures);
            }
        }

        #endregion

    }
}
