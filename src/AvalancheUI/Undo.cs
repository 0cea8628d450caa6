/*
 * Undoable page operations on a main form's configuration: adding, deleting and renaming
 * workspaces. Each user action makes its change and returns an undo object holding what is needed
 * to reverse it. Each undo object returns a fresh user action that redoes the change, so the two
 * alternate for undo and redo. Deletion packages the workspace through the undo buffer before
 * destroying it, so undo can rebuild it and reinsert it at its old position.
 */
using System;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

namespace AvalancheUI
{
	[Serializable]
	public class NewWorkspaceUserAction : UserAction
	{
		[SerializeReferenceOnly] private MainForm myMainForm;
		private string myName;

		public NewWorkspaceUserAction(MainForm mainForm, string name)
		{
			myMainForm = mainForm;
			myName = name;
		}

		public string GetActionName()
		{
			return "New Page";
		}

		public UndoAction PerformUserAction()
		{
			// The current active workspace is captured before the switch so that undo can make it
			// active again.
			Workspace prevActiveWorkspace=myMainForm.ActiveWorkspace;
			Workspace newWorkspace=new Workspace(myName);
			myMainForm.Configuration.Workspaces.Add(newWorkspace);
			myMainForm.ActiveWorkspace=newWorkspace;
			return new UndoNewWorkspaceAction(myMainForm, newWorkspace, prevActiveWorkspace);
		}

		[Serializable]
		private class UndoNewWorkspaceAction : UndoAction
		{
			[SerializeReferenceOnly] private MainForm myMainForm;
			[SerializeReferenceOnly] private Workspace myAddedWorkspace;
			[SerializeReferenceOnly] private Workspace myPrevActiveWorkspace;

			public UndoNewWorkspaceAction(MainForm mainForm, Workspace addedWorkspace, Workspace prevActiveWorkspace)
			{
				myMainForm = mainForm;
				myAddedWorkspace = addedWorkspace;
				myPrevActiveWorkspace = prevActiveWorkspace;
			}

			public string GetActionName()
			{
				return "New Page";
			}

			public UserAction PerformUndoAction()
			{
				// The active workspace is switched away before the added one is removed and
				// destroyed, so the form is not left showing a destroyed workspace.
				myMainForm.ActiveWorkspace = myPrevActiveWorkspace;
				myMainForm.Configuration.Workspaces.Remove(myAddedWorkspace);
                // The name is read before Destroy. Redo then builds a new Workspace with that name
                // rather than reusing this object.
                string wsName = myAddedWorkspace.Name;
				myAddedWorkspace.Destroy();
				return new NewWorkspaceUserAction(myMainForm, wsName);
			}
		}
	}

	[Serializable]
	public class DeleteWorkspaceAction : UserAction
	{
		[SerializeReferenceOnly] private Workspace myWorkspace;
		[SerializeReferenceOnly] private Configuration myConfiguration;

		public DeleteWorkspaceAction(Configuration configuration, Workspace workspace)
		{
			Param.NotNull(configuration, workspace);
			myConfiguration = configuration;
			myWorkspace = workspace;
		}

		public string GetActionName()
		{
			return "Delete Page";
		}

		public UndoAction PerformUserAction()
		{
			//save current indices
			int[] indices=new int[ApplicationMain.MainForms.Count];
			// One entry is kept per open main form, in ApplicationMain.MainForms order, and undo
			// restores them by the same position.
			for(int i=0;i<indices.Length;i++)
			{
				indices[i]=ApplicationMain.MainForms[i].ActiveWorkspaceIndex;
			}
			// The index is taken before Remove so that undo can insert at the same place. For
			// example, the third of five pages comes back at index 2.
			int idx = myConfiguration.Workspaces.IndexOf(myWorkspace);
			myConfiguration.Workspaces.Remove(myWorkspace);
			PackagedObjects packaged = UndoBuffer.Get.Serialize(myWorkspace);// using custom serializer to keep windows state when undone
			// Destroy runs only after packaging, because the package is taken from the live
			// workspace.
			myWorkspace.Destroy();
			return new UndoDeleteWorkspaceAction(myConfiguration, packaged, idx, indices);
		}

		[Serializable]
		private class UndoDeleteWorkspaceAction : UndoAction
		{
			[SerializeReferenceOnly] private Configuration myConfiguration;
			private PackagedObjects myPackagedWorkspace;
			private int myInsertIndex;

			private int[] myActiveIndices;

			public UndoDeleteWorkspaceAction(Configuration configuration, PackagedObjects packagedWorkspace, int insertIndex, int[] activeIndices)
			{
				myConfiguration = configuration;
				myPackagedWorkspace = packagedWorkspace;
				myInsertIndex = insertIndex;
				myActiveIndices = activeIndices;
			}

			public string GetActionName()
			{
				return "Delete Page";
			}

			public UserAction PerformUndoAction()
			{
				// A new Workspace object is rebuilt from the package. Redo then deletes this new
				// object, not the one that was first removed.
				Workspace workspace = (Workspace)UndoBuffer.Get.Deserialize(myPackagedWorkspace);
                workspace.WakeUp();
				myConfiguration.Workspaces.Insert(myInsertIndex, workspace);
				
				// The loop is bounded by both counts because the number of main forms may differ
				// from when the delete ran. Extra saved indices are ignored, and extra forms keep
				// their current page.
				for(int i=0;i<myActiveIndices.Length && i<ApplicationMain.MainForms.Count;i++)
				{
					ApplicationMain.MainForms[i].ActiveWorkspaceIndex =myActiveIndices[i];
				}

				return new DeleteWorkspaceAction(myConfiguration, workspace);
			}
		}
	}

	[Serializable]
	public class RenameWorkspaceAction : DoAndUndoUserAction
	{
		[SerializeReferenceOnly] private Workspace myWorkspace;
		private string myNewName;

		public RenameWorkspaceAction(Workspace workspace, string newName)
		{
			myWorkspace = workspace;
			myNewName = newName;
		}

		public override string GetActionName()
		{
			return "Rename Page";
		}

		/// <summary>
		/// Perform returns a rename back to the old name, so undo and redo both go through this
		/// same method.
		/// </summary>
		protected override DoAndUndoUserAction Perform()
		{
			string prevName = myWorkspace.Name;
			myWorkspace.Name = myNewName;
			return new RenameWorkspaceAction(myWorkspace, prevName);
		}
	}
}
