/*
 * Records a change on an IUndoTarget as a pair of string deltas so that it can be undone and
 * redone. The first PerformUserAction asks the target for the delta of its latest change and
 * derives the reverse delta; later calls redo. Undo and redo each apply the stored delta through
 * SaveSnapshotAndApplyDelta and keep the delta it returns for the opposite direction. Execute
 * hands a new instance to the UndoBuffer.
 */
using System;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.OptionSource
{
	[RecordAfterExecuteAttribute()]
	[Serializable]
	class GenericUndoAction : UserAction, UndoAction
	{
		[SerializeReferenceOnlyAttribute]
		IUndoTarget myTarget;
		string myActionName;
		MyStringHolder myUndoDelta;
		MyStringHolder myRedoDelta;
		bool myFirstExecution;

		public GenericUndoAction(IUndoTarget target, string actionName)
		{
			myTarget = target;
			myActionName = actionName;
			myUndoDelta = null;
			myRedoDelta = null;
			myFirstExecution = true;
		}

		public string GetActionName()
		{
			return myActionName;
		}

		//-------- interface: UserAction
		public UndoAction PerformUserAction()
		{
			if (myFirstExecution)
			{
				myFirstExecution = false;
				Do();

				// A null undo delta means there is nothing to reverse, so null is returned instead
				// of this action.
				if (myUndoDelta.IsNull)
					return null;

				return this;
			}
			else
			{
				Redo();
				return this;
			}
		}

		//-------- interface: UndoAction
		public UserAction PerformUndoAction()
		{
			Undo();
			return this;
		}

		//-------- helpers: redo, undo
		void Do()
		{
			string undoDelta = myTarget.GetDeltaAndSaveSnapshot();
			myUndoDelta = new MyStringHolder(undoDelta);
			if (!myUndoDelta.IsNull)
			{
				string redoDelta = myTarget.GetReversedDelta(undoDelta);
				myRedoDelta = new MyStringHolder(redoDelta);
			}
		}

		void Redo()
		{
			if (!myRedoDelta.IsNull)
			{
				string redoDelta = myRedoDelta.Content;
				string undoDelta = myTarget.SaveSnapshotAndApplyDelta(redoDelta);
				myUndoDelta = new MyStringHolder(undoDelta);
			}
		}

		void Undo()
		{
			if (!myUndoDelta.IsNull)
			{
				string undoDelta = myUndoDelta.Content;
				string redoDelta = myTarget.SaveSnapshotAndApplyDelta(undoDelta);
				myRedoDelta = new MyStringHolder(redoDelta);
			}
		}

		//-------- helpers: specialized userAction-execute
		public static void Execute(IUndoTarget target, string actionName)
		{
			UndoBuffer.Get.Execute(new GenericUndoAction(target, actionName));
		}
	}
}
