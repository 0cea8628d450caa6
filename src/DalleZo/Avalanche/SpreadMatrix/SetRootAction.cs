/*
 * Undoable change of a SpreadMatrixForm's Root string, with the old root read from the form at
 * construction. An unchanged root makes PerformUserAction return null; otherwise each call sets
 * Root, and undo writes back the old value.
 */
using System;
using FUtil = DalleZo.Utility;
using FUNDO = DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.SpreadMatrix
{
	[Serializable]
	class SetRootAction : FUtil.Undo.UserAction, FUtil.Undo.UndoAction
	{
		[FUtil.Undo.SerializeReferenceOnlyAttribute]	SpreadMatrixForm myForm;
		string myNewRoot;
		string myOldRoot;

		public SetRootAction(SpreadMatrixForm f, string root)
		{
			myForm = f;
			myNewRoot = root;
			myOldRoot = f.Root;
		}

		public string GetActionName() { return "Change Root"; }
		public FUtil.Undo.UndoAction PerformUserAction()
		{
			if (myNewRoot == myOldRoot)
				return null;
			myForm.Root = myNewRoot;
			return this;
		}
		public FUtil.Undo.UserAction PerformUndoAction()
		{
			myForm.Root = myOldRoot;
			return this;
		}
	}
}
