/*
 * Keeps a last-in-first-out stack of named, initially empty CompositeAction objects; Pop and Peek
 * cast the top entry and, as Stack does, throw when the stack is empty.
 */
using System.Collections;

namespace DalleZo.Utility.Undo
{
	public class CompositeActionStack
	{
		private Stack myStack = new Stack();

		public void Clear()
		{
			myStack.Clear();
		}

		public void Push( string actionName )
		{
			myStack.Push( new CompositeAction( actionName ) );
		}

		public CompositeAction Pop()
		{
			return (CompositeAction)myStack.Pop();
		}

		public CompositeAction Peek()
		{
			return (CompositeAction)myStack.Peek();
		}

		public int Count
		{
			get { return myStack.Count; }
		}

	}
}
