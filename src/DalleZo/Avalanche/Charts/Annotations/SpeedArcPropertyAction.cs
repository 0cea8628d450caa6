using System;
using System.Drawing;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// An Action for changing naming and line properties of a SpeedArc
	/// </summary>
	[Serializable]
	public class SpeedArcPropertyAction : UserAction, UndoAction
	{
		/// <summary>
		/// Holds the values to apply. After PerformUserAction or PerformUndoAction, the returned
		/// action holds the values they replaced.
		/// </summary>
		private Color				myLineColor;
		/// <summary>
		/// Only a reference to the owning arc is serialized, so undoing changes that same arc and
		/// not a copy of it.
		/// </summary>
		[SerializeReferenceOnly]
		private SpeedArcObject		myOwner;
		private bool				myShowControlLine;

		/// <summary>
		/// Initializes a new instance of the <see cref="SpeedArcPropertyAction"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="showControlLine">if set to <c>true</c> [show control line].</param>
		/// <param name="controlLineColor">Color of the control line.</param>
		/// <exception cref="ArgumentNullException"><c>owner</c> is null.</exception>
		public SpeedArcPropertyAction(SpeedArcObject owner, bool showControlLine, Color controlLineColor)
		{
			// Owner is required because both perform methods read and write its properties and its
			// layer.
			Param.NotNull(owner);
			myOwner			= owner;
			myShowControlLine	= showControlLine;
			myLineColor			= controlLineColor;
		}

		/// <summary>
		/// Returns the user defined name of this action.
		/// </summary>
		/// <returns></returns>
		public string GetActionName()
		{
			return "Change Speed Arc Properties";
		}

		/// <summary>
		/// Performs the forward action, returning the undo action.
		/// </summary>
		/// <returns></returns>
		public UndoAction PerformUserAction()
		{
			// First save old data for undo action
			SpeedArcPropertyAction newAction	= new SpeedArcPropertyAction(myOwner, myOwner.ShowControlLine, myOwner.ControlLine.Color);
			// Change the properties to their new state
			myOwner.ShowControlLine	= myShowControlLine;
			// The owner must be connected to a layer at this point, because Layer is dereferenced
			// on the next line.
			myOwner.ControlLine.Color	= myLineColor;
			// Tell the layer to update
			myOwner.Layer.OnDataChanged();
			// Return action for reversal
			return newAction; 
		}

		/// <summary>
		/// Performs the undo action, returning the user action that redoes it.
		/// </summary>
		/// <returns></returns>
		public UserAction PerformUndoAction()
		{
			// First save old data for new action
			SpeedArcPropertyAction newAction	= new SpeedArcPropertyAction(myOwner, myOwner.ShowControlLine, myOwner.ControlLine.Color);
			// Change the properties to their new state
			myOwner.ShowControlLine	= myShowControlLine;
			// Undo and redo are symmetric. Each applies the stored values and returns an action
			// holding the values it replaced.
			myOwner.ControlLine.Color	= myLineColor;
			//  make sure view si updated
			myOwner.Layer.OnDataChanged();
			// Return action for regeneration
			return newAction;
		}
	}
}
