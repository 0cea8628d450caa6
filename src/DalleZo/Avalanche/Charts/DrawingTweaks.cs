/*
 * Supplies static drawing metrics for charts: a narrowed bar width, hit-testing tolerances taken
 * from the system double-click area, and a fixed highlight size.
 */
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts {
    public class DrawingTweaks {
        public static int GetUsefulBarWidth(int barWidth) {
            if (barWidth>2) {
                // Removes a third, rounded down: width 9 gives 6 and width 3 gives 2, while widths
                // of 2 or less come back unchanged.
                return barWidth-(barWidth/3);
            }else {
                return barWidth;
            }
        }

        public static int HitTestingToleranceX {
            get {
                return (SystemInformation.DoubleClickSize.Width);
            }
        }

        public static int HitTestingToleranceY {
            get {
                return (SystemInformation.DoubleClickSize.Height);
            }
        }

        public static int HighlightSize {
            get {
                return (7);
            }
        }
	}
}
