/*
 * Sets the alternate color of an AlternateColored target as a self-inverting action. Perform
 * applies the new color and returns a new action with the two colors swapped. Running that result
 * restores the old color and yields the redo in turn.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class ChangeAlternateColorAction : DoAndUndoUserAction
	{
		[SerializeReferenceOnly]
		private AlternateColored myAlternateColored = null;
		
		private System.Drawing.Color myNewColor;
		
		private System.Drawing.Color myCurrentColor;

		public ChangeAlternateColorAction(AlternateColored alternateColored,
			System.Drawing.Color newColor, System.Drawing.Color currentColor)
		{
			myAlternateColored = alternateColored;
			myNewColor = newColor;
			myCurrentColor = currentColor;
		}

		protected override DoAndUndoUserAction Perform()
		{
			myAlternateColored.AlternateColor = myNewColor;
			// The old color comes from the constructor argument, not from the target, so the
			// caller must pass the color actually in effect.
			return new ChangeAlternateColorAction(myAlternateColored, myCurrentColor, myNewColor);
		}

		public override string GetActionName()
		{
			return "Change alternate object color";
		}
	}
}
