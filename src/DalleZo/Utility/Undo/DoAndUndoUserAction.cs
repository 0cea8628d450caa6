/*
 * Base for undo steps whose do and undo are one operation: Perform applies the change and returns
 * its inverse.
 */
using System;

namespace DalleZo.Utility.Undo
{
	[Serializable]
	public abstract class DoAndUndoUserAction : UserAction, UndoAction
	{
		protected DoAndUndoUserAction()
		{
		}

		protected abstract DoAndUndoUserAction Perform();

		public abstract string GetActionName();

		public UndoAction PerformUserAction()
		{
			return Perform();
		}

		public UserAction PerformUndoAction()
		{
			return Perform();
		}
	}
}
