/*
 * Brings a time-scale object to the top of its owning TimeScale's z-order as an undoable step.
 * Before the move, the object's z-order height is read from the owner and stored in the undo
 * object. Undo restores that height with SetObjectZOrderHeight and returns a new bring-to-top
 * action for redo.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class BringTimeScaleObjectToTopAction : UserAction
	{
		[SerializeReferenceOnly]
		private TimeScaleObject myTimeScaleObject = null;

		public BringTimeScaleObjectToTopAction(TimeScaleObject obj)
		{
			myTimeScaleObject = obj;
		}
	
		public string GetActionName()
		{
			return "Bring Object to Top";
		}

		public UndoAction PerformUserAction()
		{
			TimeScale ts = myTimeScaleObject.Owner;
			// The height is read before BringToTop runs, because the call changes the value being
			// saved.
			int prevObjectHeight = ts.GetObjectZOrderHeight(myTimeScaleObject);
			ts.BringToTop(myTimeScaleObject);
			return new UndoBringTimeScaleObjectToTop(myTimeScaleObject, prevObjectHeight);
		}

		[Serializable]
		public class UndoBringTimeScaleObjectToTop : UndoAction
		{
			[SerializeReferenceOnly]
			private TimeScaleObject myTimeScaleObject = null;
			
			private int myPrevObjectHeight = 0;

			public UndoBringTimeScaleObjectToTop(TimeScaleObject obj,
				int prevObjectHeight)
			{
				myTimeScaleObject = obj;
				myPrevObjectHeight = prevObjectHeight;
			}

			public string GetActionName()
			{
				return "Bring Object to Top";
			}

			public UserAction PerformUndoAction()
			{
				// Only the object and the old height are stored, so the owner is read again from
				// the object when undo runs.
				TimeScale ts = myTimeScaleObject.Owner;
				ts.SetObjectZOrderHeight(myTimeScaleObject, myPrevObjectHeight);
				return new BringTimeScaleObjectToTopAction(myTimeScaleObject);
			}
		}
	}
}
