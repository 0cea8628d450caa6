/*
 * Pairs a screen control with the LayerGroup it creates, handing itself to the group as host; the
 * implicit conversion and the property both return that one group instance.
 */
namespace DalleZo.Avalanche.Charts {

    public class LayerGroupControl : ScreenHost {

        private readonly LayerGroup myLayerGroup;

        public LayerGroupControl(TimeScale timeScale, SelectionManager selectionManager, ChartColors chartColors, ChartContext chart) {
            myLayerGroup = new LayerGroup(this, timeScale, selectionManager, chartColors, chart);
        }

        public static implicit operator LayerGroup(LayerGroupControl control) {
            return control.myLayerGroup;
        }

        public LayerGroup LayerGroup {
            get { return myLayerGroup; }
        }
    }
}
