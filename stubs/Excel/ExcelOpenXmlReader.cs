// Stand-in for the version 2 API of the Excel data reader library: reads through the served ExcelDataReader package.
using System;
using System.Data;

namespace Excel
{
	/// <summary>
	/// Builds the data set from the rows the served reader gives, sheet by sheet. Cells keep the
	/// reader's values (double, DateTime, string, bool); empty cells are DBNull.
	/// </summary>
	internal class ExcelOpenXmlReader : IExcelDataReader
	{
		private ExcelDataReader.IExcelDataReader myReader;

		internal ExcelOpenXmlReader(ExcelDataReader.IExcelDataReader reader)
		{
			myReader = reader;
		}

		public bool IsFirstRowAsColumnNames { get; set; }

		public DataSet AsDataSet()
		{
			DataSet dataSet = new DataSet();
			do
			{
				DataTable table = new DataTable(myReader.Name);
				bool first = true;
				while (myReader.Read())
				{
					while (table.Columns.Count < myReader.FieldCount)
					{
						table.Columns.Add(null, typeof(object));
					}
					object[] values = new object[table.Columns.Count];
					for (int i = 0; i < values.Length; i++)
					{
						values[i] = i < myReader.FieldCount && myReader.GetValue(i) != null ? myReader.GetValue(i) : DBNull.Value;
					}
					if (first && IsFirstRowAsColumnNames)
					{
						for (int i = 0; i < values.Length; i++)
						{
							if (values[i] != DBNull.Value)
							{
								table.Columns[i].ColumnName = Convert.ToString(values[i]);
							}
						}
					}
					else
					{
						table.Rows.Add(values);
					}
					first = false;
				}
				dataSet.Tables.Add(table);
			}
			while (myReader.NextResult());
			return dataSet;
		}

		public void Close()
		{
			myReader.Close();
		}

		public void Dispose()
		{
			myReader.Dispose();
		}
	}
}
