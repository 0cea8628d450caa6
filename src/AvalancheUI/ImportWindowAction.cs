using System;
using System.Collections.Generic;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using DalleZo.Utility;
using DalleZo.Avalanche.PlugIn;

namespace AvalancheUI
{
	/// <summary>
	/// Undoable import of a packaged window into a workspace.
	/// </summary>
	[Serializable()]
	public class ImportWindowAction : UserAction
	{
		private PackagedObjects myWindowPackage;
		[SerializeReferenceOnly()]
		private Workspace myWorkspace;

		public ImportWindowAction(Workspace workspace, PackagedObjects windowPackage)
		{
			Param.NotNull(windowPackage, workspace);
			myWorkspace = workspace;
			myWindowPackage = windowPackage;
		}

		public string GetActionName()
		{
			return "Import Window";
		}

		public UndoAction PerformUserAction()
		{
			// Each perform deserializes a fresh window, so the stored package is never consumed.
			Window window = (Window)UndoBuffer.Get.Deserialize(myWindowPackage);
			myWorkspace.Windows.Add(window);

			//HACK: reopening a window does not trigger updates, updates are typically driven by linked forms or other mechanisms
			//in this case, we just ASSUME explicitly that the window will be refreshed
			DalleZo.Avalanche.PlugIn.AvalancheForm form = window.AvalancheForm;
			// Only updateable forms are refreshed; other forms show whatever state the package
			// held.
			if (form is UpdateableForm)
			{
				//NOTE: this is UI code, suppossedly, not the most desirable place to place it in
				UpdateFormData updateData = myWorkspace.GetLastUpdateFormData(form.Template);

				((UpdateableForm)form).Update(updateData);
			}

			// The undo holds the live window, and only serializes it when it is undone.
			return new UndoImportWindowAction(window);
		}

		[Serializable()]
		public class UndoImportWindowAction : UndoAction
		{
			[SerializeReferenceOnly()]
			Window myWindow;

			public UndoImportWindowAction(Window window)
			{
				Param.NotNull(window);
				myWindow = window;
			}

			public string GetActionName()
			{
				return "Import Window";
			}

			public UserAction PerformUndoAction()
			{
				Workspace workspace = myWindow.Owner;
				// The window is removed before it is serialized, and serialized before it is
				// disposed, since a disposed window cannot be packaged.
				workspace.Windows.Remove(myWindow);
				PackagedObjects packagedWindow = UndoBuffer.Get.Serialize(myWindow);

				myWindow.Dispose();

				// Redo uses the window as it was when undone, not the original import package.
				return new RedoImportWindowAction(workspace, packagedWindow);
			}

			[Serializable()]
			private class RedoImportWindowAction : UserAction
			{
				[SerializeReferenceOnly()]
				Workspace myWorkspace;
				PackagedObjects myPackagedWindow;

				public RedoImportWindowAction(Workspace workspace, PackagedObjects packagedWindow)
				{
					myWorkspace = workspace;
					myPackagedWindow = packagedWindow;
				}

				public string GetActionName()
				{
					return "Import Window";
				}

				public UndoAction PerformUserAction()
				{
					// Same steps as ImportWindowAction.PerformUserAction, but from the package
					// taken at undo time; keep the two in step.
					Window window = (Window)UndoBuffer.Get.Deserialize(myPackagedWindow);
					myWorkspace.Windows.Add(window);

					//HACK: reopening a window does not trigger updates, updates are typically driven by linked forms or other mechanisms
					//in this case, we just ASSUME explicitly that the window will be refreshed
					DalleZo.Avalanche.PlugIn.AvalancheForm form = window.AvalancheForm;
					if (form is UpdateableForm)
					{
						//NOTE: this is UI code, suppossedly, not the most desirable place to place it in
						UpdateFormData updateData = myWorkspace.GetLastUpdateFormData(form.Template);

						((UpdateableForm)form).Update(updateData);
					}

					return new UndoImportWindowAction(window);
				}
			}
		}
	}
}
