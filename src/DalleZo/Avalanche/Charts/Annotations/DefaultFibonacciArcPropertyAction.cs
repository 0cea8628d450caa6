using System;
using System.Drawing;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// User action that changes default Fibonacci arc properties
	/// </summary>
	[Serializable]
	public class DefaultFibonacciArcPropertyAction : DoAndUndoUserAction
	{
		private bool myDisplayControlLine;
		private Color myLineColor;
        private double[] myPercentRates;

		public DefaultFibonacciArcPropertyAction(bool displayControlLine, Color color, double[] percentRates)
		{
			myDisplayControlLine = displayControlLine;
			myLineColor = color;

            // Copied so later changes to the caller's array do not alter the stored defaults.
            myPercentRates = new double[percentRates.Length];
            Array.Copy(percentRates, myPercentRates, percentRates.Length);
		}

        protected override DoAndUndoUserAction Perform()
		{
            // The previous defaults are captured so the returned action restores them when
            // performed, which makes undo and redo the same operation.
            bool tempDisplayControlLine = FibonacciArcObject.ourDisplayControlLine;
            Color tempLineColor = FibonacciArcObject.ourLineColor;
            double[] tempPercentRates = FibonacciArcObject.ourPercentRates;

            FibonacciArcObject.ourDisplayControlLine = myDisplayControlLine;
            FibonacciArcObject.ourLineColor = myLineColor;
            // The stored array itself becomes the default; new objects clone it in ApplyDefault, so
            // this is not shared with them.
            FibonacciArcObject.ourPercentRates = myPercentRates;

            return new DefaultFibonacciArcPropertyAction(tempDisplayControlLine, tempLineColor, tempPercentRates);
		}

		public override string GetActionName()
		{
			return "Change Default Fibonacci Arc Properties";
		}
	}
}
