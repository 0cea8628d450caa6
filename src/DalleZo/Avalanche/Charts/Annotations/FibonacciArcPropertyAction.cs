/*
 * An undoable user action that applies a percent set, control-line visibility and control-line
 * colour to one arc object. PerformUserAction first captures the current state in a
 * FibonacciArcUndoPropertyAction, then writes the new values, asks the layer to refresh and
 * returns that capture as the undo step.
 */
using System;
using System.Drawing;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// User action that changes Fibonacci arc properties
	/// </summary>
	[Serializable]
	public class FibonacciArcPropertyAction : UserAction
	{
        [SerializeReferenceOnly]
        private FibonacciArcObject myOwner;
		private Color myColor;
		private bool myShowControlLine;
        /// <summary>
        /// Fixed at three entries; CopyTo throws if the percents passed to the constructor are
        /// longer than this.
        /// </summary>
        private double[] myPercents = new double[3];


        public FibonacciArcPropertyAction(FibonacciArcObject owner, double[] percents, bool showControlLine,Color clr)
		{
			Param.NotNull(owner);
            Param.NotNull(percents);

            percents.CopyTo(myPercents, 0);

            myShowControlLine = showControlLine;
			myColor = clr;
			myOwner = owner;
		}

		public UndoAction PerformUserAction()
		{
			// Built before any change so it records the old percents, visibility and colour.
			FibonacciArcUndoPropertyAction retVal = new FibonacciArcUndoPropertyAction(this, myOwner);

            for (int i = 0; i < myPercents.Length; i++)
            {
                myOwner.SetPercent(myPercents[i], i);  
            }

            myOwner.ShowControlLine = myShowControlLine;
			myOwner.ControlLine.Color = myColor;
			// Requires the owner to be connected, because Layer is null otherwise.
			myOwner.Layer.OnDataChanged();

            return retVal;
		}

		public string GetActionName()
		{
			return "Change Fibonacci Arc Properties";
		}

		public FibonacciArcObject Owner
		{
			get { return myOwner; }
		}
	}
}
