/*
 * Undoable change of a SpreadMatrixForm's MatrixDimLimit. The constructor reads the form's current
 * limit as the undo value. PerformUserAction applies the new limit and returns itself as the undo
 * step, and PerformUndoAction restores the captured limit.
 */
using System;
using FUtil = DalleZo.Utility;
using FUNDO = DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.SpreadMatrix
{
	[Serializable]
	class SetCountLimitAction : FUtil.Undo.UserAction, FUtil.Undo.UndoAction
	{
		[FUtil.Undo.SerializeReferenceOnlyAttribute] SpreadMatrixForm myForm;
		int myPrevLimit;
		int myNextLimit;


		public SetCountLimitAction(SpreadMatrixForm f, int countLimit)
		{
			myForm = f;
			myPrevLimit = myForm.MatrixDimLimit;
			myNextLimit = countLimit;
		}

		public string GetActionName() { return "Set matrix size limit"; }
		public FUtil.Undo.UndoAction PerformUserAction()
		{
			// An unchanged limit returns null, so no undo step is recorded.
			if (myPrevLimit == myNextLimit)
				return null;
			myForm.MatrixDimLimit = myNextLimit;
			return this;
		}
		public FUtil.Undo.UserAction PerformUndoAction()
		{
			myForm.MatrixDimLimit = myPrevLimit;
			return this;
		}
	}
}
