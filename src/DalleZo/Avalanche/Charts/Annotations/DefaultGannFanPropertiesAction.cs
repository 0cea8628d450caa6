using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Resources;
using System.Xml.Schema;
using System.Xml.Serialization;

using DalleZo.Avalanche;

using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Summary description for DefaultGannFanPropertiesAction.
	/// </summary>
	[Serializable()]
	public class DefaultGannFanPropertiesAction : DoAndUndoUserAction
	{
		/// <summary>
		/// The four default arrays are held per instance, so each action keeps its own
		/// defaults as set by its constructor.
		/// </summary>
		private float[] myGannAngles;
		private bool[] myVisibleFanLines;
		private Color[] myLineColors;
		private int[] myLineWidths;

		/// <summary>
		/// Creates an instance of DefaultGannFanPropertiesAction
		/// </summary>
		public DefaultGannFanPropertiesAction(float[] gannAngles, bool[] visibleFanLines, Color[] lineColors, int[] lineWidths)
		{
			// Copies are taken so later edits to the caller's arrays do not change the stored
			// defaults; a null argument throws here.
			myGannAngles = new float[gannAngles.Length];
			myVisibleFanLines = new bool[visibleFanLines.Length];
			myLineColors = new Color[lineColors.Length];
			myLineWidths = new int[lineWidths.Length];

			Array.Copy(gannAngles, myGannAngles, gannAngles.Length);
			Array.Copy(visibleFanLines, myVisibleFanLines, visibleFanLines.Length);
			Array.Copy(lineColors, myLineColors, lineColors.Length);
			Array.Copy(lineWidths, myLineWidths, lineWidths.Length);
		}

		protected override DoAndUndoUserAction Perform()
		{
			// Current defaults are captured before being overwritten so the returned action
			// restores them when performed.
			float[]		gas		=	GannFanObject.ourGannAngles;
			bool[]	vfs		=	GannFanObject.ourVisibleFanLines;
			Color[]	lcs		=	GannFanObject.ourLineColors;
			int[]	   lws		=	GannFanObject.ourLineWidths;

			GannFanObject.ourGannAngles = myGannAngles;
			GannFanObject.ourVisibleFanLines = myVisibleFanLines;
			GannFanObject.ourLineColors = myLineColors;
			GannFanObject.ourLineWidths = myLineWidths;

			// The inverse action is built from the old arrays; performing it swaps the defaults
			// back, so do and undo alternate by the same code.
			return new DefaultGannFanPropertiesAction(gas, vfs, lcs, lws);
		}

		/// <summary>
		/// Gets the name of this action.
		/// </summary>
		/// <returns>Name of this action.</returns>
		public override string GetActionName()
		{
			return "Change Default Gann Fan Properties";
		}

	}//End of DefaultGannFanPropertiesAction
}
