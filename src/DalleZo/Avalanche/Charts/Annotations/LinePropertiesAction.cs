/*
 * Applies a line's colour, width, extension and end point price display as one undoable action,
 * then tells the line's layer that its data changed.
 */
using System;
using System.Drawing;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Gives a line its colour, width, extension and the showing of its end point prices; undoing
	/// gives back the ones it had.
	/// </summary>
	[Serializable]
	public class LinePropertiesAction : DoAndUndoUserAction
	{
		[SerializeReferenceOnly]
		private readonly LineItem myLine;
		private readonly Color myColor;
		private readonly int myWidth;
		private readonly LineExtension myExtension;
		private readonly bool myDisplayPrices;

		public LinePropertiesAction(LineItem line, Color color, int width, LineExtension extension, bool displayPrices)
		{
			myLine = line;
			myColor = color;
			myWidth = width;
			myExtension = extension;
			myDisplayPrices = displayPrices;
		}

		protected override DoAndUndoUserAction Perform()
		{
			// The undo action is built from the line's current values before they are overwritten,
			// so performing it restores them and in turn returns an action that reapplies these.
			LinePropertiesAction undo = new LinePropertiesAction(myLine, myLine.Color, myLine.Width,
				myLine.Extension, myLine.DisplayEndPointPrices);
			myLine.Color = myColor;
			myLine.Width = myWidth;
			myLine.Extension = myExtension;
			myLine.DisplayEndPointPrices = myDisplayPrices;
			// A line without an owner, or whose owner has no layer, is still changed, but no layer
			// is notified.
			if (myLine.Owner != null && myLine.Owner.Layer != null)
			{
				myLine.Owner.Layer.OnDataChanged();
			}
			return undo;
		}

		public override string GetActionName()
		{
			return "Change Line Properties";
		}
	}
}
