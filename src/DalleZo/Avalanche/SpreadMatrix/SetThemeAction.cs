/*
 * Undoable theme change whose previous and next theme strings are passed in by the caller rather
 * than read from the form.
 */
using System;
using FUtil = DalleZo.Utility;
using FUNDO = DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.SpreadMatrix
{
	[Serializable]
	[FUtil.Undo.RecordAfterExecute]
	class SetThemeAction : FUtil.Undo.UserAction, FUtil.Undo.UndoAction
	{
		[FUtil.Undo.SerializeReferenceOnlyAttribute]
		SpreadMatrixForm myForm;
		string myPrevTheme;
		string myNextTheme;
		bool myFirstUserAction;

		public SetThemeAction(SpreadMatrixForm f, string prevTheme, string nextTheme)
		{
			myForm = f;
			myPrevTheme = prevTheme;
			myNextTheme = nextTheme;
			myFirstUserAction = true;
		}

		public string GetActionName() { return "Change Theme"; }
		public FUtil.Undo.UndoAction PerformUserAction()
		{
			// The first call only clears the flag and returns itself, so that call leaves
			// ThemeAsString untouched; every later call, such as a redo, sets the next theme.
			// Unlike the sibling actions, equal themes still yield an undo step.
			if (myFirstUserAction)
				myFirstUserAction = false;
			else
				myForm.ThemeAsString = myNextTheme;
			return this;
		}
		public FUtil.Undo.UserAction PerformUndoAction()
		{
			myForm.ThemeAsString = myPrevTheme;
			return this;
		}
	}
}
