/*
 * Adds a page, rebuilt from a packaged copy, to the main form as an undoable action. The redo step
 * is this action itself, returned from the undo. Each run deserializes a fresh workspace from the
 * package, so a redo after an undo never reuses the destroyed one.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

namespace AvalancheUI
{
	/// <summary>
	/// Undoable addition of a packaged page, read from a file, after the last page; the new page
	/// becomes the active one. The undo removes it and makes the former page active again.
	/// </summary>
	[Serializable]
	public class ImportWorkspaceAction : UserAction
	{
		[SerializeReferenceOnly] private MainForm myMainForm;
		private PackagedObjects myPackagedWorkspace;

		public ImportWorkspaceAction(MainForm mainForm, PackagedObjects packagedWorkspace)
		{
			Param.NotNull(mainForm, packagedWorkspace);
			myMainForm = mainForm;
			myPackagedWorkspace = packagedWorkspace;
		}

		public virtual string GetActionName()
		{
			return "Import Page";
		}

		public UndoAction PerformUserAction()
		{
			// Kept before the switch so the undo can restore it.
			Workspace prevActiveWorkspace = myMainForm.ActiveWorkspace;
			Workspace workspace = (Workspace)UndoBuffer.Get.Deserialize(myPackagedWorkspace);
			// The workspace is woken up before it joins the configuration and becomes active.
			workspace.WakeUp();
			myMainForm.Configuration.Workspaces.Add(workspace);
			myMainForm.ActiveWorkspace = workspace;
			return new UndoImportWorkspaceAction(this, workspace, prevActiveWorkspace);
		}

		[Serializable]
		private class UndoImportWorkspaceAction : UndoAction
		{
			private ImportWorkspaceAction myAction;
			[SerializeReferenceOnly] private Workspace myAddedWorkspace;
			[SerializeReferenceOnly] private Workspace myPrevActiveWorkspace;

			public UndoImportWorkspaceAction(ImportWorkspaceAction action, Workspace addedWorkspace, Workspace prevActiveWorkspace)
			{
				myAction = action;
				myAddedWorkspace = addedWorkspace;
				myPrevActiveWorkspace = prevActiveWorkspace;
			}

			public string GetActionName()
			{
				return myAction.GetActionName();
			}

			public UserAction PerformUndoAction()
			{
				// The previous page becomes active before the added one is removed and destroyed,
				// so the destroyed workspace is never the active one.
				myAction.myMainForm.ActiveWorkspace = myPrevActiveWorkspace;
				myAction.myMainForm.Configuration.Workspaces.Remove(myAddedWorkspace);
				myAddedWorkspace.Destroy();
				// Returning the original action lets a redo import the package again.
				return myAction;
			}
		}
	}
}
