/*
 * Changes a Colored target's Color as an undoable step. Perform writes the new color and returns a
 * new action with the new and current colors swapped. Running that action reverts the change and
 * returns the redo.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class ChangeColorAction : DoAndUndoUserAction
	{
		[SerializeReferenceOnly]
		private DalleZo.Utility.Colored myColored = null;
		
		private System.Drawing.Color myNewColor;
		
		private System.Drawing.Color myCurrentColor;

		public ChangeColorAction(DalleZo.Utility.Colored colored,
			System.Drawing.Color newColor, System.Drawing.Color currentColor)
		{
			myColored = colored;
			myNewColor = newColor;
			myCurrentColor = currentColor;
		}

		protected override DoAndUndoUserAction Perform()
		{
			myColored.Color = myNewColor;
			// currentColor, as given by the caller, is the color the inverse action writes back.
			return new ChangeColorAction(myColored, myCurrentColor, myNewColor);
		}

		public override string GetActionName()
		{
			return "Change object color";
		}
	}
}
