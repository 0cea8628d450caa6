/*
 * Runs Do on the first perform and Redo on every later one, returning itself as the undo record. A
 * failed Do returns null and leaves the next perform on Do.
 */
using System;

namespace DalleZo.Utility.Undo
{
	[Serializable]
	public abstract class DoUndoRedoAction : UserAction, UndoAction
	{
        public abstract string GetActionName();
        protected abstract bool Do();
		protected abstract void Undo();
		protected abstract void Redo();

		public UndoAction PerformUserAction()
		{
			if (myFirstExecution)
			{
				if (Do())
				{
					myFirstExecution = false;
					return this;
				}
				else
				{
					return null;
				}
			}
			else
			{
				Redo();
				return this;
			}				
		}

		public UserAction PerformUndoAction()
		{
			Undo();
			return this;
		}

		private bool myFirstExecution = true;
	}
}
