/*
 * Screen control owning a ValueScale built with itself as host; the implicit conversion and the
 * ValueScale property return that same instance.
 */
namespace DalleZo.Avalanche.Charts {

    using System.Windows.Forms;

    public class ValueScaleControl : ScreenHost {
        
        private ValueScale myValueScale;

        public ValueScaleControl(LayerGroup layerGroup, ChartColors chartColors) {
            myValueScale = new ValueScale(this, layerGroup, chartColors);
        }

        public static implicit operator ValueScale(ValueScaleControl control) {
            return control.myValueScale;
        }

        public ValueScale ValueScale {
            get { return myValueScale; }
        }
    }
}
