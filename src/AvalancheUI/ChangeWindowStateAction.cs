using System;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace AvalancheUI
{
	/// <summary>
	/// Undoable change of a window's state (minimize, restore). Each direction says whether the
	/// window is activated afterwards, so an undo re-activates a window that was active before.
	/// </summary>
	[Serializable()]
	public class ChangeWindowStateAction : DoAndUndoUserAction
	{
		[SerializeReferenceOnly()]
		Window myWindow;
		FormWindowState myOldState;
		bool myActivateOnUndo;
		FormWindowState myNewState;
		bool myActivateOnDo;

		public ChangeWindowStateAction(Window window, FormWindowState oldState, bool activateOnUndo, FormWindowState newState, bool activateOnDo)
		{
			Param.NotNull(window);
			myWindow = window;
			myOldState = oldState;
			myActivateOnUndo = activateOnUndo;
			myNewState = newState;
			myActivateOnDo = activateOnDo;
		}

		public override string GetActionName()
		{
			switch (myNewState)
			{
				case FormWindowState.Minimized:
					return "Minimize";
				case FormWindowState.Maximized:
					return "Maximize";
				default:
					return "Restore";
			}
		}

		protected override DoAndUndoUserAction Perform()
		{
			myWindow.SetWindowState(myNewState, myActivateOnDo);
			return new ChangeWindowStateAction(myWindow, myNewState, myActivateOnDo, myOldState, myActivateOnUndo);
		}
	}
}
