namespace DalleZo.Utility.Undo
{
	using System;

	/// <summary>
	/// Loads and initializes a configuration given as XML.
	/// </summary>
	public interface ConfigurationLoader
	{
		void LoadAndInitializeConfiguration(string configurationAsXml);
	}

	/// <summary>
	/// Collects named DOM objects.
	/// </summary>
	public interface DomObjectCollection
	{
		void Add(string name, DomObject obj);
	}

	/// <summary>
	/// A DOM object that contains other DOM objects.
	/// </summary>
	public interface DomObjectContainer : DomObject
	{
		void GetDomSubObjects(DomObjectCollection collection);
	}

	/// <summary>
	/// Fired when an exception was raised; the handler tells whether it is ignored.
	/// </summary>
	public delegate void ExceptionRaised(Exception ex, out bool isIgnored);

	/// <summary>
	/// An object that counts its idle time.
	/// </summary>
	public interface IdleTimeCountingObject
	{
		void ResetIdleCount();
	}

	/// <summary>
	/// A DOM object that can be suspended and woken up.
	/// </summary>
	public interface SuspendableDomObject : DomObject
	{
		void Suspend();

		void WakeUp();

		bool Suspended
		{
			get;
		}
	}

	/// <summary>
	/// An action that undoes a user action.
	/// </summary>
	public interface UndoAction
	{
		string GetActionName();

		/// <summary>
		/// Returns the action that redoes this undo. Together with PerformUserAction returning an
		/// UndoAction, each side must return the inverse of what it just did, or the undo/redo
		/// chain breaks.
		/// </summary>
		UserAction PerformUndoAction();
	}

	/// <summary>
	/// An action performed by the user that can be undone.
	/// </summary>
	public interface UserAction
	{
		string GetActionName();

		/// <summary>
		/// Returns the action that undoes this one. The undo buffer depends on receiving it to
		/// offer Undo.
		/// </summary>
		UndoAction PerformUserAction();
	}

	/// <summary>
	/// Redo re-runs a UserAction, so this carries a UserAction rather than an UndoAction.
	/// </summary>
	public delegate void RedoActionExecuted(UndoBuffer buffer, UserAction userAction);

	public delegate void UndoActionExecuted(UndoBuffer buffer, UndoAction userAction);

	public delegate void UndoBufferCleared(UndoBuffer buffer);

	public delegate void UserActionExecuted(UndoBuffer buffer, UserAction userAction);
}
