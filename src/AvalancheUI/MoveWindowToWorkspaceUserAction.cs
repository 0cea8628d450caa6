using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace AvalancheUI
{
	/// <summary>
	/// Undoable move of a window to another workspace, where it is activated; the undo puts it
	/// back at its old place in the old workspace.
	/// </summary>
	[Serializable()]
	public class MoveWindowToWorkspaceUserAction : DoAndUndoUserAction
	{
		[SerializeReferenceOnly()]
		Window myWindow;
		[SerializeReferenceOnly()]
		Workspace myTarget;
		int myTargetIndex;
		string myActionName;

		public MoveWindowToWorkspaceUserAction(Window window, Workspace target, string actionName)
			: this(window, target, -1, actionName)
		{
		}

		private MoveWindowToWorkspaceUserAction(Window window, Workspace target, int targetIndex, string actionName)
		{
			Param.NotNull(window, target);
			myWindow = window;
			myTarget = target;
			myTargetIndex = targetIndex;
			myActionName = actionName;
		}

		public override string GetActionName()
		{
			return myActionName;
		}

		protected override DoAndUndoUserAction Perform()
		{
			Workspace source = myWindow.Owner;
			int sourceIndex = source.Windows.IndexOf(myWindow);
			source.Windows.Remove(myWindow);
			if (myTargetIndex >= 0 && myTargetIndex <= myTarget.Windows.Count)
				myTarget.Windows.AddAt(myWindow, myTargetIndex);
			else
				myTarget.Windows.Add(myWindow);
			if (myWindow.Form != null)
				myWindow.Form.Activate();
			return new MoveWindowToWorkspaceUserAction(myWindow, source, sourceIndex, myActionName);
		}
	}
}
