using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;

namespace AvalancheUI
{
	/// <summary>
	/// Undoable close of a window: the window leaves its workspace and is disposed; the undo
	/// rebuilds it from its package at its old place in the stacking order.
	/// </summary>
	[Serializable()]
	public class DeleteWindowAction : UserAction
	{
		[SerializeReferenceOnly()]
		Window myWindow;

		public DeleteWindowAction(Window window)
		{
			Param.NotNull(window);
			myWindow = window;
		}

		public string GetActionName()
		{
			return "Close Window";
		}

		public UndoAction PerformUserAction()
		{
			Workspace workspace = myWindow.Owner;
			int index = workspace.Windows.IndexOf(myWindow);
			// Packaged before removal, while the window is still reachable for the undo context.
			PackagedObjects packagedWindow = UndoBuffer.Get.Serialize(myWindow);
			workspace.Windows.Remove(myWindow);
			myWindow.Dispose();
			return new UndoDeleteWindowAction(workspace, packagedWindow, index);
		}

		[Serializable()]
		class UndoDeleteWindowAction : UndoAction
		{
			[SerializeReferenceOnly()]
			Workspace myWorkspace;
			PackagedObjects myPackagedWindow;
			int myIndex;

			public UndoDeleteWindowAction(Workspace workspace, PackagedObjects packagedWindow, int index)
			{
				myWorkspace = workspace;
				myPackagedWindow = packagedWindow;
				myIndex = index;
			}

			public string GetActionName()
			{
				return "Close Window";
			}

			public UserAction PerformUndoAction()
			{
				Window window = (Window)UndoBuffer.Get.Deserialize(myPackagedWindow);
				if (myIndex >= 0 && myIndex <= myWorkspace.Windows.Count)
					myWorkspace.Windows.AddAt(window, myIndex);
				else
					myWorkspace.Windows.Add(window);
				return new DeleteWindowAction(window);
			}
		}
	}
}
