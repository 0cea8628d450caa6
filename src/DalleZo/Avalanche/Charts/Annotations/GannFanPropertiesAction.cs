/*
 * Applies and reverts edits to the nine fan lines of a Gann fan owner, each line having
 * visibility, color, width and angle. GannFanPropertiesAction holds the new values; performing it
 * first builds a GannFanPropertiesUndoAction, which snapshots the owner's current values, then
 * writes the new ones and returns that snapshot. Undoing writes the snapshot back and returns the
 * original action, so the two form a do/undo pair. Both directions end by calling the layer's
 * OnDataChanged.
 */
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

using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// This class is required to give useful information about the user action performed (just for
	/// editing through the dialog)
	/// </summary>
	[Serializable()]
	public class GannFanPropertiesUndoAction : UndoAction
	{
		private UserAction	myAction;
		[SerializeReferenceOnly()]
		private GannFannCommon	myOwner;

		/// <summary>
		/// Sized to the nine lines that both loops walk; the constructor fills them from the
		/// owner's current state.
		/// </summary>
		bool[] myFanLinesVisible = new bool[9];
		Color[] myFanColors = new Color[9];
		int[] myFanWidths = new int[9];
		float[] myFanAngles = new float[9];

		public GannFanPropertiesUndoAction(UserAction action, GannFannCommon owner)
		{
			Param.NotNull(action, owner);
			myAction = action;
			myOwner = owner;

			myOwner.VisibleLines.CopyTo(myFanLinesVisible, 0);				
			myOwner.Angles.CopyTo(myFanAngles, 0);
			for(int i = 0; i < 9; i++)
			{
				Color c = myOwner.GetFanLine(i).Color;
				myFanColors[i] = c;
				myFanWidths[i] = myOwner.GetFanLine(i).Width;
			}
		}

		/// <summary>
		/// Overriden from UndoAction
		/// </summary>
		public string GetActionName()
		{
			return myAction.GetActionName();
		}
		/// <summary>
		/// Overriden from UndoAction
		/// </summary>
		public UserAction PerformUndoAction()
		{   
			for(int i = 0; i < 9; i++)
			{
				myOwner.SetFanLineVisible(i, myFanLinesVisible[i]);

				myOwner.GetFanLine(i).Color = myFanColors[i];
				myOwner.GetFanLine(i).Width = myFanWidths[i];
				myOwner.SetAngle(i, myFanAngles[i]);

				// Only the line at index 4 gets an offset, and only when its angle differs from
				// 45. An angle of 30 gives OffsetAngle 30, while 45, or any other index, gives 0.
				myOwner.GetFanLine(i).OffsetAngle = (i==4 && myFanAngles[i]!=(double)45) ? 
					myFanAngles[i] : 0;
			}
			myOwner.Layer.OnDataChanged();

			// Returns the action that was undone, so it can be performed again as a redo.
			return myAction;
		}			
	}

	/// <summary>
	/// Summary description for GannFanPropertiesAction.
	/// </summary>
	[Serializable()]
	public class GannFanPropertiesAction :  UserAction
	{
		private bool[] myFanLinesVisible = new bool[9];
		private Color[] myFanColors = new Color[9];
		private int[] myFanWidths = new int[9];
		private float[] myFanAngles = new float[9];

		[SerializeReferenceOnly()]
		private GannFannCommon	myOwner;

		/// <summary>
		/// Creates an instance of GannFanPropertiesAction
		/// </summary>
		public GannFanPropertiesAction(GannFannCommon owner, bool[] fansVisible, Color[] fanColors, int[] fanWidths, float[] fanAngles)
		{
			Param.NotNull(owner);
			Param.NotNull(fansVisible, fanColors, fanWidths, fanAngles);
			myOwner = owner;

			// The arrays are copied, so later changes to the caller's arrays don't alter this
			// action. Array.CopyTo throws if a source is longer than nine, and a shorter one
			// leaves the remaining entries at their defaults.
			fansVisible.CopyTo(myFanLinesVisible, 0);
			fanColors.CopyTo(myFanColors, 0);
			fanWidths.CopyTo(myFanWidths, 0);
			fanAngles.CopyTo(myFanAngles, 0);
		}
		#region UserAction Members
		/// <summary>
		/// Overriden from UserAction
		/// </summary>
		public UndoAction PerformUserAction()
		{
			// The snapshot must be built before the loop below, because its constructor reads the
			// owner's current values.
			GannFanPropertiesUndoAction undo = new GannFanPropertiesUndoAction(this, myOwner);
			for(int i = 0; i < 9; i++)
			{
				myOwner.SetFanLineVisible(i, myFanLinesVisible[i]);

				myOwner.GetFanLine(i).Color = myFanColors[i];
				myOwner.GetFanLine(i).Width = myFanWidths[i];
				myOwner.SetAngle(i, myFanAngles[i]);

				myOwner.GetFanLine(i).OffsetAngle = (i==4 && myFanAngles[i]!=(double)45) ? 
												      myFanAngles[i] : 0;
			}
			myOwner.Layer.OnDataChanged();

			return undo;
		}

		/// <summary>
		/// Gets the name of this action.
		/// </summary>
		/// <returns>Name of this action.</returns>
		public string GetActionName()
		{
			return "Change Gann Fan Properties";
		}


		#endregion

	}
}
