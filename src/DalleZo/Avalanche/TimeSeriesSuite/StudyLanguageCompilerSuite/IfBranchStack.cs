using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using System.Collections;
namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	/// <summary>
	/// A stack of if branches, used during compilation to keep track of the
	/// instructions that must be followed at the point of compilation.
	/// </summary>
	public class IfBranchStack {
		Stack myStack;

		public IfBranchStack() {
			myStack = new Stack();
		}

		public void Push (Expression conditionExpression, bool whichBranch) {
			myStack.Push(new IfBranch(conditionExpression, whichBranch));
		}

		public void FlipTop () {
			((IfBranch) myStack.Peek()).Flip();
		}

		/// <summary>
		/// Throws when the stack is empty, so each Push must be paired with exactly one Pop.
		/// </summary>
		public void Pop () {
			myStack.Pop();
		}

		/// <summary>
		/// Order runs from innermost to outermost. The entries are copies, so flipping the stack
		/// afterwards does not affect them.
		/// </summary>
		public IfBranch[] GetSequence () {
			object[] objs = myStack.ToArray();
			IfBranch[] ret = new IfBranch[objs.Length];
			for (int i = 0; i < objs.Length; i++)
				ret[i] = ((IfBranch) objs[i]).Copy ();

			return ret;
		}
	}
}
