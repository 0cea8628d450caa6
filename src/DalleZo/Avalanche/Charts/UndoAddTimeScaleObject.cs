/*
 * Undoes the addition of a time-scale object. Undo asks the object's current owner TimeScale to
 * remove it, disposes it, and returns the stored user action as the redo step. The displayed name
 * is the description passed in.
 */
using System;
using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
	[Serializable]
	public class UndoAddTimeScaleObject : UndoAction
	{
		[SerializeReferenceOnly]
		private readonly TimeScaleObject myObject = null;
		
		private readonly UserAction myUserAction = null;

		private string myDescription = null;

		public UndoAddTimeScaleObject(TimeScaleObject timeScaleObject, UserAction action, string description)			
		{
			myObject = timeScaleObject;
			myUserAction = action;
			myDescription = description;
		}
		
		public string GetActionName()
		{
			return myDescription;
		}

		public UserAction PerformUndoAction()
		{
			// The owner is read before removal and disposal, since both steps go through it.
			TimeScale c = myObject.Owner;

			c.RemoveTimeScaleObject(myObject);
			myObject.Dispose();

			return myUserAction;
		}
	}
}
