/*
 * Changes a PlotOwner's plot style as a swap-based undoable action that can be hooked straight to
 * a menu event. Perform sets the new style and returns the inverse, with the two styles exchanged.
 * The two-argument constructor reads the owner's style at construction time as the value to
 * restore.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class ChangePlotStyleAction : DoAndUndoUserAction
	{
		[SerializeReferenceOnly]
		private PlotOwner myPlotOwner = null;
		
		private PlotStyle myNewStyle;
		
		private PlotStyle myCurrentStyle;

		public ChangePlotStyleAction(PlotOwner owner, PlotStyle newStyle)
		{
			myPlotOwner = owner;
			myNewStyle = newStyle;
			// The style is captured here, not when Perform runs, so any change made in between is
			// not what undo restores.
			myCurrentStyle = owner.PlotStyle;
		}
		
		public ChangePlotStyleAction(PlotOwner owner, PlotStyle newStyle,
			PlotStyle currentStyle)
		{
			myPlotOwner = owner;
			myNewStyle = newStyle;
			myCurrentStyle = currentStyle;
		}

		protected override DalleZo.Utility.Undo.DoAndUndoUserAction Perform()
		{
			myPlotOwner.PlotStyle = myNewStyle;
			return new ChangePlotStyleAction(myPlotOwner, myCurrentStyle, myNewStyle);
		}

		public override string GetActionName()
		{
			return "Change Plot Style";
		}

		public void OnMenuOptionSelected(object sender, System.EventArgs args)
		{
			// Choosing the style already in use does nothing, so no empty step is added to the
			// undo buffer.
			if (myPlotOwner.PlotStyle != myNewStyle)
			{
				UndoBuffer.Get.Execute(this);
			}
		}
	}
}
