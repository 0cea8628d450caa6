using System;
using DalleZo.Utility.Serialization;

namespace AvalancheUI
{
	/// <summary>
	/// Undoable paste of a page from the clipboard: the page is added after the last page and
	/// becomes the active one.
	/// </summary>
	[Serializable]
	public class PastWorkspaceAction : ImportWorkspaceAction
	{
		public PastWorkspaceAction(MainForm mainForm, PackagedObjects packagedWorkspace)
			: base(mainForm, packagedWorkspace)
		{
		}

		public override string GetActionName()
		{
			return "Paste Page";
		}
	}
}
