/*
 * Counterpart of CompositeAction2: runs the stored undo actions in array order, reverses the user
 * actions they return and wraps them in a new CompositeAction2, so redo replays in the first
 * order.
 */
using System;

namespace DalleZo.Utility.Undo
{
	[Serializable]
	public class CompositeUndo2 : UndoAction
	{
		UndoAction[] myActions;
		String       myName;

		public CompositeUndo2( UndoAction[] actions, string name )
		{
			Param.NotNull( actions, name );
			Param.ArrayNotNull( actions );

			myActions = actions;
			myName	  = name;
		}

		public string GetActionName()
		{
			return myName;
		}

		public UserAction PerformUndoAction()
		{
			UserAction[] actions = new UserAction[myActions.Length];
			for ( int i = 0; i < myActions.Length; i++ )
			{
				actions[i] = myActions[i].PerformUndoAction();
			}

			// From [uC, uB, uA] come [aC, aB, aA], reversed to [aA, aB, aC].
			Array.Reverse( actions );

			return new CompositeAction2( actions, myName );
		}
	}
}
