/*
 * Declares the two extra fields SSRecordProxy appends to a record, one flagging an expanded
 * expression and one carrying its text, plus an array of both.
 */
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.SymbolSubstitutionSuite
{
	public class SSRecordFields
	{
		public static readonly RecordField IsExpandedExpression =
			new RecordField("IsExpandedExpression", "IsExpExp", typeof(bool), true);
	
		public static readonly RecordField ExpandedExpression =
			new RecordField("ExpandedExpression", "ExpExp", typeof(string), true);

		public static RecordField[] All = { IsExpandedExpression, ExpandedExpression };
	}
}
