/*
 * Groups several user actions into one undoable step, holding each contained action as a
 * serialized string made by UndoBuffer.Get and rebuilding it only when it runs. PerformUserAction
 * runs the queued user actions in order, stores the undo action returned by each one that returns
 * one, and then empties the user list. PerformUndoAction walks the undo list backwards and puts
 * each resulting user action at the front, so a later redo replays them in their first order. Both
 * calls return this same object, which moves its contents between the two lists. When
 * IsGlobalAction is set, each pass is wrapped in the buffer's before and after global hooks.
 */
using System;
using System.Collections;
using DalleZo.Utility.Serialization;

namespace DalleZo.Utility.Undo
{
	[Serializable]
	public class CompositeAction : UserAction, UndoAction
	{
		private String			myActionName;
		/// <summary>
		/// Pending user actions as serialized content strings, emptied by PerformUserAction and
		/// refilled by PerformUndoAction.
		/// </summary>
		private ArrayList		myUserActions = new ArrayList();
		private ArrayList		myUndoActions = new ArrayList();
		private bool			myIsGlobalAction;

		public CompositeAction( string actionName )
		{
			myActionName = actionName;
			myIsGlobalAction = false;
		}

		public String GetActionName()
		{
			return myActionName;
		}

		public void SetActionName( String actionName )
		{
			myActionName = actionName;
		}

		public bool IsGlobalAction
		{
			get { return myIsGlobalAction; }
			set { myIsGlobalAction = value; }
		}

		public void AddUserAction( UserAction userAction )
		{
			myUserActions.Add( SerializeUserAction( userAction ) );
		}

		public void AddUndoAction( UndoAction undoAction )
		{
			myUndoActions.Add( SerializeUndoAction( undoAction ) );
		}

		public UndoAction PerformUserAction()
		{
			if ( myIsGlobalAction )
				UndoBuffer.Get.OnBeforeGlobalAction();

			for ( int i = 0; i < myUserActions.Count; i++ )
			{
				UserAction act = DeserializeUserAction( (string)myUserActions[i] );
				UndoAction undo = act.PerformUserAction();
				// An action that returns null leaves nothing to undo and is not recorded.
				if ( undo != null )
					myUndoActions.Add( SerializeUndoAction( undo ) );
			}
			// After this the object holds only undo entries; ActionCount counts both lists, so it
			// stays the same across a perform and undo cycle when every action returns a
			// counterpart.
			myUserActions.Clear();

			if ( myIsGlobalAction )
				UndoBuffer.Get.OnAfterGlobalAction();

			return this;
		}

		public UserAction PerformUndoAction()
		{
			if ( myIsGlobalAction )
				UndoBuffer.Get.OnBeforeGlobalAction();

			// Undo runs from last to first and inserts at the front: undos [u0, u1, u2] run u2 and
			// then u1 and u0, which gives user actions [a0, a1, a2].
			for ( int i = myUndoActions.Count-1; i >= 0; i-- )
			{
				UndoAction undo = DeserializeUndoAction( (string)myUndoActions[i] );
				UserAction act = undo.PerformUndoAction();
				myUserActions.Insert( 0, SerializeUserAction( act ) );
			}
			myUndoActions.Clear();

			if ( myIsGlobalAction )
				UndoBuffer.Get.OnAfterGlobalAction();

			return this;
		}

		string SerializeUserAction( UserAction act )
		{
			return UndoBuffer.Get.Serialize( act ).Content;
		}

		string SerializeUndoAction( UndoAction act )
		{
			return UndoBuffer.Get.Serialize( act ).Content;
		}

		UserAction DeserializeUserAction( string s )
		{
			PackagedObjects obj = new PackagedObjects( s );
			return (UserAction)UndoBuffer.Get.Deserialize( obj );
		}

		UndoAction DeserializeUndoAction( string s )
		{
			PackagedObjects obj = new PackagedObjects( s );
			return (UndoAction)UndoBuffer.Get.Deserialize( obj );
		}

		public int ActionCount
		{
			get { return myUserActions.Count + myUndoActions.Count; }
		}
	}
}
