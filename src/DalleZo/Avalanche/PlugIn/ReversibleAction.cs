using System;

namespace DalleZo.Avalanche.PlugIn
{
	using System;

	/// <summary>
	/// There was a problem performing an undo or redo operation.
	/// </summary>
	public class ReversibleActionException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the ReversibleActionException class.
		/// </summary>
		public ReversibleActionException()
		{
		}
	}

	/// <summary>
	/// Standard base implementation for a reversible action.
	/// </summary>
	[Serializable]
	public abstract class StandardReversibleAction : ReversibleAction
	{
		/// <summary>
		/// Perform (or re-perform) the original code to update the model.
		/// </summary>
		public abstract void Do();

		/// <summary>
		/// Perform the inverse of what the Do method did; e.g. "undo" it.
		/// </summary>
		public abstract void Undo();

		/// <summary>
		/// Perform the action code again after an Undo; e.g. "redo".
		/// </summary>
		public virtual void Redo()
		{
			// By default, redo runs Do again, so Do must give the same result when it is repeated
			// after an Undo.
			Do();
		}

		/// <summary>
		/// Attempt to reduce another action with this one by melding or moving
		/// this one or the other action forward or backward.  Most actions will
		/// not reduce one another.  Reduction is typically not possible once
		/// this action or the other action falls into the past, away from the "Now"
		/// point.  The point of reduction is to help reduce excess information
		/// that accrues when an interactive operation generates fairly detailed
		/// delta events at very close spacing, like a drag operation.
		/// </summary>
		/// <param name="action">The newer action to be reduced.</param>
		/// <returns>
		/// True if the reduction operation was successful, false if not.
		/// </returns>
		public virtual bool Reduce(ReversibleAction action)
		{
			// By default, no action merges with another. Subclasses that merge drag-style deltas
			// return true only after absorbing the other action.
			return false;
		}
	}
}
