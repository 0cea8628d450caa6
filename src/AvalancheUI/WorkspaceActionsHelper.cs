using System.Windows.Forms;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

namespace AvalancheUI
{
	/// <summary>
	/// Moves pages through the clipboard as packages made by the undo buffer, so that a pasted
	/// page gets its windows back with their contents.
	/// </summary>
	public class WorkspaceActionsHelper
	{
		public static PackagedObjects SerializeWorkspace(Configuration configuration, int workspaceIndex)
		{
			return UndoBuffer.Get.Serialize(configuration.Workspaces[workspaceIndex]);
		}

		/// <summary>
		/// Throws ClipboardException when the clipboard can't be opened.
		/// </summary>
		public static void SetToClipboard(PackagedObjects packagedWorkspace)
		{
			ClipboardWrapper.SetDataObject(new DataObject(typeof(PackagedObjects).FullName, packagedWorkspace), true);
		}

		public static void CopyWorkspaceToClipboard(Configuration configuration, int workspaceIndex)
		{
			SetToClipboard(SerializeWorkspace(configuration, workspaceIndex));
		}

		/// <summary>
		/// Throws ClipboardException when the clipboard can't be opened or holds no page.
		/// </summary>
		public static PackagedObjects GetFromClipboard()
		{
			PackagedObjects result = ClipboardWrapper.GetDataObject().GetData(typeof(PackagedObjects).FullName) as PackagedObjects;
			if (result == null)
			{
				throw new ClipboardException();
			}
			return result;
		}

		public static bool CanPaste
		{
			get
			{
				try
				{
					IDataObject data = ClipboardWrapper.GetDataObject();
					return data != null && data.GetDataPresent(typeof(PackagedObjects).FullName);
				}
				catch (ClipboardException)
				{
					return false;
				}
			}
		}
	}
}
