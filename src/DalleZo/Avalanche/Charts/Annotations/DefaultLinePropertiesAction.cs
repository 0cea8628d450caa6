using System;
using System.Drawing;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Makes a colour, width, extension and the showing of end point prices the defaults of new
	/// lines; undoing restores the defaults it replaced.
	/// </summary>
	[Serializable]
	public class DefaultLinePropertiesAction : DoAndUndoUserAction
	{
		private readonly Color myColor;
		private readonly int myWidth;
		private readonly LineExtension myExtension;
		private readonly bool myDisplayPrices;

		public DefaultLinePropertiesAction(Color color, int width, LineExtension extension, bool displayPrices)
		{
			myColor = color;
			myWidth = width;
			myExtension = extension;
			myDisplayPrices = displayPrices;
		}

		protected override DoAndUndoUserAction Perform()
		{
			DefaultLinePropertiesAction undo = new DefaultLinePropertiesAction(LineObject.ourColor, LineObject.ourLineWidth,
				LineObject.ourExtend, LineObject.ourDisplayEndPointPrices);
			LineObject.ourColor = myColor;
			LineObject.ourLineWidth = myWidth;
			LineObject.ourExtend = myExtension;
			LineObject.ourDisplayEndPointPrices = myDisplayPrices;
			return undo;
		}

		public override string GetActionName()
		{
			return "Change Default Line Properties";
		}
	}
}
