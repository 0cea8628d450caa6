/*
 * Records a color, width and dash style change to one horizontal line as an undoable step.
 * Performing it swaps the stored values onto the line and returns an action holding the replaced
 * ones.
 */
using System;
using System.Drawing.Drawing2D;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class ChangeHorizontalLineAction : DoAndUndoUserAction
	{
		public ChangeHorizontalLineAction(HorizontalLine line, System.Drawing.Color color, float width, DashStyle style) : base()
		{
			this.myLine = line;
			this.myColor = color;
			this.myWidth = width;
			this.myDashStyle = style;
		}

		protected override DoAndUndoUserAction Perform()
		{
			// The old values are read before any assignment, so the inverse action captures the
			// line as it was.
			System.Drawing.Color oldColor = myLine.Color;
			float oldWidth = myLine.Width;
			DashStyle oldStyle = myLine.DashStyle;
			myLine.Color = this.myColor;
			myLine.Width = this.myWidth;
			myLine.DashStyle = this.myDashStyle;
			return new ChangeHorizontalLineAction(myLine, oldColor,oldWidth,oldStyle);
		}
		public override string GetActionName()
		{
			return "Change horizontal line";
		}
		
		[SerializeReferenceOnly]
		private HorizontalLine myLine;
		
		private System.Drawing.Color myColor;
		private float myWidth;
		private DashStyle myDashStyle;
	}
}
