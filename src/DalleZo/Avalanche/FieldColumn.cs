/*
 * A column whose field name and display name are one stored value, so setting either changes both.
 */
namespace DalleZo.Avalanche
{
	public class FieldColumn: IColumn
	{
		private string myFieldName;

		public FieldColumn(string fieldName)
		{
			myFieldName = fieldName;
		}

		public string FieldName
		{
			get
			{
				return myFieldName;
			}
			set
			{
				myFieldName = value;
			}
		}

		public string ColumnName
		{
			get
			{
				return myFieldName;
			}
			set
			{
				myFieldName = value;
			}
		}
	}
}
