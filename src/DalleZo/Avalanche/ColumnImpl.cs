using System;

namespace DalleZo.Avalanche
{
	public abstract class ColumnImpl : IColumn
	{
		/// <summary>
		/// Two columns are equal when their field names match, even if their display names differ.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj != null && (obj is IColumn) && (obj as IColumn).FieldName == (this as IColumn).FieldName;
		}
		public override string ToString()
		{
			return (this as IColumn).ColumnName;
		}
		public override int GetHashCode()
		{
			// The hash uses the field name, the same name used by Equals, so equal columns
			// hash alike even when their display names differ.
			return (this as IColumn).FieldName.GetHashCode();
		}

		public virtual string FieldName
		{
			get
			{
				throw new System.NotImplementedException();
			}
			set
			{
				throw new System.NotImplementedException();
			}
		}

		public virtual string ColumnName
		{
			get
			{
				throw new System.NotImplementedException();
			}
			set
			{
				throw new System.NotImplementedException();
			}
		}
	}

	
}
