using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using System.Collections;
namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	/// <summary>
    /// Keeps track of the situations where an identifier may have vector indexing.
	/// For example, with a with variable X = A[1] expression, X may be vector indexed,
	/// so A should be indexed and only then stored into X.
	/// </summary>
	public class IdentifiersContainingIndexingStack {
		Stack myStack;

		public IdentifiersContainingIndexingStack() {
			myStack = new Stack();
		}

		public void Push (string idName) {
			myStack.Push(idName);
		}

		public void Pop () {
			myStack.Pop();
		}

		/// <summary>
		/// Matches by name anywhere in the stack, so a shadowed outer identifier with the same name
		/// also counts.
		/// </summary>
		public bool Contains (string identifierName) {
			foreach (object o in myStack.ToArray())
				if ((string) o == identifierName)
					return true;
			return false;
		}
	}
}
