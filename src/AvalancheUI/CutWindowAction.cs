/*
 * Cuts a window out of its workspace: a serialized copy goes to the clipboard, then the window is
 * removed and disposed, and the returned undo action rebuilds it from a second copy held by the
 * undo buffer. Undo re-adds the window and returns a DeleteWindowAction as redo.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.PlugIn;

namespace AvalancheUI
{
	[Serializable()]
	public class CutWindowAction : UserAction
	{
		[SerializeReferenceOnly()]
		Window myWindow;

		public CutWindowAction(Window window)
		{
			Param.NotNull(window);
			myWindow = window;
		}

		public string GetActionName()
		{
			return "Cut Window";
		}

		public UndoAction PerformUserAction()
		{
			Workspace workspace = myWindow.Owner;
			// Two packages are made: this one is what undo restores, while the clipboard package
			// is built with the undo buffer's imbued context.
			PackagedObjects packagedWindow = UndoBuffer.Get.Serialize(myWindow);
			PackagedObjects clipboardPackage = ObjectPackager.Serialize(myWindow, UndoBuffer.Get.GetImbuedContext());

			SerializedWindowData windowData = new SerializedWindowData();
			windowData.Data = clipboardPackage;
			windowData.TemplateMoniker = myWindow.TemplateMoniker;

			try
			{
				// The clipboard is written before the window is removed, so a ClipboardException
				// leaves the workspace unchanged.
				ClipboardWrapper.SetDataObject(new DataObject(typeof(SerializedWindowData).FullName, windowData), true);
				workspace.Windows.Remove(myWindow);
				myWindow.Dispose();
				return new UndoCutWindowAction(workspace, packagedWindow);
			}
			catch (ClipboardException)
			{
				DataExchangeExceptionDialog.Execute(myWindow.Form);
				// No undo action is returned and the window stays in its workspace.
				return null;
			}
		}

		[Serializable()]
		class UndoCutWindowAction : UndoAction
		{
			[SerializeReferenceOnly()]
			Workspace myWorkspace;
			PackagedObjects myPackagedWindow;

			public UndoCutWindowAction(Workspace workspace, PackagedObjects packagedWindow)
			{
				myWorkspace = workspace;
				myPackagedWindow = packagedWindow;
			}

			public string GetActionName()
			{
				return "Cut Window";
			}

			public UserAction PerformUndoAction()
			{
				Window window = (Window)UndoBuffer.Get.Deserialize(myPackagedWindow);
				myWorkspace.Windows.Add(window);
				return new DeleteWindowAction(window);
			}
		}
	}
}
