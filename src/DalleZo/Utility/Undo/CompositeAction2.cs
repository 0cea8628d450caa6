/*
 * Runs a fixed array of user actions in order and returns one CompositeUndo2 of their undo actions
 * in reverse, so undoing unwinds the last action first.
 */
using System;

namespace DalleZo.Utility.Undo
{
	[Serializable]
	public class CompositeAction2 : UserAction
	{
		private UserAction[] myActions;
		private string       myName;

		public CompositeAction2( UserAction[] actions, string name )
		{
			Param.NotNull( actions, name );
			Param.ArrayNotNull( actions );

			myActions = actions;
			myName = name;
		}

		public string GetActionName()
		{
			return myName;
		}

		public UndoAction PerformUserAction()
		{
			UndoAction[] undos = new UndoAction[ myActions.Length ];
			for ( int i = 0; i < myActions.Length; i++ )
			{
				undos[i] = myActions[i].PerformUserAction();
			}

			// Actions that produced no undo are left out of the group.
			undos = Array.FindAll( undos, delegate( UndoAction undo ) { return undo != null; } );

			// For actions A, B and C the undo array becomes [uC, uB, uA].
			Array.Reverse( undos );

			return new CompositeUndo2( undos, myName );
		}
	}
}
