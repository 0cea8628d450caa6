/*
 * Records one enclosing if: its condition expression and which arm is being compiled, with true
 * meaning the then-arm.
 */
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	/// <summary>
	/// Represents an if-then-else instruction.
	/// </summary>
	public class IfBranch {
		public readonly Expression ConditionExpression;
		public bool WhichBranch;

		public IfBranch (Expression conditionExpression, bool whichBranch) {
			ConditionExpression = conditionExpression;
			WhichBranch = whichBranch;
		}

		public void Flip () {
			WhichBranch = !WhichBranch;
		}

		/// <summary>
		/// A copy is returned, so a later Flip on the stacked entry does not change sequences
		/// already taken.
		/// </summary>
		public IfBranch Copy() {
			return new IfBranch (ConditionExpression, WhichBranch);
		}
		
	}
}
