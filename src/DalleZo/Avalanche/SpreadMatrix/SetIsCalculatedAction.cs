/*
 * Undoable toggle of a SpreadMatrixForm's IsCalculated flag, with the previous value read from the
 * form when the action is built. PerformUserAction returns null when the flag would not change;
 * otherwise it sets the flag and returns itself for undo. PerformUndoAction restores the old flag
 * and returns itself for redo.
 */
using System;
using FUtil = DalleZo.Utility;
using FUNDO = DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.SpreadMatrix
{
	[Serializable]
	class SetIsCalculatedAction : FUtil.Undo.UserAction, FUtil.Undo.UndoAction
	{
		[FUtil.Undo.SerializeReferenceOnlyAttribute]
		SpreadMatrixForm myForm;
		bool myPrevIsCalculated;
		bool myNextIsCalculated;

		public SetIsCalculatedAction(SpreadMatrixForm f, bool isCalculated)
		{
			myForm = f;
			myPrevIsCalculated = f.IsCalculated;
			myNextIsCalculated = isCalculated;
		}

		public string GetActionName() { return "Toggle spread calculation"; }

		public FUtil.Undo.UndoAction PerformUserAction()
		{
			if (myPrevIsCalculated == myNextIsCalculated)
				return null;
			myForm.IsCalculated = myNextIsCalculated;
			return this;
		}
		public FUtil.Undo.UserAction PerformUndoAction()
		{
			myForm.IsCalculated = myPrevIsCalculated;
			return this;
		}
	}
}
