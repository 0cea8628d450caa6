/*
 * Mouse and keyboard tool for a chart layer group. A left-button drag scrolls the time scale
 * sideways and shifts manually scaled value scales up or down, Tab and Shift+Tab move focus among
 * visual objects, and Escape jumps to the last time with autoscaling. A drag runs OnDragStart,
 * then any number of OnDrag calls, then OnDragEnd or OnDragInterrupted. The start stores the mouse
 * point, time scale position and value scale ranges in fields, and each later call recomputes from
 * those snapshots. OnDragEnd records the before and after state as an undoable
 * DragLayerGroupAction.
 */
using System.Windows.Forms;

using System.Drawing;

using System;
using DalleZo.Utility.Undo;
using DalleZo.Utility;
using System.Collections;

namespace DalleZo.Avalanche.Charts
{
    public class ChartScrollingAndScalingTool : ChartScalingTool
    {
        /// <summary>
        /// Mouse location where the current drag began; every drag step measures its offsets from
        /// this point, not from the previous mouse event.
        /// </summary>
        Point myCurrentOperationInitialPoint;
        /// <summary>
        /// True only between an accepted OnDragStart and the following OnDragEnd or
        /// OnDragInterrupted; OnDrag and OnDragEnd leave the scales alone while it is false.
        /// </summary>
        bool myIsLayerScrollingInProgress = false;
        /// <summary>
        /// Time scale position at drag start; it is the baseline for horizontal offsets, the undo
        /// state, and what OnDragInterrupted restores.
        /// </summary>
        TimeScalePosition myInitialTimeScaleDragReferenceTime;
        /// <summary>
        /// Starting ranges of the value scales that were neither autoscaling nor locked at drag
        /// start; it is null outside a drag.
        /// </summary>
        ValueScaleRangeInfo[] myValueScaleToInitialRangeMap;
        private ChartContext myContext;
        /// <summary>
        /// When true, every value scale of every layer group in the context is locked for the
        /// length of a drag, not only the scales of the dragged group.
        /// </summary>
        bool myLockScalesDuringDrag = false;

        //################################################################
        public ChartScrollingAndScalingTool(ChartContext context)
            : base(context)
        {
            myContext = context;
        }
        //################################################################
        public override void OnSelected()
        {
            base.OnSelected();
        }

        //################################################################
        public override bool IsLayerInputKey(LayerGroup layerGroup, Keys k)
        {
            // Tab and Shift+Tab are claimed so the group can move focus among its objects; other
            // keys are claimed when the time scale or the top layer's value scale accepts them.
            switch (k)
            {
                case Keys.Tab:
                // LButton | Back has the same numeric value as Tab, so this combination is
                // Shift+Tab.
                case Keys.LButton | Keys.Back | Keys.Shift:
                    return true;
                default:
                    return IsTimeScaleInputKey(layerGroup.TimeScale, k) ||
                         IsValueScaleInputKey(layerGroup.TopLayer.ValueScale, k);
            }
        }

        //################################################################

        public override void OnKeyDown(LayerGroup layerGroup, KeyEventArgs key)
        {
            // While the time scale is stretched with stretchable content, time scale keys are
            // swallowed here and have no effect.
            if (ChartScalingTool.IsTimeScaleStretchedAndWithSomethingActuallyStretchableInIt(layerGroup.TimeScale) && IsTimeScaleInputKey(layerGroup.TimeScale, key.KeyCode))
            {
                return;
            }
            if (key.KeyData == Keys.Tab)
            {
                // Focus moves to the object after the focused one; with nothing focused, goNext
                // starts true and the first object visited gets focus. Layers go from highest
                // index down, each one's VisualObjects before VisualObjectsBelowGrid, each in list
                // order. Example: layer 1 holds A and B, and layer 0 holds C; with B focused,
                // goNext turns true at B and C is chosen.
                bool goNext = layerGroup.FocusedObject == null;
                VisualObject firstNotNullObject = null;
                for (int i = layerGroup.Layers.Count - 1; i >= 0; --i)
                {
                    Layer layer = layerGroup.GetLayer(i);

                    IList curList = null;
                    for (int j = 0; j < 2; j++)
                    {
                        // On the first pass curList is null and so differs from VisualObjects,
                        // which is taken first; the second pass takes VisualObjectsBelowGrid.
                        curList = curList == layer.VisualObjects ? layer.VisualObjectsBelowGrid : layer.VisualObjects;
                        for (int k = 0; k < curList.Count; k++)
                        {
                            VisualObject curObject = (VisualObject)curList[k];
                            if (goNext)
                            {
                                firstNotNullObject = curObject;
                                // The goto leaves all three nested loops as soon as the next
                                // object is found.
                                goto exitFor;
                            }
                            else if (curObject == layerGroup.FocusedObject)
                            {
                                goNext = true;
                            }
                        }
                    }
                }

            exitFor:
                layerGroup.FocusedObject = firstNotNullObject;
                // Null means no object follows the focused one (or the focused object is not in
                // any list), so focus is cleared and leaves the chart for the next control.
                if (firstNotNullObject == null)
                {
                    layerGroup.SelectNextControl();
                }
            }
            else if (key.KeyData == (Keys.LButton | Keys.Back | Keys.Shift))
            {
                // Shift+Tab with nothing focused leaves the chart for the previous control at
                // once.
                if (layerGroup.FocusedObject == null)
                {
                    layerGroup.SelectPreviousControl();
                    return;
                }
                else
                {
                    bool goNext = layerGroup.FocusedObject == null;
                    VisualObject firstNotNullObject = null;
                    // Shift+Tab walks layers in ascending index order, the reverse of Tab's layer
                    // order, and also reverses the list and object order inside each layer.
                    for (int i = 0; i < layerGroup.Layers.Count; i++)
                    {
                        Layer layer = layerGroup.GetLayer(i);
                        IList curList = null;

                        for (int j = 0; j < 2; j++)
                        {
                            // The first pass takes VisualObjectsBelowGrid, because null differs
                            // from it; the second pass takes VisualObjects.
                            curList = curList == layer.VisualObjectsBelowGrid ? layer.VisualObjects : layer.VisualObjectsBelowGrid;
                            if (!goNext)
                            {
                                goNext = layerGroup.FocusedObject == null;
                            }
                            for (int k = curList.Count - 1; k >= 0; k--)
                            {
                                VisualObject curObject = (VisualObject)curList[k];
                                if (goNext)
                                {
                                    firstNotNullObject = curObject;
                                    goto exitFor;
                                }
                                else if (curObject == layerGroup.FocusedObject)
                                {
                                    goNext = true;
                                }
                            }
                        }
                    }

                // If the focused object is first in Tab order, focus is cleared but the control
                // keeps focus; the next Shift+Tab then goes to the previous control through the
                // null check above.
                exitFor:
                    layerGroup.FocusedObject = firstNotNullObject;
                }
            }
            else if (IsTimeScaleInputKey(layerGroup.TimeScale, key.KeyCode))
            {
                // Time scale keys go to the TimeScale overload of OnKeyDown; any other key goes to
                // the base handler.
                OnKeyDown(layerGroup.TimeScale, key);
            }
            else
            {
                base.OnKeyDown(layerGroup, key);
            }
        }

        /// <summary>
        /// Returns the pixel offset from position to the neighbouring bar on the left or right. The
        /// x is mapped to a bar time and back, giving that bar's x. If it equals position, the bar
        /// before it is used for the left offset. Example: bars at x 100, 110 and 120, with
        /// position 110 mapping back to 110: left is 100 - 110 = -10, and right is 120 - 110 = 10.
        /// </summary>
        private int GetProperPosition(LayerGroup layerGroup, int position, bool left)
        {
            int temp = 0;
            using (Graphics g = layerGroup.Host.CreateGraphics())
            {

                TimeScaleRenderingContext trc = layerGroup.TimeScale.GetTimeScaleRenderingContext(g, layerGroup.Host.RenderingContext);
                DateTime currentBarTime = trc.XTODateTime(position);
                int currentPosition = trc.DateTimeToX(currentBarTime);
                DalleZo.Avalanche.TimeSeriesSuite.TimeIterator curIterator = trc.TimelineRef.GetSmallerOrEqualTimeIterator(currentBarTime);
                int leftDiff = currentPosition - position;

                if (leftDiff == 0)
                {
                    curIterator.Decrement();
                    leftDiff = trc.DateTimeToX(curIterator.Time) - position;
                    // This step undoes the Decrement, so that the Increment below reaches the bar
                    // after the current one rather than the current bar itself.
                    curIterator.Increment();
                }

                curIterator.Increment();
                int rightDiff = trc.DateTimeToX(curIterator.Time) - position;

                temp = left ? leftDiff : rightDiff;
            }
            return temp;
        }

        //################################################################
        public override void OnControlEnteredByTabOrShiftTab(LayerGroup layerGroup, bool shift)
        {
            if (!shift)
            {
                // When entered by Tab, focus is cleared, so the first Tab pressed inside starts
                // from the first object in Tab order.
                layerGroup.FocusedObject = null;
            }
            else
            {
                // The break leaves only the inner loop, so each later layer with objects
                // overwrites the choice. The object kept is element 0 of the highest-index layer
                // that has any, with VisualObjects taking precedence over VisualObjectsBelowGrid;
                // with no objects at all, focus is unchanged.
                for (int i = 0; i < layerGroup.Layers.Count; i++)
                {
                    Layer layer = layerGroup.GetLayer(i);

                    IList curList = null;
                    for (int j = 0; j < 2; j++)
                    {
                        curList = curList == layer.VisualObjects ? layer.VisualObjectsBelowGrid : layer.VisualObjects;
                        if (curList.Count > 0)
                        {
                            VisualObject firstObject = (VisualObject)curList[0];
                            layerGroup.FocusedObject = firstObject;
                            break;
                        }
                    }
                }
            }
        }
        //################################################################

        public override bool IsLayerInputChar(LayerGroup layerGroup, char c)
        {
            // Escape is the only character this tool claims from the layer group.
            return c == (char)Keys.Escape;
        }

        public override void OnKeyPress(LayerGroup layerGroup, KeyPressEventArgs key)
        {
            if (key.KeyChar == (char)Keys.Escape)
            {
                // Escape jumps to the last time and autoscales each unlocked value scale; locked
                // scales keep their range.
                layerGroup.TimeScale.GoToLastTime();
                foreach (ValueScale vs in layerGroup.ValueScales)
                {
                    if (vs.IsLocked)
                        continue;
                    vs.SetAutoscale();
                }
                key.Handled = true;
            }
            else
            {
                base.OnKeyPress(layerGroup, key);
            }
        }

        //################################################################

        public override ECanDrag CanDrag(LayerGroup layerGroup, MouseEventArgs args)
        {
            // Only left-button drags are handled, and they are handled inside the chart; other
            // buttons cannot start a drag.
            if (args.Button == MouseButtons.Left)
                return ECanDrag.Internal;
            return ECanDrag.No;
        }

        public override void OnDragStart(LayerGroup layerGroup, MouseEventArgs args)
        {
            // A stretched time scale with every layer autoscaling leaves no axis to move, the same
            // case in which the cursor shows NoMovementArrow. The flag stays false here, so later
            // drag calls change nothing.
            if (ChartScalingTool.IsTimeScaleStretchedAndWithSomethingActuallyStretchableInIt(layerGroup.TimeScale) && IsAllAutoscaling(layerGroup))
            {
                return;
            }
            myIsLayerScrollingInProgress = true;
            myCurrentOperationInitialPoint = new Point(args.X, args.Y);

            using (Graphics g = layerGroup.Host.CreateGraphics())
            {
                myInitialTimeScaleDragReferenceTime = new TimeScalePosition(layerGroup.TimeScale);
                // Locking happens before the range snapshot, and the snapshot skips scales whose
                // IsLocked is true.
                LockScalesDuringDragIfRequired(g);
                myValueScaleToInitialRangeMap = GetCurrentValueScaleRanges(g, layerGroup);
            }

            SetLayerGroupCursor(layerGroup, args);
        }

        private void LockScalesDuringDragIfRequired(Graphics g)
        {
            // Unlocking at drag end reads the same flag, which is why LockScalesDuringDrag cannot
            // change while a drag is in progress.
            if (myLockScalesDuringDrag)
            {
                foreach (LayerGroup layerGroup in myContext.LayerGroups)
                {
                    foreach (ValueScale valueScale in layerGroup.ValueScales)
                    {
                        valueScale.LockScale(g, myContext.TimeScale.Host.RenderingContext);
                    }
                }
            }
        }

        private void UnlockScalesDuringDragIfRequired()
        {
            if (myLockScalesDuringDrag)
            {
                foreach (LayerGroup layerGroup in myContext.LayerGroups)
                {
                    foreach (ValueScale valueScale in layerGroup.ValueScales)
                    {
                        valueScale.UnlockScale(myContext.TimeScale.Host.RenderingContext);
                    }
                }
            }
        }

        private ValueScaleRangeInfo[] GetCurrentValueScaleRanges(LayerGroup layerGroup)
        {
            using (Graphics g = layerGroup.Host.CreateGraphics())
            {
                return GetCurrentValueScaleRanges(g, layerGroup);
            }
        }

        /// <summary>
        /// Captures the displayed min and max of each value scale that is neither autoscaling nor
        /// locked; these are the scales a drag moves and the undo action restores. The array is
        /// empty when no scale qualifies.
        /// </summary>
        private ValueScaleRangeInfo[] GetCurrentValueScaleRanges(Graphics g, LayerGroup layerGroup)
        {
            ArrayList list = new ArrayList();
            foreach (ValueScale vs in layerGroup.ValueScales)
            {
                if (!vs.Autoscale && !vs.IsLocked)
                {
                    ValueScaleRenderingContext vsrc = vs.GetValueScaleRenderingContext(g, vs.Host.RenderingContext);
                    list.Add(new ValueScaleRangeInfo(vs, new DoubleRange(vsrc.MinValue, vsrc.MaxValue)));
                }
            }
            return (ValueScaleRangeInfo[])list.ToArray(typeof(ValueScaleRangeInfo));
        }

        public override void OnDragEnd(LayerGroup layerGroup, MouseEventArgs args)
        {
            if (myIsLayerScrollingInProgress)
            {
                // The final mouse position is applied once more before the scales are unlocked and
                // the end state is read.
                PerformLayerGroupDrag(layerGroup, args);
                UnlockScalesDuringDragIfRequired();

                // The end snapshot must have as many entries as the start snapshot, because
                // DragLayerGroupAction checks the two lengths in its constructor.
                ValueScaleRangeInfo[] currentPositions = GetCurrentValueScaleRanges(layerGroup);

                TimeScalePosition newTimeScalePosition = new TimeScalePosition(layerGroup.TimeScale);
                // The action gets the start snapshots as its current state and the end snapshots
                // as its new state, so undoing it returns to where the drag began.
                UndoBuffer.Get.Execute(new DragLayerGroupAction(layerGroup.TimeScale, myInitialTimeScaleDragReferenceTime, newTimeScalePosition, myValueScaleToInitialRangeMap, currentPositions));

                myIsLayerScrollingInProgress = false;
            }
            SetLayerGroupCursor(layerGroup, args);
            // The map is cleared even when no drag was in progress.
            myValueScaleToInitialRangeMap = null;
        }

        public override void OnDrag(LayerGroup layerGroup, MouseEventArgs args)
        {
            if (myIsLayerScrollingInProgress)
            {
                PerformLayerGroupDrag(layerGroup, args);
            }
            SetLayerGroupCursor(layerGroup, args);
        }

        private void PerformLayerGroupDrag(LayerGroup layerGroup, MouseEventArgs args)
        {
            int x = args.X;
            // Positions come from the drag start each time, not from the previous event, so
            // repeated OnDrag calls do not build up rounding drift.
            int horizontaldiff = x - myCurrentOperationInitialPoint.X;

            using (Graphics g = layerGroup.Host.CreateGraphics())
            {
                TimeScaleRenderingContext trc = layerGroup.TimeScale.GetTimeScaleRenderingContext(g, layerGroup.Host.RenderingContext);
                int initialPosition = trc.DateTimeToX(myInitialTimeScaleDragReferenceTime.ReferenceTime);
                // Dragging right moves the reference time earlier. Example: with the start
                // reference at x 400 and the mouse moved 50 pixels right, the new reference time
                // is the time at x 350.
                DateTime newPosition = trc.XTODateTime(initialPosition - horizontaldiff);
                layerGroup.TimeScale.ReferenceTime = newPosition;

                foreach (ValueScaleRangeInfo curPair in myValueScaleToInitialRangeMap)
                {
                    ValueScale curVS = curPair.ValueScale;
                    DoubleRange initialRange = curPair.Range;

                    ValueScaleRenderingContext vsrc = curVS.GetValueScaleRenderingContext(g, curVS.Host.RenderingContext);

                    int startDragY = args.Y;

                    int verticaldiff = startDragY - myCurrentOperationInitialPoint.Y;
                    // Plot height excludes the top and bottom margins; the vertical offset is
                    // scaled against it.
                    float curHeight = vsrc.ClientSize.Height - vsrc.TopMargin - vsrc.BottomMargin;
                    double initialDataRangeLen = initialRange.To - initialRange.From;
                    // This holds the total value offset for the whole drag, not a per-pixel rate,
                    // and the same offset is added to both ends so the range length is kept.
                    // Example: with range 0 to 100, a plot height of 200 and a drag 20 pixels
                    // down, the offset is 10 and the new range is 10 to 110.
                    double curDataValuesPerPixel = initialDataRangeLen * verticaldiff / curHeight;

                    curVS.SetRange(initialRange.From + curDataValuesPerPixel, initialRange.To + curDataValuesPerPixel);
                }
            }

            // Called once, after the time scale and all the value scales have been changed.
            layerGroup.TimeScale.UpdateWithDependants();
        }

        //################################################################

        public override void OnMouseMove(LayerGroup layerGroup, MouseEventArgs args)
        {
            base.OnMouseMove(layerGroup, args);
            SetLayerGroupCursor(layerGroup, args);
        }

        //################################################################

        protected virtual void SetLayerGroupCursor(LayerGroup layerGroup, MouseEventArgs args)
        {
            // The cursor shows which axes a drag can move. A stretched time scale allows no
            // horizontal movement, and all layers autoscaling allows no vertical movement. Both
            // together give NoMovementArrow, and neither gives FourDirectionsArrow.
            bool isAllAutoscaling = IsAllAutoscaling(layerGroup);

            if (ChartScalingTool.IsTimeScaleStretchedAndWithSomethingActuallyStretchableInIt(layerGroup.TimeScale))
            {
                if (isAllAutoscaling)
                {
                    layerGroup.Cursor = CustomCursors.NoMovementArrow;
                }
                else
                {
                    layerGroup.Cursor = CustomCursors.VerticalTwoDirectionsArrow;
                }
            }
            else
            {
                if (isAllAutoscaling)
                {
                    layerGroup.Cursor = CustomCursors.HorizontalTwoDirectionsArrow;
                }
                else
                {
                    layerGroup.Cursor = CustomCursors.FourDirectionsArrow;
                }
            }
        }

        //################################################################

        private bool IsAllAutoscaling(LayerGroup layerGroup)
        {
            // Checks each layer's own value scale and returns true for a group with no layers.
            foreach (Layer layer in layerGroup.Layers)
            {
                if (!layer.ValueScale.Autoscale)
                {
                    return false;
                }
            }
            return true;
        }

        //################################################################
        public virtual void OnDragInterrupted(LayerGroup layerGroup, MouseEventArgs args)
        {
            // Only the time scale is put back to its drag-start position, and no undo action is
            // recorded.
            if (myIsLayerScrollingInProgress)
            {
                myIsLayerScrollingInProgress = false;
                UnlockScalesDuringDragIfRequired();
                myInitialTimeScaleDragReferenceTime.SetIn(layerGroup.TimeScale);
                myValueScaleToInitialRangeMap = null;
            }
        }

        //################################################################
        public bool IsLayerDragInProgress
        {
            get { return myIsLayerScrollingInProgress; }
        }

        public bool LockScalesDuringDrag
        {
            set
            {
                // The lock mode cannot change while a drag is in progress, because the lock at
                // drag start and the unlock at drag end both read this flag.
                Param.Check(!myIsLayerScrollingInProgress);
                myLockScalesDuringDrag = value;
            }
            get { return myLockScalesDuringDrag; }
        }
        //################################################################

        [Serializable]
        private class DragLayerGroupAction : DoAndUndoUserAction
        {
            /// <summary>
            /// Perform applies the new time position and value ranges, then returns the same action
            /// with the state pairs swapped, so undo and redo alternate between the two states.
            /// Only the scales listed in the new-state array are given ranges.
            /// </summary>
            [SerializeReferenceOnly]
            private TimeScale myTimeScale;

            private TimeScalePosition myCurrentPos;
            private TimeScalePosition myNewPos;

            private ValueScaleRangeInfo[] myCurrentScalePositions;
            private ValueScaleRangeInfo[] myNewScalePositions;

            public DragLayerGroupAction(TimeScale timeScale, TimeScalePosition currentPos, TimeScalePosition newPos, ValueScaleRangeInfo[] currentScalePositions, ValueScaleRangeInfo[] newScalePositions)
            {
                Param.Check(currentScalePositions.Length == newScalePositions.Length);
                myTimeScale = timeScale;
                myCurrentPos = currentPos;
                myNewPos = newPos;
                myCurrentScalePositions = currentScalePositions;
                myNewScalePositions = newScalePositions;
            }

            protected override DoAndUndoUserAction Perform()
            {
                myNewPos.SetIn(myTimeScale);
                foreach (ValueScaleRangeInfo currRangeInfo in myNewScalePositions)
                {
                    currRangeInfo.ValueScale.SetRange(currRangeInfo.Range.From, currRangeInfo.Range.To);
                }
                return new DragLayerGroupAction(myTimeScale, myNewPos, myCurrentPos, myNewScalePositions, myCurrentScalePositions);
            }

            public override string GetActionName()
            {
                return "Drag Layer Group";
            }
        }

        //################################################################
        [Serializable]
        private class ValueScaleRangeInfo
        {
            [SerializeReferenceOnly]
            public readonly ValueScale ValueScale;
            public readonly DoubleRange Range;

            public ValueScaleRangeInfo(ValueScale vs, DoubleRange r)
            {
                ValueScale = vs;
                Range = r;
            }
        }
    }
}
