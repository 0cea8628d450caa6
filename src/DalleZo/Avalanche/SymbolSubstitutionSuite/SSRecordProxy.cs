/*
 * Wraps a record and adds the SSRecordFields to its field list, answering them from the owning
 * info record and passing every other field to the inner record.
 */
using System.Collections;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Charts.Expressions;

namespace DalleZo.Avalanche.SymbolSubstitutionSuite
{
	// an internal class
	//
	internal class SSRecordProxy : RecordProxy
	{
		public SSRecordProxy(Record innerRecord, SSInfoRecord infoRecord) : base(innerRecord)
		{ myInfoRecord = infoRecord; }

		public override RecordField[] GetFields()
		{
			ArrayList arrFields = new ArrayList(base.GetFields());
			arrFields.AddRange(SSRecordFields.All);
			return (RecordField[]) arrFields.ToArray(typeof(RecordField));
		}

		public override object ReadField(RecordField field)
		{
			// IsExpandedExpression is true whenever an info record is attached, regardless of that
			// record's state.
			if (field == SSRecordFields.IsExpandedExpression)
				return (myInfoRecord != null);
			else if (field == SSRecordFields.ExpandedExpression)
				return (myInfoRecord != null) ? myInfoRecord.ExpandedMacro : "";
			else
				return base.ReadField(field);
		}

		private SSInfoRecord myInfoRecord;
	}
}
