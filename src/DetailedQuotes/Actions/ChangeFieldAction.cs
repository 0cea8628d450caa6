using System;
using DalleZo.Avalanche.RecordSuite;

namespace DetailedQuotes.Actions
{
	/// <summary>
	/// Shows another field in one cell, or empties the cell when the field is null. A field shown
	/// in another cell moves here.
	/// </summary>
	[Serializable]
	public class ChangeFieldAction : FieldsLayoutAction
	{
		private int myIndex;
		private RecordField myNewField;

		public ChangeFieldAction(DetailedQuotesDataSource dataSource, int index, RecordField newField)
			: base(dataSource)
		{
			myIndex = index;
			myNewField = newField;
		}

		public override string GetActionName()
		{
			return myNewField == null ? "Delete Field" : "Change Field";
		}

		protected override void Change()
		{
			if (myNewField != null)
				myDataSource.RemoveField(myNewField);
			myDataSource[myIndex] = myNewField != null ? new DetailedQuotesField(myDataSource, myIndex, myNewField) : null;
		}
	}
}
