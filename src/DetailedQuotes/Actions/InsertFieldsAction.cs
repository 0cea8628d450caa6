using System;
using System.Collections.Generic;
using System.Linq;

namespace DetailedQuotes.Actions
{
	/// <summary>
	/// Moves the selected fields so the first of them lands on the drop index, keeping the gaps
	/// between them; fields already there are pushed on by one. For example, fields at 4 and 6
	/// dropped at 1 go to 1 and 3.
	/// </summary>
	[Serializable]
	public class InsertFieldsAction : FieldsLayoutAction
	{
		private List<int> mySelectedIndices;
		private int myInsertAtIndex;

		public InsertFieldsAction(DetailedQuotesDataSource dataSource, List<int> selectedIndices, int insertAtIndex)
			: base(dataSource)
		{
			mySelectedIndices = new List<int>(selectedIndices);
			myInsertAtIndex = insertAtIndex;
		}

		public override string GetActionName()
		{
			return "Move Fields";
		}

		protected override void Change()
		{
			if (mySelectedIndices.Count == 0)
				return;
			int shift = myInsertAtIndex - mySelectedIndices.Min();
			List<DetailedQuotesField> moved = new List<DetailedQuotesField>();
			foreach (int index in mySelectedIndices.OrderBy(i => i))
			{
				DetailedQuotesField field = myDataSource[index];
				if (field == null)
					continue;
				myDataSource.RemoveField(index);
				field.Index = index + shift;
				moved.Add(field);
			}
			foreach (DetailedQuotesField field in moved)
				myDataSource.InsertField(field, field.Index);
		}
	}
}
