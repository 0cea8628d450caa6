// Stand-in for the version 2 API of the Excel data reader library: only the members the program calls.
using System;
using System.Data;

namespace Excel
{
	/// <summary>
	/// Reads a workbook; AsDataSet gives one table a worksheet, named after it.
	/// </summary>
	public interface IExcelDataReader : IDisposable
	{
		/// <summary>When true, the first row of each sheet names the table's columns.</summary>
		bool IsFirstRowAsColumnNames { get; set; }

		DataSet AsDataSet();

		void Close();
	}
}
