/*
 * Keeps a history of zoom states for a chart, newest first, so a zoom out can return to the state
 * before the last zoom in. Pushing, popping, zooming out and resetting each change the history and
 * then raise ZoomHistoryChanged. ZoomOut applies the popped bar width and reference time as one
 * composite undo step and then updates the time scale.
 */
using System;
using System.Collections;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	public class ZoomingManager
	{
		public class ZoomData
		{
			public LayerGroup		LayerGroup;
			public DateTime		ReferenceTime;
			public int			AverageBarWidth;
			public ZoomData(
				LayerGroup	layerGroup,
				DateTime		referenceTime,
				int				avgBarWidth)
			{
				LayerGroup = layerGroup;
				this.ReferenceTime = referenceTime;
				this.AverageBarWidth = avgBarWidth;
			}
		}
		public event VoidFunction ZoomHistoryChanged;
		private readonly Chart myChart;
		/// <summary>
		/// Used as a stack with its top at index 0: entries are inserted and removed at the front.
		/// </summary>
		private ArrayList myZooms = new ArrayList();
        public ZoomingManager(Chart chart)
        {
            myChart = chart;
        }
        public bool CanZoomOut => myZooms.Count > 0;

        public void PushZoomInData(LayerGroup layerGroup, DateTime referenceTime, int avgBarWidth)
        {
            myZooms.Insert(0, new ZoomData(layerGroup, referenceTime, avgBarWidth));
            OnZoomHistoryChanged();
        }
        /// <summary>
        /// Popping an empty history does nothing and raises no event.
        /// </summary>
        public void PopZoomInData()
        {
            if (myZooms.Count == 0)
            {
                return;
            }
            myZooms.RemoveAt(0);
            OnZoomHistoryChanged();
        }
        public void ZoomOut()
        {
            if (myZooms.Count == 0)
            {
                return;
            }
            // The entry is removed before it is applied, so CanZoomOut already reflects the
            // shorter history.
            ZoomData zoomData = (ZoomData)myZooms[0];
            myZooms.RemoveAt(0);
            TimeScale timeScale = zoomData.LayerGroup.TimeScale;
            UndoBuffer.Get.BeginCompositeAction("Zoom Out");
            // The starting position is captured before any change, so the reference-time action
            // can record where the scale came from.
            TimeScalePosition fromTimeScalePos = new TimeScalePosition(timeScale);
            UndoBuffer.Get.Execute(
                new ChangeAverageBarWidth(
                    timeScale,
                    timeScale.AverageBarWidth,
                    zoomData.AverageBarWidth));
            // The target position is read after this assignment, so the recorded action runs from
            // the old reference time to the new one.
            timeScale.ReferenceTime = zoomData.ReferenceTime;
            UndoBuffer.Get.Execute(
                new ChangeReferenceTimeAction(
                    timeScale,
                    fromTimeScalePos,
                    new TimeScalePosition(timeScale)));
            // The bar width and reference time changes form one undo step named "Zoom Out".
            UndoBuffer.Get.EndCompositeAction();

            // Dependants are updated once, after the composite action ends, and not after each of
            // its steps.
            timeScale.UpdateWithDependants();
            OnZoomHistoryChanged();
        }
        public void ResetZoomHistory()
        {
            myZooms.Clear();
            OnZoomHistoryChanged();
        }
        private void OnZoomHistoryChanged()
        {
            if (ZoomHistoryChanged != null)
            {
                ZoomHistoryChanged();
            }
        }
	}
}
