using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility.Undo;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using System.IO;
using System.Drawing;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// A control whose changes are undone through the difference between snapshots of its state.
	/// </summary>
	public interface IUndoTarget : DomObject
	{
		string GetDeltaAndSaveSnapshot();
		string GetReversedDelta(string deltaString);
		string SaveSnapshotAndApplyDelta(string deltaString);
	}
}
