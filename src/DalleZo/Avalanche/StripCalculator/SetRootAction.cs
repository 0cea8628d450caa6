using System;
using System.ComponentModel;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Grid;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Avalanche.DataExchange;

namespace DalleZo.Avalanche.StripCalculator
{
	#region Undo actions
	
	
	/***** Set Root Action Class (class for undo / redo operations) 
 		
 		Description: class that is used to change the root symbol of the strip calculator form.

	*****/

	[Serializable]
	class SetRootAction : UserAction, UndoAction 
	{
		/// <summary>
		/// The old root is captured when the action is built, so undo restores the root as it was
		/// at creation time.
		/// </summary>
		public SetRootAction (StripCalcForm f, string root) 
		{
			myForm	= f;
			myNewRoot	= root;
			myOldRoot	= f.Root;
		}
		
		public string	GetActionName ()
		{
			return "Change Root to '" + myNewRoot + "'";
		}

		public UndoAction PerformUserAction () 
		{
			// Returning null when the root is unchanged means no undo entry is recorded.
			if (myNewRoot == myOldRoot)
				return null;

			myForm.Root = myNewRoot;
			return this;
		}
		
		public UserAction PerformUndoAction () 
		{
			myForm.Root = myOldRoot;
			return this;
		}

		/// <summary>
		/// Only a reference to the form is serialized, not the form's contents.
		/// </summary>
		[SerializeReferenceOnly]
		private StripCalcForm	myForm;
		string myNewRoot;
		string myOldRoot;
	}

	#endregion
}
