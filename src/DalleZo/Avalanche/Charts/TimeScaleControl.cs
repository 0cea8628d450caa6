/*
 * Screen control that builds its TimeScale in the constructor, passing itself as the hosting
 * control; the implicit conversion lets the control be used wherever a TimeScale is expected.
 */
using DalleZo.Avalanche.TimeSeriesSuite;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts {
    public class TimeScaleControl : ScreenHost {
        
        private TimeScale myTimeScale;

        public TimeScaleControl(TimeSeriesProperties timeSeriesProperties, ChartContext chartContext, SelectionManager selectionManager) {
            myTimeScale = new TimeScale(this, timeSeriesProperties, chartContext, selectionManager);
        }

        public static implicit operator TimeScale(TimeScaleControl control) {
            return control.myTimeScale;
        }

        public TimeScale TimeScale {
            get { return myTimeScale; }
        }
    }
}
