/*
 * Maximizes a window after recording the state of every window in its workspace, and returns an
 * undo action that puts those states back by position. Undo runs with window activation events
 * ignored and returns a new MaximizeWindowAction as redo.
 */
using System;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.DataExchange;

namespace AvalancheUI
{
	[Serializable()]
	public class MaximizeWindowAction : UserAction
	{
		[SerializeReferenceOnly()]
		Window myWindow;

		public MaximizeWindowAction(Window window)
		{
			Param.NotNull(window);
			// The window must not already be maximized.
			Param.Check(window.WindowState != FormWindowState.Maximized);
			myWindow = window;
		}

		public string GetActionName()
		{
			return "Maximize";
		}

		public UndoAction PerformUserAction()
		{
			//the order of the windows on the workspace may change when we maximize, so we have to keep track of
			//window states in ordinal order
			Workspace workspace = myWindow.Owner;
			// States are stored by index into workspace.Windows, so for [Normal, Minimized] undo
			// gives the first window Normal and the second Minimized, whichever windows sit there
			// then.
			FormWindowState[] windowStates = new FormWindowState[workspace.Windows.Count];
			for (int i = 0; i < workspace.Windows.Count; i++)
				windowStates[i] = workspace.Windows[i].WindowState;

			myWindow.SetWindowState(FormWindowState.Maximized, true);

			return new UndoMaximizeWindow(myWindow, windowStates);
		}

		[Serializable()]
		class UndoMaximizeWindow : UndoAction
		{
			[SerializeReferenceOnly()]
			Window myWindow;
			FormWindowState[] myWindowStates;

			public UndoMaximizeWindow(Window window, FormWindowState[] windowStates)
			{
				myWindow = window;
				myWindowStates = windowStates;
			}

			public string GetActionName()
			{
				return "Maximize";
			}

			public UserAction PerformUndoAction()
			{
				Workspace workspace = myWindow.Owner;
				workspace.IgnoreWindowActivationEvents();
				// All windows are first set to Normal, last to first, and only then given their
				// saved states; windows beyond the saved count are left alone.
				try
				{
					//first, set all windows to normal
					for (int i = myWindowStates.Length - 1; i >= 0; i--)
						workspace.Windows[i].WindowState = FormWindowState.Normal;

					//now restore all window states
					for (int i = 0; i < myWindowStates.Length; i++)
						workspace.Windows[i].SetWindowState(myWindowStates[i], true);
				}
				finally
				{
					// In finally, so activation events are handled again even if restoring throws.
					workspace.DontIgnoreWindowActivationEvents();
				}

				return new MaximizeWindowAction(myWindow);
			}
		}
	}
}
