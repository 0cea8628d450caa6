using System;
using System.Collections.Generic;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility.Undo;

namespace DetailedQuotes.Actions
{
	/// <summary>
	/// An undoable change to which fields a detailed quotes window shows where. The layout before
	/// the change is kept, and undo puts it back as it was.
	/// </summary>
	[Serializable]
	public abstract class FieldsLayoutAction : UserAction, UndoAction
	{
		[SerializeReferenceOnly]
		protected DetailedQuotesDataSource myDataSource;
		private Dictionary<int, RecordField> myOldLayout;

		protected FieldsLayoutAction(DetailedQuotesDataSource dataSource)
		{
			myDataSource = dataSource;
		}

		public abstract string GetActionName();

		/// <summary>
		/// Makes the change; the layout before it has been saved.
		/// </summary>
		protected abstract void Change();

		public UndoAction PerformUserAction()
		{
			if (myDataSource == null)
				return this;
			myOldLayout = new Dictionary<int, RecordField>();
			foreach (DetailedQuotesField field in myDataSource.AddedFields)
				myOldLayout[field.Index] = field.RecordField;
			Change();
			myDataSource.InvalidateAll();
			return this;
		}

		public UserAction PerformUndoAction()
		{
			if (myDataSource == null || myOldLayout == null)
				return this;
			myDataSource.ClearFields();
			foreach (KeyValuePair<int, RecordField> pair in myOldLayout)
				myDataSource.AddField(new DetailedQuotesField(myDataSource, pair.Key, pair.Value), pair.Key);
			myDataSource.InvalidateAll();
			return this;
		}
	}
}
