using System;
using System.Drawing;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Changes the default control-line settings shared by all speed arcs. Instances read these
	/// statics only when ApplyDefault runs, so arcs already drawn keep their settings.
	/// </summary>
	[Serializable]
	public class DefaultSpeedArcPropertyAction : DoAndUndoUserAction
	{
		private bool myDisplayControlLine;
		private Color myLineColor;

		/// <summary>
		/// Initializes a new instance of the <see cref="DefaultSpeedArcPropertyAction"/> class.
		/// </summary>
		/// <param name="displayControlLine">if set to <c>true</c> [display control line].</param>
		/// <param name="color">The color.</param>
		public DefaultSpeedArcPropertyAction(bool displayControlLine, Color color)
		{
			myDisplayControlLine = displayControlLine;
			myLineColor = color;
		}

		/// <summary>
		/// Performs the specified action (do or undo) returning the action to reverse it.
		/// </summary>
		/// <returns></returns>
		protected override DoAndUndoUserAction Perform()
		{
			// save a return value
			bool oldShowControlValue	= SpeedArcObject.ourSpeedDisplayControlLine;
			// The current statics are captured before they are overwritten, so the returned action
			// restores exactly what this one replaced.
			Color	oldLineColor		= SpeedArcObject.ourSpeedControlLineColor;
			// Apply the value
			SpeedArcObject.ourSpeedDisplayControlLine	= myDisplayControlLine;
			SpeedArcObject.ourSpeedControlLineColor		= myLineColor;
			// return an action that will undo this action
			return new DefaultSpeedArcPropertyAction(oldShowControlValue, oldLineColor);
		}

		/// <summary>
		/// Returns the user defined name of this action.
		/// </summary>
		/// <returns></returns>
		public override string GetActionName()
		{
			return "Change Default Speed Arc Properties";
		}
	}
}
