/*
 * Declares a non-public contract, extending DomObject, for objects that exchange changes as delta
 * strings and keep snapshots.
 */
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.FlashQuotes
{
	/// <summary>
	/// Summary description for IUndoTarget.
	/// </summary>
	interface IUndoTarget : DomObject
	{
		string GetDeltaAndSaveSnapshot();
		string GetReversedDelta(string deltaString);
		void ApplyDeltaAndSaveSnapshot(string deltaString, bool isRedo);
	}
}
