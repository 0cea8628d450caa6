using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;

namespace AvalancheUI
{
	/// <summary>
	/// Undoable creation of a window from a package, as for a paste; every perform unpacks a new
	/// window, so the package is never used up.
	/// </summary>
	[Serializable()]
	public class NewWindowFromPackageUserAction : UserAction
	{
		[SerializeReferenceOnly()]
		Workspace myWorkspace;
		PackagedObjects myWindowPackage;
		string myActionName;

		public NewWindowFromPackageUserAction(Workspace workspace, PackagedObjects windowPackage, string actionName)
		{
			Param.NotNull(workspace, windowPackage);
			myWorkspace = workspace;
			myWindowPackage = windowPackage;
			myActionName = actionName;
		}

		public string GetActionName()
		{
			return myActionName;
		}

		public UndoAction PerformUserAction()
		{
			Window window = (Window)UndoBuffer.Get.Deserialize(myWindowPackage);
			myWorkspace.Windows.Add(window);
			if (window.Form != null)
				window.Form.Activate();
			return new UndoNewWindowAction(window, this, false);
		}
	}

}
