/*
 * Hosts a chart inside a screen control and passes saving through to it; the control can be
 * converted straight to its chart. Resizing an active chart starts a one-shot timer, and the chart
 * and its child controls are invalidated only when that timer ticks, not during every resize
 * event. The timer is created on first need and released when the control is disposed.
 */
using System;
using System.Runtime.Serialization;
using System.Xml;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using DrawingPoint = System.Drawing.Point;

namespace DalleZo.Avalanche.Charts
{
    public class ChartControl : ScreenHost, ISerializable, Saveable
    {
        private CommonTimer myTimer;
        private Chart       myChart;
        public ChartControl()
            : base()
        {
            // The chart is given this control as its host, so it exists for the control's whole
            // lifetime and every other member can read it.
            myChart = new Chart(this);
        }
        public ChartControl(
            Kit kit,
            XmlReader reader,
            IdToObjectMap sharedObjects,
            SimpleTimeSeriesProperties props)
            : base()
        {
            // Builds the chart from saved XML, the counterpart of Save below; the shared-object
            // map resolves references that other saved objects also hold.
            myChart = new Chart(kit, this, reader, sharedObjects, props);
        }
        /// <summary>
        /// Lets a ChartControl be passed wherever a Chart is expected, with no explicit call to the
        /// Chart property.
        /// </summary>
        public static implicit operator Chart(ChartControl control)
        {
            return control.myChart;
        }
        public Chart Chart => myChart;

        /// <summary>
        /// Writes the chart, which the reading constructor reads back.
        /// </summary>
        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, DalleZo.Utility.Undo.ObjectPathManager pathManager)
        {
            myChart.Save(writer, sharedObjects, pathManager);
        }

        public ChartColors ChartColors => myChart.ChartColors;

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Inactive charts start no timer, so they are not repainted after a resize. Mono also
            // resizes the control when the chart's constructor creates its handle, before there
            // is a chart.
            if (myChart != null && myChart.IsActive)
            {
                RestartTimer();
            }
        }

        /// <summary>
        /// Creates the timer on first use and reuses it after that, so a run of resizes never piles
        /// up several timers.
        /// </summary>
        private void RestartTimer()
        {
            if (myTimer == null)
            {
                // The tick handler stops the timer itself, so each restart ends in at most one
                // repaint.
                myTimer = new CommonTimer(150, OnTimerTick);
                myTimer.Circular = false;
            }
            myTimer.Restart();
        }
        private void DestroyTimer()
        {
            if (myTimer != null)
            {
                myTimer.Stop();
                myTimer.Dispose();
                myTimer = null;
            }
        }

        /// <summary>
        /// Stops the timer before invalidating, so the repaint happens once rather than on every
        /// interval; passing true also invalidates child controls.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            myTimer.Stop();
            Invalidate(true);
        }

        /// <summary>
        /// Only the managed timer is released, and only on an explicit dispose, never from a
        /// finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DestroyTimer();
            }
            base.Dispose(disposing);
        }
    }
}
