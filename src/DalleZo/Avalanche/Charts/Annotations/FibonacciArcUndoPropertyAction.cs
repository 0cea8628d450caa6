/*
 * Captures an arc object's control-line colour, visibility and three percents at construction, and
 * PerformUndoAction writes them back, asks the layer to refresh and returns the user action it was
 * built from.
 */
using System;
using System.Drawing;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// undo action that undoes Fibonacci arc properties
	/// </summary>
	[Serializable]
	public class FibonacciArcUndoPropertyAction : UndoAction
	{
		private UserAction myAction;
        [SerializeReferenceOnly]
        private FibonacciArcObject myOwner;
		private Color myColor;
		private bool myShowControlLine;
        private double[] myPercents = new double[3];

        public FibonacciArcUndoPropertyAction(UserAction action, FibonacciArcObject owner)
		{
			Param.NotNull(action);
			Param.NotNull(owner);

			myAction = action;
			myOwner = owner;
			myColor = myOwner.ControlLine.Color;
            myShowControlLine = myOwner.ShowControlLine;
            // CopyTo copies into a fixed three-entry array, so the owner's Percents must have no
            // more than three entries.
            myOwner.Percents.CopyTo(myPercents, 0);
        }

		public string GetActionName()
		{
			return "Change Fibonacci Arc Properties";
		}

		public UserAction PerformUndoAction()
		{
			myOwner.ControlLine.Color = myColor;
            myOwner.ShowControlLine = myShowControlLine;

            for (int i = 0; i < myPercents.Length; i++)
            {
                myOwner.SetPercent(myPercents[i], i);
            }


            myOwner.Layer.OnDataChanged();
			// The returned action is the one that made the change, so it can be performed again
			// after the undo.
			return myAction;
		}
	}
}
