/*
 * Two exception types that only pass a message, and optionally a cause, to System.Exception, so
 * chart and simulation-table failures can be caught apart.
 */
namespace DalleZo.Avalanche.OptionSource {

    public class ChartException : System.Exception {
        public ChartException(string s) : base(s) {
        }

        /// <summary>
        /// Passing the cause through keeps it as InnerException, so its own message and stack trace
        /// stay reachable.
        /// </summary>
        public ChartException(string s, System.Exception innerException) : base(s, innerException) {
        }
    }

    public class SimulationTableException : System.Exception {
        public SimulationTableException(string s) : base(s) {
        }

        public SimulationTableException(string s, System.Exception innerException) : base(s, innerException) {
        }
    }
}
