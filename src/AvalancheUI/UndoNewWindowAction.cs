using System;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;

namespace AvalancheUI
{
	/// <summary>
	/// Undo of a window creation: the window leaves its workspace and is disposed. The redo is
	/// the creating action again, or, for templates whose forms are to keep their contents on
	/// redo, a paste of the window as it was when undone.
	/// </summary>
	[Serializable()]
	class UndoNewWindowAction : UndoAction
	{
		[SerializeReferenceOnly()]
		Window myWindow;
		UserAction myRedo;
		bool myRedoFromPackage;

		public UndoNewWindowAction(Window window, UserAction redo, bool redoFromPackage)
		{
			myWindow = window;
			myRedo = redo;
			myRedoFromPackage = redoFromPackage;
		}

		public string GetActionName()
		{
			return myRedo.GetActionName();
		}

		public UserAction PerformUndoAction()
		{
			Workspace workspace = myWindow.Owner;
			PackagedObjects packagedWindow = myRedoFromPackage ? UndoBuffer.Get.Serialize(myWindow) : null;
			if (workspace != null)
				workspace.Windows.Remove(myWindow);
			myWindow.Dispose();
			if (packagedWindow != null && workspace != null)
				return new NewWindowFromPackageUserAction(workspace, packagedWindow, myRedo.GetActionName());
			return myRedo;
		}
	}
}
