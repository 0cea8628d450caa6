namespace DalleZo.Avalanche.Charts {
    /// <summary>
    /// The labelled values of a scale: labels run from From up to To, Step apart. It is a value, so
    /// two ranges with the same bounds and step are equal.
    /// </summary>
    public struct ValueScaleRange {
        private readonly double myFrom;
        private readonly double myTo;
        private readonly double myStep;

        public ValueScaleRange(double from, double to, double step) {
            myFrom = from;
            myTo = to;
            myStep = step;
        }

        public double From {
            get { return myFrom; }
        }

        public double To {
            get { return myTo; }
        }

        public double Step {
            get { return myStep; }
        }
    }
}
